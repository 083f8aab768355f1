using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm.Host
{
	/// <summary>
	/// The build order: 0 Boot, 1 Loading, 2 Game. Scenes are not written: each builder creates the
	/// root objects its scene holds and sets the fields their code reads; Loading and Game are plain
	/// files in the prefab format (Scenes/*.prefab beside the host). A scene whose code does not
	/// build yet is not registered, and the engine reports it as not in the build.
	/// </summary>
	public static class Scenes
	{
		public static void Register()
		{
			EngineLoop.RegisterScene(0, "Boot", BuildBoot);
			RegisterFile(1, "Loading");
			RegisterFile(2, "Game");
		}

		static void RegisterFile(int index, string name)
		{
			var file = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scenes"), name + ".prefab");
			try { EngineLoop.BuildAsset(() => Prefabs.BuildFile(file)); }
			catch (Exception e)
			{
				Console.WriteLine("scene {0} ({1}) is not in the build: {2}", index, name, e.Message);
				return;
			}
			EngineLoop.RegisterScene(index, name, () => Prefabs.BuildFile(file));
		}

		static GameObject Ui(string name, Transform parent)
		{
			var go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(parent, false);
			return go;
		}

		static void BuildBoot()
		{
			var canvas = Ui("Canvas", null);
			canvas.AddComponent<Canvas>();
			var root = new GameObject("SceneRootBoot").AddComponent<SceneRootBoot>();
			root.Img_Background = Ui("Img_Background", canvas.transform).AddComponent<Image>();
			root.Img_Logo1 = Ui("Img_Logo1", canvas.transform).AddComponent<Image>();
			root.Img_Logo2 = Ui("Img_Logo2", canvas.transform).AddComponent<Image>();
			root.BackgroundColor2 = new Color(0.2f, 0.2f, 0.2f);
		}
	}
}
