using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace AdComm.Host
{
	/// <summary>
	/// The player's input, one line an action, carried out in order, one a frame, as the engine's input would deliver
	/// it: tap PATH, hold PATH SECONDS, type PATH TEXT, slide PATH VALUE, key NAME, wait SECONDS, pause SECONDS,
	/// offline, online, show, quit. PATH is an object's path in the loaded scenes, or its last part(s); the first
	/// shown object that matches is taken. Pointer events go, as Unity's EventSystem sends them, to the first object
	/// up from the target that handles them. Lines come from a reader read on its own thread, or from Add.
	/// </summary>
	public class PlayerInput
	{
		readonly Queue<string> lines = new Queue<string>();
		float resumeAt;
		Action atResume;

		/// <summary>Set by the line quit: the player closes the game.</summary>
		public bool QuitAsked { get; private set; }
		/// <summary>The wall-clock time spent in the background by pause lines.</summary>
		public TimeSpan Paused { get; private set; }

		/// <summary>Whether every line was carried out and no wait or hold is running.</summary>
		public bool Idle { get { lock (lines) return lines.Count == 0 && atResume == null && Time.time >= resumeAt; } }

		public void Add(string line) { lock (lines) lines.Enqueue(line); }

		/// <summary>Reads the reader's lines on a thread of their own, so the frames go on while it waits for the next.</summary>
		public void ReadFrom(TextReader reader)
		{
			new Thread(() => { for (string line; (line = reader.ReadLine()) != null;) Add(line); }) { IsBackground = true }.Start();
		}

		/// <summary>Called before each frame: ends a hold or wait whose time is up, else carries out the next line.</summary>
		public void Update()
		{
			if (Time.time < resumeAt) return;
			if (atResume != null) { var a = atResume; atResume = null; a(); }
			string line;
			lock (lines)
			{
				if (lines.Count == 0) return;
				line = lines.Dequeue();
			}
			Do(line);
		}

		/// <summary>Carries out one line; an unknown command or path is said in one line and nothing else happens.</summary>
		public void Do(string line)
		{
			var parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0 || parts[0].StartsWith("#")) return;
			var rest = parts.Length > 1 ? parts[1].Trim() : "";
			Console.WriteLine("-- > " + line.Trim());
			try
			{
				switch (parts[0])
				{
					case "tap": Tap(rest); return;
					case "hold": Hold(rest); return;
					case "type": Type(rest); return;
					case "slide": Slide(rest); return;
					case "key": EngineLoop.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest, true)); return;
					case "wait": resumeAt = Time.time + Number(rest); return;
					case "pause": Pause(Number(rest)); return;
					case "offline": Application.internetReachability = NetworkReachability.NotReachable; return;
					case "online": Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; return;
					case "show": Program.PrintScenes(); return;
					case "quit": QuitAsked = true; return;
				}
				Console.WriteLine("-- unknown command: " + parts[0]);
			}
			catch (FormatException e) { Console.WriteLine("-- " + e.Message); }
			catch (ArgumentException e) { Console.WriteLine("-- " + e.Message); }
		}

		static float Number(string text)
		{
			float value;
			if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) throw new FormatException("not a number: " + text);
			return value;
		}

		/// <summary>Splits "PATH REST" at its last space, as a path may hold spaces.</summary>
		static GameObject FindWithArgument(string text, out string argument)
		{
			var at = text.LastIndexOf(' ');
			if (at < 0) throw new FormatException("missing value after " + text);
			argument = text.Substring(at + 1);
			return Find(text.Substring(0, at).Trim());
		}

		/// <summary>The first shown object, in the order the scenes print, whose path ends with the given parts.</summary>
		public static GameObject Find(string path)
		{
			var wanted = path.Trim('/').Split('/');
			for (var i = 0; i < SceneManager.sceneCount; i++)
				foreach (var root in SceneManager.GetSceneAt(i).GetRootGameObjects())
				{
					var found = Find(root.transform, new List<string>(), wanted);
					if (found != null) return found;
				}
			throw new FormatException("no shown object at " + path);
		}

		static GameObject Find(Transform t, List<string> names, string[] wanted)
		{
			if (!t.gameObject.activeInHierarchy) return null;
			names.Add(t.gameObject.name);
			GameObject found = null;
			if (names.Count >= wanted.Length && names.Skip(names.Count - wanted.Length).SequenceEqual(wanted)) found = t.gameObject;
			foreach (Transform child in t)
			{
				if (found != null) break;
				found = Find(child, names, wanted);
			}
			names.RemoveAt(names.Count - 1);
			return found;
		}

		/// <summary>Sends an event to the handlers of the first object up from the target that has an enabled one.</summary>
		static void Send<T>(GameObject target, Action<T> send) where T : class, IEventSystemHandler
		{
			for (var t = target.transform; t != null; t = t.parent)
			{
				var handlers = t.GetComponents<T>().Where(h => !(h is Behaviour) || (h as Behaviour).isActiveAndEnabled).ToList();
				if (handlers.Count == 0) continue;
				foreach (var h in handlers) send(h);
				return;
			}
		}

		static PointerEventData Pointer() { return new PointerEventData { button = PointerEventData.InputButton.Left }; }

		static void Tap(string path)
		{
			var target = Find(path);
			Send<IPointerDownHandler>(target, h => h.OnPointerDown(Pointer()));
			Release(target);
		}

		/// <summary>Pointer up and, released over the same object, a click.</summary>
		static void Release(GameObject target)
		{
			Send<IPointerUpHandler>(target, h => h.OnPointerUp(Pointer()));
			Send<IPointerClickHandler>(target, h => h.OnPointerClick(Pointer()));
		}

		void Hold(string text)
		{
			string seconds;
			var target = FindWithArgument(text, out seconds);
			var time = Number(seconds);
			Send<IPointerDownHandler>(target, h => h.OnPointerDown(Pointer()));
			resumeAt = Time.time + time;
			atResume = () => Release(target);
		}

		static void Type(string text)
		{
			var at = text.IndexOf(' ');
			var target = Find(at < 0 ? text : text.Substring(0, at));
			var typed = at < 0 ? "" : text.Substring(at + 1);
			var field = target.GetComponent<InputField>();
			var tmpField = target.GetComponent<TMPro.TMP_InputField>();
			if (field != null) { field.text = typed; field.onEndEdit.Invoke(typed); }
			else if (tmpField != null) { tmpField.text = typed; tmpField.onEndEdit.Invoke(typed); }
			else throw new FormatException("no input field at " + target.name);
		}

		static void Slide(string text)
		{
			string value;
			var slider = FindWithArgument(text, out value).GetComponent<Slider>();
			if (slider == null) throw new FormatException("no slider there");
			slider.value = Number(value);
		}

		/// <summary>The app goes to the background for that much wall-clock time, runs no frames, and comes back.</summary>
		void Pause(float seconds)
		{
			EngineLoop.Focus(false);
			EngineLoop.Pause(true);
			Thread.Sleep(TimeSpan.FromSeconds(seconds));
			Paused += TimeSpan.FromSeconds(seconds);
			EngineLoop.Pause(false);
			EngineLoop.Focus(true);
		}
	}
}
