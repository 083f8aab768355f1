using System;
using System.IO;
using Adic;
using AdComm.Host;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace AdComm.Tests
{
	/// <summary>The game as the host runs it: a launch from build index 0 through the host's scenes on one device's data folder, frames, and the player's input lines.</summary>
	public static class GameRun
	{
		/// <summary>Launches the game as a new process on this device would: no game data, no replayed events.</summary>
		public static void Launch(string dataPath)
		{
			EngineLoop.Reset(dataPath);
			ServicesTests.NewDataServiceInstance();
			Resources.Clear();
			((ReplayBroker)ReplayBroker.Default).Reset();
			// A new process has no subscribers: an earlier launch's services, left without a quit, hear nothing more.
			((System.Collections.IDictionary)typeof(MessageBroker).GetField("notifiers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(MessageBroker.Default)).Clear();
			ContextRoot.containersData = null;
			Scenes.Register();
			EngineLoop.Start(0);
		}

		/// <summary>Ends a test's game: destroys everything, forgets the replayed events and deletes the device's data folder.</summary>
		public static void End(string dataPath)
		{
			EngineLoop.Reset(dataPath);
			((ReplayBroker)ReplayBroker.Default).Reset();
			Directory.Delete(dataPath, true);
		}

		/// <summary>Launches the game and runs it until GameController.Init has run to its end and the Loading scene is gone.</summary>
		public static void Start(string dataPath)
		{
			Launch(dataPath);
			RunUntil(() => Started() && SceneManager.sceneCount == 1);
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
