// Facebook SDK stand-in (Facebook.Unity): FB.Init calls back at once; ActivateApp is counted and printed.
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public static class FB
	{
		public static bool IsInitialized { get; private set; }
		public static int Activations { get; private set; }

		public static void Init(InitDelegate onInitComplete)
		{
			IsInitialized = true;
			Debug.Log("FB: initialized");
			if (onInitComplete != null) onInitComplete();
		}

		public static void ActivateApp()
		{
			Activations++;
			Debug.Log("FB: app activated");
		}
	}
}
