using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AdComm.Host
{
	/// <summary>
	/// Starts the game as the player would: loads build index 0 and runs frames at a fixed step, kept
	/// to the wall clock as on the device (the game dates its saves by the frame clock), until
	/// Application.Quit, or until the frame or time limit of the command line; there the player
	/// closes the game (Application.Quit) and the frames run on until the quit goes through.
	/// --offline starts the device without a connection. The player's input lines are read from standard input
	/// (PlayerInput); the line quit closes the game as the limit does.
	/// Usage: AdComm.Host.exe [--frames N] [--seconds S] [--step DT] [--data DIR] [--offline], input lines on standard input
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			var frames = int.MaxValue;
			var seconds = float.MaxValue;
			var step = 1f / 60f;
			var offline = false;
			for (var i = 0; i < args.Length; i++)
			{
				switch (args[i])
				{
					case "--frames": frames = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
					case "--seconds": seconds = float.Parse(args[++i], CultureInfo.InvariantCulture); break;
					case "--step": step = float.Parse(args[++i], CultureInfo.InvariantCulture); break;
					case "--data": Environment.SetEnvironmentVariable("ADCOMM_DATA", args[++i]); break;
					case "--offline": offline = true; break;
					default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
				}
			}
			if (frames == int.MaxValue && seconds == float.MaxValue) seconds = 10f;

			// The device the engine stand-in reports runs in English (Application.systemLanguage): its culture.
			Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
			EngineLoop.Reset();
			if (offline) Application.internetReachability = NetworkReachability.NotReachable;
			Scenes.Register();
			EngineLoop.Start(0);
			var n = 0;
			var input = new PlayerInput();
			input.ReadFrom(Console.In);
			var clock = Stopwatch.StartNew();
			Action frame = () =>
			{
				EngineLoop.Frame(step);
				var ahead = Time.realtimeSinceStartup - (clock.Elapsed - input.Paused).TotalSeconds;
				if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
			};
			while (!EngineLoop.HasQuit && !input.QuitAsked && n < frames && Time.time < seconds)
			{
				input.Update();
				frame();
				n++;
			}
			Console.WriteLine("-- stopped after {0} frames, {1:F2} s{2}", n, Time.time, EngineLoop.HasQuit ? " (quit)" : "");
			PrintScenes();
			if (EngineLoop.HasQuit) return 0;

			// The player closes the game; a save in flight holds the quit back for a few frames.
			Console.WriteLine("-- closing the game");
			Application.Quit();
			for (var i = 0; i < 600 && !EngineLoop.HasQuit; i++) frame();
			Console.WriteLine(EngineLoop.HasQuit ? "-- quit at {0:F2} s" : "-- the quit did not go through by {0:F2} s", Time.time);
			return EngineLoop.HasQuit ? 0 : 1;
		}

		/// <summary>Prints the loaded scenes.</summary>
		public static void PrintScenes()
		{
			for (var i = 0; i < SceneManager.sceneCount; i++) Print(SceneManager.GetSceneAt(i));
		}

		/// <summary>Prints a scene's objects, marking the inactive ones, so a run shows what the player would see.</summary>
		static void Print(Scene scene)
		{
			Console.WriteLine("-- scene {0} ({1})", scene.buildIndex, scene.name);
			foreach (var root in scene.GetRootGameObjects()) Print(root.transform, 1);
		}

		static void Print(Transform t, int depth)
		{
			var go = t.gameObject;
			var image = go.GetComponent<UnityEngine.UI.Image>();
			var text = go.GetComponent<TMPro.TMP_Text>();
			var toggle = go.GetComponent<UnityEngine.UI.ExtensionsToggle>();
			var slider = go.GetComponent<UnityEngine.UI.Slider>();
			Console.WriteLine("{0}{1}{2}{3}{4}{5}", new string(' ', depth * 2), go.name, go.activeInHierarchy ? "" : " (hidden)",
				(toggle != null && toggle.isOn ? " (on)" : "") + (slider != null ? " value " + slider.value : ""),
				image != null ? " color " + image.color : "", text != null && !string.IsNullOrEmpty(text.text) ? " \"" + text.text + "\"" : "");
			foreach (Transform child in t) Print(child, depth + 1);
		}
	}
}
