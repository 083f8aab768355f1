using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AdComm.Host
{
	/// <summary>
	/// Starts the game as the player would: loads build index 0 and runs frames at a fixed step
	/// until Application.Quit, or until the frame or time limit of the command line.
	/// Usage: AdComm.Host.exe [--frames N] [--seconds S] [--step DT] [--data DIR]
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			var frames = int.MaxValue;
			var seconds = float.MaxValue;
			var step = 1f / 60f;
			for (var i = 0; i + 1 < args.Length; i += 2)
			{
				var value = args[i + 1];
				switch (args[i])
				{
					case "--frames": frames = int.Parse(value, CultureInfo.InvariantCulture); break;
					case "--seconds": seconds = float.Parse(value, CultureInfo.InvariantCulture); break;
					case "--step": step = float.Parse(value, CultureInfo.InvariantCulture); break;
					case "--data": Environment.SetEnvironmentVariable("ADCOMM_DATA", value); break;
					default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
				}
			}
			if (frames == int.MaxValue && seconds == float.MaxValue) seconds = 10f;

			EngineLoop.Reset();
			Scenes.Register();
			EngineLoop.Start(0);
			var n = 0;
			while (!EngineLoop.HasQuit && n < frames && Time.time < seconds)
			{
				EngineLoop.Frame(step);
				n++;
			}
			Console.WriteLine("-- stopped after {0} frames, {1:F2} s{2}", n, Time.time, EngineLoop.HasQuit ? " (quit)" : "");
			for (var i = 0; i < SceneManager.sceneCount; i++) Print(SceneManager.GetSceneAt(i));
			return 0;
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
			Console.WriteLine("{0}{1}{2}{3}", new string(' ', depth * 2), go.name, go.activeInHierarchy ? "" : " (hidden)",
				image != null ? " color " + image.color : "");
			foreach (Transform child in t) Print(child, depth + 1);
		}
	}
}
