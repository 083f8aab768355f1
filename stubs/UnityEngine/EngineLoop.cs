// Engine stand-in: the player loop (Unity's message order, coroutines, Invoke, destroys, scenes, quit) driven by the host or a test, one frame a call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		internal void Complete()
		{
			isDone = true;
		}
	}

	/// <summary>The host's and the tests' handle on the engine: scenes by build index, one frame a call, input, reset.</summary>
	public static class EngineLoop
	{
		class Timed { public MonoBehaviour owner; public string method; public float at; public float repeat; }
		class Pending { public Object target; public float at; }

		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
		static readonly HashSet<Component> awoken = new HashSet<Component>();
		static readonly HashSet<Behaviour> enabledSent = new HashSet<Behaviour>();
		static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
		static readonly List<MonoBehaviour> updateOrder = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Timed> invokes = new List<Timed>();
		static readonly List<Pending> destroyQueue = new List<Pending>();
		static readonly List<Action> sceneOps = new List<Action>();
		static readonly List<KeyValuePair<int, Action>> later = new List<KeyValuePair<int, Action>>();
		static readonly Dictionary<int, KeyValuePair<string, Action>> sceneRegistry = new Dictionary<int, KeyValuePair<string, Action>>();
		static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
		static readonly Dictionary<Coroutine, float> waitUntil = new Dictionary<Coroutine, float>();
		static readonly Dictionary<Coroutine, int> steppedFrame = new Dictionary<Coroutine, int>();
		static int batch;
		static readonly List<GameObject> batchObjects = new List<GameObject>();
		internal static Scene loadingScene;
		internal static bool quitRequested, quitCancelled;

		/// <summary>Set once Application.Quit went through; the host stops then.</summary>
		public static bool HasQuit { get; private set; }
		/// <summary>URLs passed to Application.OpenURL, in order.</summary>
		public static readonly List<string> OpenedUrls = new List<string>();
		/// <summary>Where Resources.Load reads from: the Resources folder copied beside the assemblies.</summary>
		public static string ResourcesPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");
		/// <summary>Loaders for asset files by extension (".prefab", ".asset", ...): file path and requested type to asset.</summary>
		public static readonly Dictionary<string, Func<string, Type, Object>> AssetLoaders = new Dictionary<string, Func<string, Type, Object>>(StringComparer.OrdinalIgnoreCase);

		/// <summary>Registers the builder of a scene in the build order: it creates the scene's root objects and sets their fields.</summary>
		public static void RegisterScene(int buildIndex, string name, Action builder)
		{
			sceneRegistry[buildIndex] = new KeyValuePair<string, Action>(name, builder);
		}
		public static bool IsSceneInBuild(int buildIndex) { return sceneRegistry.ContainsKey(buildIndex); }
		internal static string SceneName(int buildIndex) { return sceneRegistry[buildIndex].Key; }

		/// <summary>Destroys everything and sets the clock, scenes, input, connection, preferences and logs back to a fresh start.</summary>
		public static void Reset(string persistentDataPath = null)
		{
			// Everything is destroyed as at a quit, so OnDestroy runs and what it disposes goes too.
			foreach (var go in objects.Where(o => o.transform.parentField == null).ToList()) DestroyNow(go);
			foreach (var go in objects.ToArray()) { go.destroyed = true; foreach (var c in go.components) c.destroyed = true; }
			objects.Clear(); pendingStart.Clear(); awoken.Clear(); enabledSent.Clear(); started.Clear(); updateOrder.Clear();
			coroutines.Clear(); invokes.Clear(); later.Clear(); destroyQueue.Clear(); sceneOps.Clear(); waitUntil.Clear(); steppedFrame.Clear();
			sceneRegistry.Clear(); batch = 0; batchObjects.Clear(); loadingScene = default(Scene);
			quitRequested = quitCancelled = HasQuit = false;
			OpenedUrls.Clear();
			SceneManager.ResetScenes();
			Time.ResetClock();
			Input.ResetInput();
			if (persistentDataPath != null) Application.persistentDataPathField = persistentDataPath;
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			PlayerPrefs.Reload();
			Application.ClearLogHandlers();
		}

		/// <summary>Loads the first scene of the build order, as the player does at launch.</summary>
		public static void Start(int firstScene = 0)
		{
			SceneManager.LoadScene(firstScene);
			RunSceneOps();
		}

		/// <summary>Runs one frame of dt seconds: scene loads, Start, Update, Invoke, coroutines, LateUpdate, end of frame, destroys and a pending quit.</summary>
		public static void Frame(float dt = 1f / 60f)
		{
			Time.Advance(dt);
			RunSceneOps();
			RunStarts();
			// No FixedUpdate is sent before Update, unlike Unity, which calls FixedUpdate zero or
			// more times a frame at a fixed time step.
			ForEachActive("Update");
			RunLater();
			RunInvokes();
			StepCoroutines(false);
			ForEachActive("LateUpdate");
			StepCoroutines(true);
			RunDestroys();
			Input.EndFrame();
			if (quitRequested) RunQuit();
		}

		/// <summary>Sends OnApplicationPause to every active script.</summary>
		public static void Pause(bool paused) { Broadcast("OnApplicationPause", paused); }
		/// <summary>Sends OnApplicationFocus to every active script.</summary>
		public static void Focus(bool focused) { Broadcast("OnApplicationFocus", focused); }
		/// <summary>Presses a key for the next frame.</summary>
		public static void PressKey(KeyCode key) { Input.Press(key); }
		/// <summary>Clicks a mouse button for the next frame.</summary>
		public static void Click(int button) { Input.Press(KeyCode.Mouse0 + button); }

		static int assetBuild;
		/// <summary>Builds an asset (a prefab): its objects live outside every scene, get no messages and are only copied by Instantiate.</summary>
		public static T BuildAsset<T>(Func<T> build)
		{
			assetBuild++;
			try { return build(); }
			finally { assetBuild--; }
		}

		internal static IEnumerable<GameObject> LiveObjects() { return objects.Where(o => !o.destroyed).ToList(); }
		internal static Scene SceneForNewObjects() { return loadingScene.IsValid() ? loadingScene : SceneManager.GetActiveScene(); }

		internal static void Register(GameObject go)
		{
			if (assetBuild > 0) { go.isAsset = true; return; }
			objects.Add(go);
			if (batch > 0) batchObjects.Add(go);
		}

		internal static void BeginBatch() { batch++; }
		internal static void EndBatch()
		{
			if (--batch > 0) return;
			var list = batchObjects.ToList();
			batchObjects.Clear();
			foreach (var go in list)
				if (!go.destroyed && go.activeInHierarchy)
					foreach (var c in go.components.ToArray()) AwakeAndEnable(c);
		}

		internal static void OnComponentAdded(Component c)
		{
			if (batch > 0 || c.gameObject.isAsset) return;
			if (c.gameObject.activeInHierarchy) AwakeAndEnable(c);
		}

		static void AwakeAndEnable(Component c)
		{
			if (c.destroyed) return;
			var mb = c as MonoBehaviour;
			if (mb != null && awoken.Add(c))
			{
				Call(c, "Awake", null);
				if (!started.Contains(mb) && !pendingStart.Contains(mb)) pendingStart.Add(mb);
			}
			else awoken.Add(c);
			var b = c as Behaviour;
			if (b != null && !c.destroyed && b.enabledField && c.gameObject.activeInHierarchy && enabledSent.Add(b)) Call(c, "OnEnable", null);
		}

		static void DisableOne(Component c)
		{
			var b = c as Behaviour;
			if (b != null && enabledSent.Remove(b)) Call(c, "OnDisable", null);
		}

		internal static void OnEnabledChanged(Behaviour b)
		{
			if (b.destroyed || !awoken.Contains(b) || !b.gameObject.activeInHierarchy) return;
			if (b.enabledField) { if (enabledSent.Add(b)) Call(b, "OnEnable", null); }
			else DisableOne(b);
		}

		static IEnumerable<GameObject> Subtree(GameObject go)
		{
			yield return go;
			foreach (var child in go.transform.children.ToArray())
				foreach (var g in Subtree(child.gameObject)) yield return g;
		}

		internal static void Activate(GameObject go)
		{
			if (batch > 0 || go.isAsset) return;
			foreach (var g in Subtree(go).ToList())
				if (!g.destroyed && g.activeInHierarchy)
					foreach (var c in g.components.ToArray()) AwakeAndEnable(c);
		}

		internal static void Deactivate(GameObject go)
		{
			if (go.isAsset) return;
			foreach (var g in Subtree(go).ToList())
			{
				if (!g.activeInHierarchy) continue;
				foreach (var c in g.components.ToArray())
				{
					DisableOne(c);
					if (c is MonoBehaviour) StopAllCoroutines((MonoBehaviour)c);
				}
			}
		}

		internal static void HierarchyChanged(GameObject go, bool wasActive)
		{
			var now = go.activeInHierarchy;
			if (wasActive == now) return;
			if (now) Activate(go);
			else
			{
				go.activeSelfField = true;
				// the object itself stays activeSelf; only its hierarchy went inactive
				foreach (var g in Subtree(go).ToList())
					foreach (var c in g.components.ToArray()) { DisableOne(c); if (c is MonoBehaviour) StopAllCoroutines((MonoBehaviour)c); }
			}
		}

		internal static void ScheduleDestroy(Object obj, float t)
		{
			destroyQueue.Add(new Pending { target = obj, at = Time.time + Math.Max(0f, t) });
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			var go = obj as GameObject;
			var comp = obj as Component;
			// A Transform passed here is only marked destroyed, unlike Unity, which refuses to
			// destroy a Transform, logs an error and leaves it in place.
			if (go != null)
			{
				var all = Subtree(go).ToList();
				foreach (var g in all)
					if (g.activeInHierarchy)
						foreach (var c in g.components.ToArray()) DisableOne(c);
				foreach (var g in all)
				{
					foreach (var c in g.components.ToArray()) DestroyComponent(c);
					g.destroyed = true;
					objects.Remove(g);
				}
				if (go.transform.parentField != null) go.transform.parentField.children.Remove(go.transform);
			}
			else if (comp != null && !(comp is Transform)) { DisableOne(comp); DestroyComponent(comp); comp.gameObject.components.Remove(comp); }
			else obj.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c.destroyed) return;
			var mb = c as MonoBehaviour;
			if (mb != null) StopAllCoroutines(mb);
			if (awoken.Remove(c) && mb != null) Call(c, "OnDestroy", null);
			c.destroyed = true;
			if (mb != null) { pendingStart.Remove(mb); started.Remove(mb); updateOrder.Remove(mb); invokes.RemoveAll(i => i.owner == mb); }
			var b = c as Behaviour;
			if (b != null) enabledSent.Remove(b);
		}

		static void RunDestroys()
		{
			var due = destroyQueue.Where(p => p.at <= Time.time).ToList();
			foreach (var p in due) { destroyQueue.Remove(p); DestroyNow(p.target); }
		}

		internal static void QueueSceneOp(Action op) { sceneOps.Add(op); }
		static void RunSceneOps()
		{
			while (sceneOps.Count > 0)
			{
				var ops = sceneOps.ToList();
				sceneOps.Clear();
				foreach (var op in ops) op();
			}
		}

		internal static void BuildScene(Scene scene, int buildIndex)
		{
			var previous = loadingScene;
			loadingScene = scene;
			BeginBatch();
			try { sceneRegistry[buildIndex].Value(); }
			finally { loadingScene = previous; }
			EndBatch();
		}

		internal static void DestroyScene(Scene scene)
		{
			foreach (var go in scene.GetRootGameObjects()) DestroyNow(go);
		}

		static void RunStarts()
		{
			for (var guard = 0; guard < 100 && pendingStart.Count > 0; guard++)
			{
				var list = pendingStart.ToList();
				var ran = false;
				foreach (var mb in list)
				{
					if (mb.destroyed) { pendingStart.Remove(mb); continue; }
					if (!mb.isActiveAndEnabled) continue;
					pendingStart.Remove(mb);
					started.Add(mb);
					updateOrder.Add(mb);
					ran = true;
					var result = Call(mb, "Start", null) as IEnumerator;
					if (result != null && !mb.destroyed) StartCoroutine(mb, result);
				}
				if (!ran) break;
			}
		}

		static void ForEachActive(string message)
		{
			foreach (var mb in updateOrder.ToList())
				if (!mb.destroyed && mb.isActiveAndEnabled && Find(mb.GetType(), message, 0) != null) Call(mb, message, null);
		}

		static void Broadcast(string message, object arg)
		{
			foreach (var go in objects.ToList())
				if (!go.destroyed && go.activeInHierarchy)
					foreach (var c in go.components.ToArray())
						if (c is MonoBehaviour && !c.destroyed && Find(c.GetType(), message, arg == null ? 0 : 1) != null) Call(c, message, arg);
		}

		static MethodInfo Find(Type type, string name, int argCount)
		{
			var key = type.FullName + "#" + type.Assembly.GetHashCode() + "." + name + "/" + argCount;
			MethodInfo m;
			if (methodCache.TryGetValue(key, out m)) return m;
			for (var t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argCount && !x.IsGenericMethodDefinition);
			methodCache[key] = m;
			return m;
		}

		/// <summary>Calls a message or method by name on any access level, as the engine does; an exception is logged, not thrown.</summary>
		internal static object Call(object target, string name, object arg)
		{
			var m = Find(target.GetType(), name, arg == null ? 0 : 1) ?? (arg != null ? Find(target.GetType(), name, 0) : null);
			if (m == null) return null;
			try { return m.Invoke(target, m.GetParameters().Length == 0 ? new object[0] : new[] { arg }); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine { owner = owner };
			if (routine == null) { co.done = true; return co; }
			co.stack.Push(routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopAllCoroutines(MonoBehaviour owner)
		{
			foreach (var co in coroutines) if (co.owner == owner) co.done = true;
		}

		static void Step(Coroutine co)
		{
			steppedFrame[co] = Time.frameCount;
			co.waitingFor = null;
			while (!co.done && co.stack.Count > 0)
			{
				var top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); co.done = true; break; }
				if (!more) { co.stack.Pop(); continue; }
				var cur = top.Current;
				if (cur is IEnumerator) { co.stack.Push((IEnumerator)cur); continue; }
				co.waitingFor = cur;
				if (cur is WaitForSeconds) waitUntil[co] = Time.time + ((WaitForSeconds)cur).seconds;
				return;
			}
			co.done = true;
		}

		static void StepCoroutines(bool endOfFrame)
		{
			foreach (var co in coroutines.ToList())
			{
				if (co.done || co.owner == null || co.owner.destroyed) { co.done = true; continue; }
				var w = co.waitingFor;
				if (endOfFrame != (w is WaitForEndOfFrame)) continue;
				if (w == null && steppedFrame[co] == Time.frameCount) continue;
				if (w is WaitForSeconds && waitUntil[co] > Time.time) continue;
				if (w is AsyncOperation && !((AsyncOperation)w).isDone) continue;
				if (w is Coroutine && !((Coroutine)w).done) continue;
				Step(co);
			}
			coroutines.RemoveAll(c => c.done);
			foreach (var k in steppedFrame.Keys.Where(k => k.done).ToList()) { steppedFrame.Remove(k); waitUntil.Remove(k); }
		}

		/// <summary>Runs an action after the Update of the next frame, as an outside service answers asynchronously.</summary>
		public static void Later(Action action) { later.Add(new KeyValuePair<int, Action>(Time.frameCount, action)); }
		static void RunLater()
		{
			var due = later.FindAll(l => l.Key < Time.frameCount);
			later.RemoveAll(l => l.Key < Time.frameCount);
			foreach (var l in due) l.Value();
		}

		internal static void Invoke(MonoBehaviour owner, string method, float time, float repeat)
		{
			invokes.Add(new Timed { owner = owner, method = method, at = Time.time + time, repeat = repeat });
		}
		static void RunInvokes()
		{
			foreach (var i in invokes.Where(i => i.at <= Time.time).ToList())
			{
				if (i.owner.destroyed) { invokes.Remove(i); continue; }
				if (i.repeat > 0) i.at += i.repeat; else invokes.Remove(i);
				Call(i.owner, i.method, null);
			}
		}

		static void RunQuit()
		{
			quitRequested = false;
			quitCancelled = false;
			Broadcast("OnApplicationQuit", null);
			if (quitCancelled) return;
			HasQuit = true;
			foreach (var go in objects.Where(o => o.transform.parentField == null).ToList()) DestroyNow(go);
		}
	}
}
