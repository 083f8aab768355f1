// Google Play Games stand-in: sign-in of the device's local player, server auth codes, achievement progress and the achievements UI, as the active social platform (GooglePlayGames).
using System;
using System.Collections.Generic;
using System.IO;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		static PlayGamesPlatform instance;
		static PlayGamesClientConfiguration configuration;
		static string signInError;

		public static bool DebugLogEnabled { get; set; }

		/// <summary>Achievement progress reported, by achievement id (0..100).</summary>
		public static readonly Dictionary<string, double> Achievements = new Dictionary<string, double>();

		/// <summary>How many times the achievements UI was shown.</summary>
		public static int AchievementsShown { get; private set; }

		/// <summary>
		/// For a test: with an error message every sign-in from now on fails with it (and any session
		/// ends); with null sign-in works again.
		/// </summary>
		public static void FailSignIn(string error)
		{
			signInError = error;
			if (instance != null && error != null)
				instance.signedInPlayer = null;
		}

		string signedInPlayer;
		int authCodes;
		readonly ISavedGameClient savedGame;

		PlayGamesPlatform()
		{
			savedGame = new FileSavedGameClient(IsAuthenticated);
		}

		public static void InitializeInstance(PlayGamesClientConfiguration config)
		{
			configuration = config;
		}

		public static PlayGamesPlatform Instance
		{
			get { return instance = instance ?? new PlayGamesPlatform(); }
		}

		/// <summary>Makes this the active social platform.</summary>
		public static PlayGamesPlatform Activate()
		{
			if (DebugLogEnabled)
				Debug.Log("PlayGamesPlatform activated, scopes: " + (configuration == null ? "" : string.Join(",", configuration.Scopes.ToArray())));
			Social.Active = Instance;
			return Instance;
		}

		/// <summary>The local player of this device: an id made once and kept in persistentDataPath.</summary>
		static string LocalPlayerId
		{
			get
			{
				var file = Path.Combine(Application.persistentDataPath, "gpg-player-id");
				if (!File.Exists(file))
					File.WriteAllText(file, "g" + Guid.NewGuid().ToString("N").Substring(0, 20));
				return File.ReadAllText(file).Trim();
			}
		}

		public void Authenticate(Action<bool, string> callback, bool silent)
		{
			if (signInError != null)
			{
				signedInPlayer = null;
				callback(false, signInError);
				return;
			}
			signedInPlayer = LocalPlayerId;
			callback(true, null);
		}

		public bool IsAuthenticated()
		{
			return signedInPlayer != null && signInError == null;
		}

		public void SignOut()
		{
			signedInPlayer = null;
		}

		/// <summary>A new code for the signed-in player: "&lt;player id&gt;/&lt;nonce&gt;", which the game server reads.</summary>
		public void GetServerAuthCode(Action<CommonStatusCodes, string> callback)
		{
			if (!IsAuthenticated())
			{
				callback(CommonStatusCodes.SignInRequired, null);
				return;
			}
			callback(CommonStatusCodes.Success, signedInPlayer + "/" + (++authCodes) + Guid.NewGuid().ToString("N").Substring(0, 8));
		}

		public void ReportProgress(string achievementId, double progress, Action<bool> callback)
		{
			var ok = IsAuthenticated();
			if (ok)
				Achievements[achievementId] = Math.Max(progress, Achievements.ContainsKey(achievementId) ? Achievements[achievementId] : 0);
			if (callback != null)
				callback(ok);
		}

		/// <summary>Shows the achievements to the signed-in player; without a sign-in, only an error is printed.</summary>
		public void ShowAchievementsUI()
		{
			if (!IsAuthenticated())
			{
				Debug.Log("PlayGamesPlatform: ShowAchievementsUI can only be called after authentication");
				return;
			}
			AchievementsShown++;
			Debug.Log("PlayGamesPlatform: achievements shown (" + Achievements.Count + " with progress)");
		}

		public ISavedGameClient SavedGame
		{
			get { return savedGame; }
		}
	}
}
