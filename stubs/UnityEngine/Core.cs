// Engine stand-in: the engine's static services (Time, Application on the Android player, Debug, PlayerPrefs, Resources, Input, Screen, SystemInfo, Camera).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public enum LogType { Error, Assert, Warning, Log, Exception }
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
	}
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		LeftShift = 304, LeftControl = 306,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
	}

	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1f;
		internal static void ResetClock() { time = deltaTime = unscaledTime = realtimeSinceStartup = 0f; frameCount = 0; timeScale = 1f; }
		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledTime += dt;
			// realtimeSinceStartup moves by the given step here, not by wall-clock time as in
			// Unity; for dt 0.02 and timeScale 0.5, time moves 0.01 while unscaledTime and
			// realtimeSinceStartup move 0.02.
			realtimeSinceStartup += dt;
			deltaTime = dt * timeScale;
			time += deltaTime;
		}
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		internal static void ClearLogHandlers() { logMessageReceived = null; }
		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			if (logMessageReceived != null) logMessageReceived(condition, stackTrace, type);
		}

		internal static string persistentDataPathField;
		/// <summary>A real folder, made on first use: the ADCOMM_DATA variable, or ~/.adcomm.</summary>
		public static string persistentDataPath
		{
			get
			{
				if (persistentDataPathField == null)
					persistentDataPathField = Environment.GetEnvironmentVariable("ADCOMM_DATA")
						?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".adcomm");
				Directory.CreateDirectory(persistentDataPathField);
				return persistentDataPathField;
			}
		}
		public static bool isEditor { get { return false; } }
		public static bool isMobilePlatform { get { return true; } }
		public static bool isPlaying { get { return true; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static bool runInBackground { get; set; }
		public static int targetFrameRate { get; set; } = -1;
		public static string version { get; set; } = "1.0.0";
		public static string identifier { get { return "com.example.adcomm"; } }
		public static void Quit() { EngineLoop.quitRequested = true; }
		public static void CancelQuit() { EngineLoop.quitCancelled = true; }
		/// <summary>
		/// Opens nothing: the url is only added to EngineLoop.OpenedUrls and logged, where Unity
		/// hands it to the system to open.
		/// </summary>
		public static void OpenURL(string url)
		{
			EngineLoop.OpenedUrls.Add(url);
			Debug.Log("OpenURL: " + url);
		}
	}

	public static class Debug
	{
		public static bool isDebugBuild { get { return true; } }
		static void Write(LogType type, string message, string stack)
		{
			var prefix = type == LogType.Log ? "" : type + ": ";
			Console.WriteLine(prefix + message + (type == LogType.Exception && stack != null ? "\n" + stack : ""));
			Application.RaiseLog(message, stack ?? "", type);
		}
		static string Str(object o) { return o == null ? "Null" : o.ToString(); }
		public static void Log(object message) { Write(LogType.Log, Str(message), null); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
		public static void LogWarning(object message) { Write(LogType.Warning, Str(message), null); }
		public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
		public static void LogError(object message) { Write(LogType.Error, Str(message), null); }
		public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
		public static void LogException(Exception e)
		{
			var frames = (e.StackTrace ?? "").Split('\n').TakeWhile(l => !l.Contains("System.Reflection.")).ToArray();
			Write(LogType.Exception, e.GetType().Name + ": " + e.Message, string.Join("\n", frames));
		}
	}

	public static class StackTraceUtility
	{
		public static string ExtractStackTrace() { return Environment.StackTrace; }
	}

	/// <summary>Preferences kept in the file PlayerPrefs.txt in persistentDataPath, written on every change.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }
		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t"); }
		static string Unescape(string s)
		{
			var sb = new StringBuilder();
			for (var i = 0; i < s.Length; i++)
			{
				if (s[i] != '\\' || i + 1 >= s.Length) { sb.Append(s[i]); continue; }
				var c = s[++i];
				sb.Append(c == 'n' ? '\n' : c == 'r' ? '\r' : c == 't' ? '\t' : c);
			}
			return sb.ToString();
		}
		internal static void Reload() { values = null; }
		static Dictionary<string, object> Values
		{
			get
			{
				if (values != null) return values;
				values = new Dictionary<string, object>();
				if (!File.Exists(FilePath)) return values;
				foreach (var line in File.ReadAllLines(FilePath))
				{
					var parts = line.Split('\t');
					if (parts.Length != 3) continue;
					var key = Unescape(parts[0]);
					var v = Unescape(parts[2]);
					values[key] = parts[1] == "i" ? (object)int.Parse(v) : parts[1] == "f" ? (object)float.Parse(v, System.Globalization.CultureInfo.InvariantCulture) : v;
				}
				return values;
			}
		}
		public static void Save()
		{
			var sb = new StringBuilder();
			foreach (var kv in Values)
			{
				var type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
				var v = kv.Value is float ? ((float)kv.Value).ToString("R", System.Globalization.CultureInfo.InvariantCulture) : kv.Value.ToString();
				sb.Append(Escape(kv.Key)).Append('\t').Append(type).Append('\t').Append(Escape(v)).Append('\n');
			}
			File.WriteAllText(FilePath, sb.ToString());
		}
		static void Set(string key, object value) { Values[key] = value; Save(); }
		static T Get<T>(string key, T fallback) { object v; return Values.TryGetValue(key, out v) && v is T ? (T)v : fallback; }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }
		public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
		public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
		public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
	}

	public class TextAsset : Object
	{
		readonly byte[] data;
		public TextAsset() : this("") { }
		public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text); }
		internal TextAsset(byte[] bytes) { data = bytes; }
		public string text
		{
			get
			{
				var hasBom = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF;
				return hasBom ? Encoding.UTF8.GetString(data, 3, data.Length - 3) : Encoding.UTF8.GetString(data);
			}
		}
		public override string ToString() { return text; }
	}

	/// <summary>Assets from the Resources folder beside the assemblies: text files as TextAssets, other kinds through EngineLoop.AssetLoaders; null when missing.</summary>
	public static class Resources
	{
		static readonly string[] TextExtensions = { "", ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml" };
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		static string FindFile(string path)
		{
			var full = Path.Combine(EngineLoop.ResourcesPath, path.Replace('/', Path.DirectorySeparatorChar));
			var dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			var name = Path.GetFileName(full);
			return Directory.GetFiles(dir).Where(f => Path.GetFileName(f) == name || Path.GetFileName(f).StartsWith(name + ".")).OrderBy(f => f.Length).FirstOrDefault();
		}

		static Object LoadFile(string file, Type type)
		{
			Object asset;
			if (cache.TryGetValue(file, out asset) && asset != null && type.IsInstanceOfType(asset)) return asset;
			var ext = Path.GetExtension(file);
			var fullExt = Path.GetFileName(file).Contains(".") ? Path.GetFileName(file).Substring(Path.GetFileName(file).IndexOf('.')) : "";
			Func<string, Type, Object> loader;
			if (EngineLoop.AssetLoaders.TryGetValue(fullExt, out loader) || EngineLoop.AssetLoaders.TryGetValue(ext, out loader)) asset = loader(file, type);
			else if (TextExtensions.Contains(ext.ToLowerInvariant())) asset = new TextAsset(File.ReadAllBytes(file));
			else return null;
			if (asset == null) return null;
			asset.name = Path.GetFileName(file).Split('.')[0];
			cache[file] = asset;
			return asset;
		}

		static Object Convert(Object asset, Type type)
		{
			if (asset == null) return null;
			if (type.IsInstanceOfType(asset)) return asset;
			var go = asset as GameObject;
			if (go != null && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
			return null;
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path, Type systemTypeInstance)
		{
			var file = FindFile(path);
			var loadType = typeof(Component).IsAssignableFrom(systemTypeInstance) ? typeof(GameObject) : systemTypeInstance;
			return file == null ? null : Convert(LoadFile(file, loadType), systemTypeInstance);
		}
		public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			var dir = Path.Combine(EngineLoop.ResourcesPath, path.Replace('/', Path.DirectorySeparatorChar));
			// A path naming a file rather than a folder gives an empty array here, while Unity's
			// LoadAll returns the asset at that path.
			if (!Directory.Exists(dir)) return new Object[0];
			var loadType = typeof(Component).IsAssignableFrom(systemTypeInstance) ? typeof(GameObject) : systemTypeInstance;
			return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal)
				.Select(f => Convert(LoadFile(f, loadType), systemTypeInstance)).Where(o => o != null).ToArray();
		}
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> pressedNext = new HashSet<KeyCode>();
		internal static void ResetInput() { down.Clear(); pressedNext.Clear(); }
		internal static void Press(KeyCode key) { pressedNext.Add(key); }
		internal static void EndFrame()
		{
			down.Clear();
			foreach (var k in pressedNext) down.Add(k);
			pressedNext.Clear();
		}
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetMouseButtonDown(int button) { return down.Contains(KeyCode.Mouse0 + button); }
	}


	public static class Screen
	{
		/// <summary>
		/// Fixed portrait size whatever the window; Unity reports the current screen or window size
		/// in pixels.
		/// </summary>
		public static int width { get { return 1080; } }
		public static int height { get { return 1920; } }
	}

	public static class SystemInfo
	{
		/// <summary>One id for this device: made once and kept in persistentDataPath.</summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				var file = Path.Combine(Application.persistentDataPath, "device-id");
				if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N"));
				return File.ReadAllText(file).Trim();
			}
		}
	}

	public static class GUIUtility
	{
		/// <summary>
		/// Only a stored string, not the system clipboard that Unity reads and writes.
		/// </summary>
		public static string systemCopyBuffer { get; set; }
	}

	public class Sprite : Object
	{
	}

	public class Camera : Behaviour
	{
		static Camera fallback;
		/// <summary>The first enabled camera tagged MainCamera; the engine's own camera when the scene holds none.</summary>
		public static Camera main
		{
			get
			{
				foreach (var go in GameObject.FindGameObjectsWithTag("MainCamera"))
				{
					var c = go.GetComponent<Camera>();
					if (c != null && c.enabled) return c;
				}
				// Unity returns null when no enabled camera carries the MainCamera tag; this stub
				// makes one once, keeps it across scene loads and returns it.
				if (fallback == null)
				{
					var go = new GameObject("Main Camera") { tag = "MainCamera" };
					fallback = go.AddComponent<Camera>();
					Object.DontDestroyOnLoad(go);
				}
				return fallback;
			}
		}
		public float aspect { get { return (float)Screen.width / Screen.height; } }
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
		/// <summary>
		/// Gives the point back unchanged, where Unity projects the world point through this camera
		/// into screen pixel coordinates.
		/// </summary>
		public Vector3 WorldToScreenPoint(Vector3 p) { return p; }
	}
}

namespace UnityEngine
{
	public class Material : Object
	{
		public Material() { }
		/// <summary>
		/// Copies only the name and color, where Unity's copy constructor takes the source's shader
		/// and all its properties.
		/// </summary>
		public Material(Material source) { name = source.name; color = source.color; }
		public Color color { get; set; } = Color.white;
	}

	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }
		public Camera worldCamera { get; set; }
		public bool overrideSorting { get; set; }
		public int sortingOrder { get; set; }
		/// <summary>
		/// Does nothing, where Unity brings the layout and geometry of all canvases up to date.
		/// </summary>
		public static void ForceUpdateCanvases() { }
	}
}
