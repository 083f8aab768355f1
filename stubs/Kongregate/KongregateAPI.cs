// Kongregate SDK stand-in: the API (a guest player until they sign in from the portal window, kept signed in on the device) and its analytics, which record and print what they are given.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class KongregateAPI
{
	static readonly KongregateAPI api = new KongregateAPI();

	/// <summary>The API is ready from the start.</summary>
	public static KongregateAPI GetAPI() { return api; }

	public static class Settings
	{
		/// <summary>Adjust event tokens by key; none are mapped.</summary>
		public static object AdjustEventTokenMap = new Dictionary<string, object>();
	}

	public readonly MobileServices Mobile = new MobileServices();
	public readonly UserServices Services = new UserServices();
	public readonly Kongregate.IAnalytics Analytics = new Kongregate.Analytics();

	public class MobileServices
	{
		public int WindowsOpened { get; private set; }
		public bool NativeRendering { get; private set; }
		/// <summary>Opens the portal; a guest signs in there, and on the next frame the login completes.</summary>
		public void OpenKongregateWindow()
		{
			WindowsOpened++;
			Debug.Log("Kongregate: open window");
			if (!api.Services.IsGuest())
				return;
			File.WriteAllText(UserServices.SignedInFile, "signed in");
			Debug.Log("Kongregate: the player signed in");
			EngineLoop.Later(KongregateManager.LoginComplete);
		}
		public void ButtonSetNativeRendering(bool enabled) { NativeRendering = enabled; }
	}

	public class UserServices
	{
		/// <summary>The device's sign-in, kept in persistentDataPath.</summary>
		internal static string SignedInFile { get { return Path.Combine(Application.persistentDataPath, "kongregate-signed-in"); } }

		/// <summary>A guest until the player signs in from the Kongregate window.</summary>
		public bool IsGuest() { return !File.Exists(SignedInFile); }
	}
}

/// <summary>The SDK's events; the API is ready at start, so eventReady never fires; eventLoginComplete fires when the player signs in.</summary>
public static class KongregateManager
{
	public static event Action eventReady;
	public static event Action eventLoginComplete;

	internal static void LoginComplete()
	{
		if (eventLoginComplete != null)
			eventLoginComplete();
	}
}

namespace Kongregate
{
	public interface IAnalytics
	{
		void SetCommonPropsCallback(Func<Dictionary<string, object>> callback);
		void AddEvent(string name, Dictionary<string, object> properties);
		void AddEvent(string name, string properties);
		void StartPurchase(string productId, int quantity, Dictionary<string, object> properties);
		void FinishPurchase(string status, string transactionId, Dictionary<string, object> properties, string signature = null);
	}

	/// <summary>Records and prints every event it is given; the common-properties callback is kept.</summary>
	public class Analytics : IAnalytics
	{
		public Func<Dictionary<string, object>> CommonProps { get; private set; }
		public readonly List<string> Events = new List<string>();

		public void SetCommonPropsCallback(Func<Dictionary<string, object>> callback) { CommonProps = callback; }

		public void AddEvent(string name, Dictionary<string, object> properties) { Record(name); }

		public void AddEvent(string name, string properties) { Record(name); }

		public void StartPurchase(string productId, int quantity, Dictionary<string, object> properties) { Record("purchase_start " + productId); }

		public void FinishPurchase(string status, string transactionId, Dictionary<string, object> properties, string signature = null) { Record("purchase_finish " + status + " " + transactionId); }

		void Record(string name)
		{
			Events.Add(name);
			Debug.Log("Kongregate analytics: " + name);
		}
	}
}
