using System;
using System.IO;
using GooglePlayGames;
using UnityEngine;
using Xunit;

namespace AdComm.Tests
{
	/// <summary>The start as the host runs it: build index 0 on, through the host's scenes, on one device's data folder.</summary>
	public class StartTests : IDisposable
	{
		readonly string dataPath = Path.Combine(Path.GetTempPath(), "adcomm-start-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			GameRun.End(dataPath);
			PlayGamesPlatform.FailSignIn(null);
		}

		[Fact]
		public void StartReachesTheGameAndTheSaveWrittenAtQuitLoadsBackOnTheNextStart()
		{
			GameRun.Start(dataPath);
			var model = GameRun.Resolve<GameModel>();
			Assert.NotEmpty(DataService.Instance.Resources);
			// A fresh player has the TV buttons and the top bar's store button: no tutorial runs in this build.
			Host.PlayerInput.Find("Tv/TvButtons/Btn_Propaganda");
			Host.PlayerInput.Find("Topbar/Btn_Store");
			foreach (var resource in DataService.Instance.Resources)
				Assert.True(model.Resources.ContainsKey(Resources.Get(resource.Id)), resource.Id);
			var comrades = model.Resources[Resources.Get("Comrade")];
			comrades.Value = 12345;

			GameRun.Quit();

			GameRun.Start(dataPath);
			model = GameRun.Resolve<GameModel>();
			Assert.True(model.Resources[Resources.Get("Comrade")].Value >= 12345);
		}

		static string PopupHeader()
		{
			var popup = UnityEngine.Object.FindObjectOfType<PopupModal>();
			return popup == null ? null : popup.Txt_Header.text;
		}

		[Fact]
		public void StartWithoutConnectionFailedSignInOrOutdatedVersionStopsAtItsPopup()
		{
			GameRun.Launch(dataPath);
			Application.internetReachability = NetworkReachability.NotReachable;
			GameRun.RunUntil(() => PopupHeader() != null);
			Assert.Equal(LocalizationService.Instance.TranslateToken("internet.connection.header"), PopupHeader());

			// A device without an id whose Google sign-in fails cannot log in.
			GameRun.Launch(dataPath);
			File.WriteAllText(Path.Combine(dataPath, "device-id"), "");
			PlayGamesPlatform.FailSignIn("signed out");
			GameRun.RunUntil(() => PopupHeader() != null);
			Assert.Equal("Unable to authenticate", PopupHeader());
			PlayGamesPlatform.FailSignIn(null);
			File.Delete(Path.Combine(dataPath, "device-id"));

			// The game server asks for a version above this one.
			GameRun.ServeContent(dataPath, "TitleData.json", "\"MinVersion\": \"\"", "\"MinVersion\": \"99.0.0\"");
			GameRun.Launch(dataPath);
			GameRun.RunUntil(() => PopupHeader() != null);
			Assert.Equal(LocalizationService.Instance.TranslateToken("error.update.required.title"), PopupHeader());
			Assert.False(GameRun.Started());
		}

		[Fact]
		public void GameDataThatCannotBeReadStopsAtTheDownloadErrorPopupAndALaterInitDownloadsAgain()
		{
			var server = Path.Combine(dataPath, "server");
			var badBalance = Path.Combine(dataPath, "bad-balance");
			Directory.CreateDirectory(dataPath);
			File.WriteAllText(badBalance + ".txt", "not json");
			foreach (var replaced in new[]
			{
				// The title data lacks the balance key that the data config names.
				new[] { "\"GameBalanceKey\": \"GameBalance\"", "\"GameBalanceKey\": \"Missing\"" },
				// The data config is a list, not the config model.
				new[] { "\"DataConfig\": {", "\"DataConfig\": \"[]\", \"Unused\": {" },
				// The balance data is not JSON.
				new[] { "\"resource\": \"Data/StandaloneGameData\"", "\"resource\": \"" + badBalance + "\"" },
			})
			{
				if (Directory.Exists(server)) Directory.Delete(server, true);
				GameRun.ServeContent(dataPath, "TitleData.json", replaced[0], replaced[1]);
				GameRun.Launch(dataPath);
				GameRun.RunUntil(() => PopupHeader() != null);
				Assert.Equal(LocalizationService.Instance.TranslateToken("error.data.downloading.title"), PopupHeader());
			}

			// No data was loaded: another Init downloads again, and fails again.
			var completed = false;
			Exception failed = null;
			DataService.Instance.Init(() => completed = true, e => failed = e);
			GameRun.RunUntil(() => failed != null);
			Assert.False(completed);
		}

		[Fact]
		public void StartReachesTheGameWithoutReadOnlyDataAndASecondInitDuringTheDownloadWaitsForTheData()
		{
			GameRun.Launch(dataPath);
			GameRun.RunUntil(() => UnityEngine.Object.FindObjectOfType<GameRoot>() != null);
			// The login payload carries no read-only user data.
			GameRun.Resolve<Platforms.PlayFabWrapper>().StandardLoginRequestParams.GetUserReadOnlyData = false;
			GameRun.RunUntil(() => GameRun.Resolve<Platforms.PlatformAccount>().IsLoggedIn);
			// The import's download of the game data is under way.
			var generators = -1;
			DataService.Instance.Init(() => generators = DataService.Instance.Generators.Count, e => { });
			GameRun.RunUntil(GameRun.Started);
			Assert.True(generators > 0);
		}
	}
}
