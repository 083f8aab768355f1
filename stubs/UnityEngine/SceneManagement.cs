// Engine stand-in: scenes, loaded by build index from the builders the host registers with EngineLoop.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal class Data { public int buildIndex; public string name; public bool loaded; }
		internal Data data;

		public int buildIndex { get { return data == null ? -1 : data.buildIndex; } }
		public string name { get { return data == null ? null : data.name; } }
		public bool isLoaded { get { return data != null && data.loaded; } }
		public string path { get { return name; } }
		public bool IsValid() { return data != null; }
		public int rootCount { get { return GetRootGameObjects().Length; } }
		public GameObject[] GetRootGameObjects()
		{
			var d = data;
			return EngineLoop.LiveObjects().Where(g => g.transform.parent == null && g.sceneField.data == d && d != null).ToArray();
		}
		public override bool Equals(object o) { return o is Scene && ((Scene)o).data == data; }
		public override int GetHashCode() { return data == null ? 0 : data.GetHashCode(); }
		public static bool operator ==(Scene a, Scene b) { return a.data == b.data; }
		public static bool operator !=(Scene a, Scene b) { return a.data != b.data; }
	}

	public static class SceneManager
	{
		static readonly List<Scene> loaded = new List<Scene>();
		static Scene active;
		internal static Scene DontDestroyOnLoadScene = NewScene(-1, "DontDestroyOnLoad");

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;
		public static event Action<Scene, Scene> activeSceneChanged;

		static Scene NewScene(int index, string name) { return new Scene { data = new Scene.Data { buildIndex = index, name = name, loaded = true } }; }

		internal static void ResetScenes()
		{
			loaded.Clear();
			active = default(Scene);
			DontDestroyOnLoadScene = NewScene(-1, "DontDestroyOnLoad");
			sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
		}

		public static int sceneCount { get { return loaded.Count; } }
		public static int sceneCountInBuildSettings { get { int n = 0; while (EngineLoop.IsSceneInBuild(n)) n++; return n; } }
		public static Scene GetActiveScene() { return active; }
		public static bool SetActiveScene(Scene scene)
		{
			if (!scene.isLoaded) return false;
			var old = active;
			active = scene;
			if (activeSceneChanged != null && old != scene) activeSceneChanged(old, scene);
			return true;
		}
		public static Scene GetSceneAt(int index) { return loaded[index]; }
		public static Scene GetSceneByName(string name) { return loaded.FirstOrDefault(s => s.name == name); }
		public static Scene GetSceneByBuildIndex(int index) { return loaded.FirstOrDefault(s => s.buildIndex == index); }

		public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName) { LoadScene(EngineLoop.SceneIndex(sceneName), LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadScene(EngineLoop.SceneIndex(sceneName), mode); }
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { Load(sceneBuildIndex, mode); }
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return Load(sceneBuildIndex, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string sceneName) { return Load(EngineLoop.SceneIndex(sceneName), LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Load(EngineLoop.SceneIndex(sceneName), mode); }
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return Load(sceneBuildIndex, mode); }

		static AsyncOperation Load(int index, LoadSceneMode mode)
		{
			if (!EngineLoop.IsSceneInBuild(index))
			{
				Debug.LogError("Scene with build index: " + index + " couldn't be loaded because it has not been added to the build settings.");
				return null;
			}
			var op = new AsyncOperation();
			EngineLoop.QueueSceneOp(() =>
			{
				if (mode == LoadSceneMode.Single)
				{
					foreach (var s in loaded.ToList()) Unload(s);
				}
				var scene = NewScene(index, EngineLoop.SceneName(index));
				loaded.Add(scene);
				if (mode == LoadSceneMode.Single || !active.IsValid()) SetActiveScene(scene);
				Debug.Log("Loading scene " + index + " (" + scene.name + ")");
				EngineLoop.BuildScene(scene, index);
				if (sceneLoaded != null) sceneLoaded(scene, mode);
				op.Complete();
			});
			return op;
		}

		public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) { return UnloadLater(GetSceneByBuildIndex(sceneBuildIndex)); }
		public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadLater(GetSceneByName(sceneName)); }
		public static AsyncOperation UnloadSceneAsync(Scene scene) { return UnloadLater(scene); }
		public static bool UnloadScene(int sceneBuildIndex) { return Unload(GetSceneByBuildIndex(sceneBuildIndex)); }

		static AsyncOperation UnloadLater(Scene scene)
		{
			if (!scene.isLoaded) return null;
			var op = new AsyncOperation();
			EngineLoop.QueueSceneOp(() => { Unload(scene); op.Complete(); });
			return op;
		}

		static bool Unload(Scene scene)
		{
			if (!scene.isLoaded) return false;
			EngineLoop.DestroyScene(scene);
			scene.data.loaded = false;
			loaded.Remove(scene);
			if (active == scene) active = loaded.FirstOrDefault();
			if (sceneUnloaded != null) sceneUnloaded(scene);
			return true;
		}
	}
}
