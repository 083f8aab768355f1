/*
 * Drives PlatformAccount logins by stepping EngineLoop frames until the callbacks arrive. Google
 * Play sign-in is the first extension and the Android device id is the fallback. The tests also
 * cover the Google saved-game wrapper and PlayFab user data. Each test instance gets its own
 * temporary data folder: the constructor resets EngineLoop onto it and Dispose deletes it, so
 * logins, linked ids and the kept choice of active extension never carry over to the next test.
 * Login and RunFrames are the shared path: they start a call, then advance frames until a result
 * is seen or a 20-frame limit fails the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using Platforms;
using PlayFab;
using PlayFab.ClientModels;
using UniRx;
using UnityEngine;
using Xunit;

namespace AdComm.Tests
{
	public class PlatformsTests : IDisposable
	{
		/// <summary>
		/// A fresh GUID in N form (32 hex digits, no dashes) gives each test instance its own
		/// folder, and xUnit builds one instance per test.
		/// </summary>
		readonly string dataPath = Path.Combine(Path.GetTempPath(), "adcomm-platforms-" + Guid.NewGuid().ToString("N"));

		public PlatformsTests()
		{
			EngineLoop.Reset(dataPath);
		}

		public void Dispose()
		{
			// Ends any sign-in failure a test forced, so the next test's Google sign-in is not
			// affected, then deletes the folder recursively.
			PlayGamesPlatform.FailSignIn(null);
			Directory.Delete(dataPath, true);
		}

		static PlatformAccount NewAccount()
		{
			// Extension order matters: Google Play comes first, and with no earlier choice kept in
			// the folder it is the one Active starts on.
			return new PlatformAccount(new PlayFabWrapper(), new IPlatformAccountExtension[] { new GooglePlayPlatformAccount(), new AndroidDeviceIdPlatformAccount() });
		}

		static void RunFrames(Func<bool> until)
		{
			// The condition is checked before each frame and the loop stops at 20 frames, so a
			// condition that never comes true fails the Assert below instead of looping forever.
			for (int i = 0; i < 20 && !until(); i++)
				EngineLoop.Frame();
			Assert.True(until());
		}

		static List<LoginResult> Login(PlatformAccount account)
		{
			var results = new List<LoginResult>();
			// Any login error fails the test at once with PlayFab's error report.
			account.Login(results.Add, error => Assert.Fail(error.GenerateErrorReport()));
			RunFrames(() => results.Count > 0);
			// One more frame after the first result lets a late second callback land in results,
			// so the callers' Single checks can catch it.
			EngineLoop.Frame();
			return results;
		}

		[Fact]
		public void GooglePlaySignInLogsInAndLinksTheDevice()
		{
			var account = NewAccount();
			Assert.IsType<GooglePlayPlatformAccount>(account.Active);

			var results = Login(account);
			RunFrames(() => account.IsLoggedIn);

			Assert.Single(results);
			Assert.True(results[0].NewlyCreated);
			Assert.Same(results[0], account.LastLoginResult);
			Assert.IsType<GooglePlayPlatformAccount>(account.Active);

			// The device id was linked to the Google account's player, so it reaches the same player.
			var deviceLogin = new List<LoginResult>();
			account.GetExtension<AndroidDeviceIdPlatformAccount>().Login(deviceLogin.Add, null);
			RunFrames(() => deviceLogin.Count > 0);
			Assert.Equal(results[0].PlayFabId, deviceLogin[0].PlayFabId);
		}

		[Fact]
		public void FailedGoogleSignInFallsBackToTheDeviceIdOnce()
		{
			PlayGamesPlatform.FailSignIn("sign-in cancelled");
			var account = NewAccount();
			var emitted = new List<LoginResult>();
			account.OnLogin.Subscribe(emitted.Add);

			var results = Login(account);

			Assert.Single(results);
			Assert.Single(emitted);
			Assert.True(account.IsLoggedIn);
			Assert.IsType<AndroidDeviceIdPlatformAccount>(account.Active);
			Assert.NotNull(results[0].PlayFabId);

			// The choice is kept: a new launch starts with the device id.
			Assert.IsType<AndroidDeviceIdPlatformAccount>(NewAccount().Active);
		}

		[Fact]
		public void LateOnLoginSubscriberGetsTheLastLogin()
		{
			var account = NewAccount();
			var results = Login(account);

			LoginResult late = null;
			account.OnLogin.Subscribe(r => late = r);

			Assert.Same(results[0], late);
		}

		[Fact]
		public void ASavedGameReadThatFailsCompletesWithNoData()
		{
			var google = new GooglePlayWrapper();
			google.Init();
			google.Authenticate(() => { }, null);
			ISavedGameMetadata save = null;
			google.OpenFile("save", default(DataSource), default(ConflictResolutionStrategy), r => save = r.Metadata);
			google.SignOut();
			GooglePlayWrapper.SavedGameResult? read = null;
			// The metadata was taken while signed in, and the read after SignOut must still call
			// back, with AuthenticationError and an empty, not null, byte array.
			google.ReadBinaryData(save, r => read = r);
			Assert.Equal(SavedGameRequestStatus.AuthenticationError, read.Value.Status);
			Assert.Empty(read.Value.Bytes);
		}

		[Fact]
		public void SavedUserDataComesBackWithTheNextLogin()
		{
			var account = NewAccount();
			account.PlayFab.StandardLoginRequestParams = new GetPlayerCombinedInfoRequestParams { GetUserData = true, GetUserReadOnlyData = true, GetUserInventory = true, GetUserVirtualCurrency = true };
			var first = Login(account)[0];
			var saved = false;
			account.PlayFab.UpdateUserData("gameModel", "c2F2ZQ==", _ => saved = true, null);
			RunFrames(() => saved);

			// Resetting on the same folder ends the client session but keeps the player's server
			// data, so the next login finds the existing player with its saved value.
			EngineLoop.Reset(dataPath);
			Assert.False(account.PlayFab.IsClientLoggedIn());
			var again = Login(account)[0];

			Assert.Equal(first.PlayFabId, again.PlayFabId);
			Assert.False(again.NewlyCreated);
			Assert.Equal("c2F2ZQ==", again.InfoResultPayload.UserData["gameModel"].Value);
			Assert.Empty(again.InfoResultPayload.UserInventory);
		}
	}
}
