using System;
using System.IO;
using System.Reflection;
using Adic;
using AdComm.Host;
using PlayFab.Internal;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace AdComm.Tests
{
	/// <summary>The game as the host runs it: a launch from build index 0 through the host's scenes on one device's data folder, frames, and the player's input lines.</summary>
	public static class GameRun
	{
		/// <summary>Launches the game as a new process on this device would: no game data, platform objects or localization, no replayed events.</summary>
		public static void Launch(string dataPath)
		{
			EngineLoop.Reset(dataPath);
			ServicesTests.NewDataServiceInstance();
			// What lives as long as the process starts afresh: the platform objects and the localization.
			foreach (var field in new[] { "platformAccount", "platformStore", "platformAd" })
				typeof(Platforms.Helper).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			typeof(LocalizationService).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			Resources.Clear();
			((ReplayBroker)ReplayBroker.Default).Reset();
			// A new process has no subscribers: an earlier launch's services, left without a quit, hear nothing more.
			((System.Collections.IDictionary)typeof(MessageBroker).GetField("notifiers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(MessageBroker.Default)).Clear();
			ContextRoot.containersData = null;
			Scenes.Register();
			EngineLoop.Start(0);
		}

		/// <summary>Ends a test's game: destroys everything, forgets the replayed events, deletes the device's data folder and serves the shipped content again.</summary>
		public static void End(string dataPath)
		{
			EngineLoop.Reset(dataPath);
			((ReplayBroker)ReplayBroker.Default).Reset();
			Directory.Delete(dataPath, true);
			PlayFabServer.ContentPath = shippedContent;
			EngineLoop.ResourcesPath = shippedResources;
		}

		static readonly string shippedContent = PlayFabServer.ContentPath, shippedResources = EngineLoop.ResourcesPath;

		/// <summary>The game server serves a copy of its content, kept in the data folder, with one text replaced in one file.</summary>
		public static void ServeContent(string dataPath, string file, string from, string to)
		{
			var content = Path.Combine(dataPath, "server");
			Directory.CreateDirectory(content);
			foreach (var f in Directory.GetFiles(shippedContent)) File.Copy(f, Path.Combine(content, Path.GetFileName(f)));
			var path = Path.Combine(content, file);
			File.WriteAllText(path, File.ReadAllText(path).Replace(from, to));
			PlayFabServer.ContentPath = content;
		}

		/// <summary>The game reads a copy of its Resources, kept in the data folder, whose balance data has one text replaced.</summary>
		public static void ServeData(string dataPath, string from, string to)
		{
			var resources = Path.Combine(dataPath, "Resources");
			foreach (var dir in Directory.GetDirectories(shippedResources, "*", SearchOption.AllDirectories)) Directory.CreateDirectory(dir.Replace(shippedResources, resources));
			foreach (var file in Directory.GetFiles(shippedResources, "*", SearchOption.AllDirectories)) File.Copy(file, file.Replace(shippedResources, resources));
			var data = Path.Combine(resources, "Data/StandaloneGameData.json");
			Assert.Contains(from, File.ReadAllText(data));
			File.WriteAllText(data, File.ReadAllText(data).Replace(from, to));
			EngineLoop.ResourcesPath = resources;
		}

		/// <summary>Launches the game and runs it until GameController.Init has run to its end and the Loading scene is gone.</summary>
		public static void Start(string dataPath)
		{
			Launch(dataPath);
			RunUntil(() => Started() && SceneManager.sceneCount == 1);
		}

		/// <summary>The player closes the game: Application.Quit, and frames until the save lets the quit go through.</summary>
		public static void Quit()
		{
			Application.Quit();
			RunUntil(() => EngineLoop.HasQuit);
		}

		public static void RunUntil(Func<bool> done, float seconds = 10f)
		{
			for (var end = Time.time + seconds; Time.time < end && !done();) EngineLoop.Frame(0.1f);
			Assert.True(done());
		}

		/// <summary>Whether GameController.Init ran to its end, which publishes the start on the replay broker.</summary>
		public static bool Started()
		{
			var started = false;
			ReplayBroker.Default.Receive<GameController.GameStartedEvent>().Subscribe(_ => started = true).Dispose();
			return started;
		}

		/// <summary>A binding of GameRoot's container.</summary>
		public static T Resolve<T>() { return UnityEngine.Object.FindObjectOfType<GameRoot>().containers[0].Resolve<T>(); }

		/// <summary>Carries out the player's input lines as the host does, one a frame, to the end of the last wait or hold.</summary>
		public static void Play(params string[] lines)
		{
			var input = new PlayerInput();
			foreach (var line in lines) input.Add(line);
			for (var i = 0; i < 6000 && !input.Idle; i++) { input.Update(); EngineLoop.Frame(0.1f); }
		}
	}
}
