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
		/// <summary>
		/// Unlike Unity, where path is the scene asset's project path, this stub returns the scene
		/// name.
		/// </summary>
		public string path { get { return name; } }
		public bool IsValid() { return data != null; }
		/// <summary>
		/// An invalid scene gives an empty array in this stub, while Unity throws an
		/// ArgumentException for an invalid or unloaded scene.
		/// </summary>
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


		static Scene NewScene(int index, string name) { return new Scene { data = new Scene.Data { buildIndex = index, name = name, loaded = true } }; }

		internal static void ResetScenes()
		{
			loaded.Clear();
			active = default(Scene);
			DontDestroyOnLoadScene = NewScene(-1, "DontDestroyOnLoad");
		}

		public static int sceneCount { get { return loaded.Count; } }
		public static Scene GetActiveScene() { return active; }
		public static bool SetActiveScene(Scene scene)
		{
			if (!scene.isLoaded) return false;
			active = scene;
			return true;
		}
		public static Scene GetSceneAt(int index) { return loaded[index]; }
		public static Scene GetSceneByName(string name) { return loaded.FirstOrDefault(s => s.name == name); }
		public static Scene GetSceneByBuildIndex(int index) { return loaded.FirstOrDefault(s => s.buildIndex == index); }
		public static void MoveGameObjectToScene(GameObject go, Scene scene) { go.MoveToScene(scene); }

		public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { Load(sceneBuildIndex, mode); }
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return Load(sceneBuildIndex, LoadSceneMode.Single); }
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
				op.Complete();
			});
			return op;
		}

		public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) { return UnloadLater(GetSceneByBuildIndex(sceneBuildIndex)); }

		static AsyncOperation UnloadLater(Scene scene)
		{
			// Unity refuses to unload the last loaded scene, but this stub unloads it, and the
			// active scene then becomes the default, invalid Scene.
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
			return true;
		}
	}
}
