using System;
using System.IO;
using Adic;
using AdComm.Host;
using GooglePlayGames;
using PlayFab.Internal;
using UniRx;
using UnityEngine;
using Xunit;

namespace AdComm.Tests
{
	/// <summary>The start as the host runs it: build index 0 on, through the host's scenes, on one device's data folder.</summary>
	public class StartTests : IDisposable
	{
		readonly string dataPath = Path.Combine(Path.GetTempPath(), "adcomm-start-" + Guid.NewGuid().ToString("N"));
		readonly string serverContent = PlayFabServer.ContentPath;

		public void Dispose()
		{
			EngineLoop.Reset(dataPath);
			PlayFabServer.ContentPath = serverContent;
			PlayGamesPlatform.FailSignIn(null);
			Directory.Delete(dataPath, true);
		}

		/// <summary>Launches the game as a new process on this device would: no game data, no replayed events.</summary>
		void Launch()
		{
			EngineLoop.Reset(dataPath);
			ServicesTests.NewDataServiceInstance();
			Resources.Clear();
			((ReplayBroker)ReplayBroker.Default).Reset();
			ContextRoot.containersData = null;
			Scenes.Register();
			EngineLoop.Start(0);
		}

		static void RunUntil(Func<bool> done, float seconds = 10f)
		{
			for (var end = Time.time + seconds; Time.time < end && !done();) EngineLoop.Frame(0.1f);
			Assert.True(done());
		}

		/// <summary>Whether GameController.Init ran to its end, which publishes the start on the replay broker.</summary>
		static bool Started()
		{
			var started = false;
			ReplayBroker.Default.Receive<GameController.GameStartedEvent>().Subscribe(_ => started = true).Dispose();
			return started;
		}

		[Fact]
		public void StartReachesTheGameAndTheSaveWrittenAtQuitLoadsBackOnTheNextStart()
		{
			Launch();
			RunUntil(Started);
			var model = UnityEngine.Object.FindObjectOfType<GameRoot>().containers[0].Resolve<GameModel>();
			Assert.NotEmpty(DataService.Instance.Resources);
			foreach (var resource in DataService.Instance.Resources)
				Assert.True(model.Resources.ContainsKey(Resources.Get(resource.Id)), resource.Id);
			var comrades = model.Resources[Resources.Get("Comrade")];
			comrades.Value = 12345;

			Application.Quit();
			RunUntil(() => EngineLoop.HasQuit);

			Launch();
			RunUntil(Started);
			model = UnityEngine.Object.FindObjectOfType<GameRoot>().containers[0].Resolve<GameModel>();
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
			Launch();
			Application.internetReachability = NetworkReachability.NotReachable;
			RunUntil(() => PopupHeader() != null);
			Assert.Equal(LocalizationService.Instance.TranslateToken("internet.connection.header"), PopupHeader());

			// A device without an id whose Google sign-in fails cannot log in.
			Launch();
			File.WriteAllText(Path.Combine(dataPath, "device-id"), "");
			PlayGamesPlatform.FailSignIn("signed out");
			RunUntil(() => PopupHeader() != null);
			Assert.Equal("Unable to authenticate", PopupHeader());
			PlayGamesPlatform.FailSignIn(null);
			File.Delete(Path.Combine(dataPath, "device-id"));

			// The game server asks for a version above this one.
			var content = Path.Combine(dataPath, "server");
			Directory.CreateDirectory(content);
			foreach (var file in Directory.GetFiles(serverContent)) File.Copy(file, Path.Combine(content, Path.GetFileName(file)));
			var titleData = Path.Combine(content, "TitleData.json");
			File.WriteAllText(titleData, File.ReadAllText(titleData).Replace("\"MinVersion\": \"\"", "\"MinVersion\": \"99.0.0\""));
			PlayFabServer.ContentPath = content;
			Launch();
			RunUntil(() => PopupHeader() != null);
			Assert.Equal(LocalizationService.Instance.TranslateToken("error.update.required.title"), PopupHeader());
			Assert.False(Started());
		}
	}
}
