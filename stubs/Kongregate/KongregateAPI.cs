// Kongregate SDK stand-in: the API (a guest player, a portal window that opens nothing) and its analytics, which record and print what they are given.
using System;
using System.Collections.Generic;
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
		public void OpenKongregateWindow() { WindowsOpened++; Debug.Log("Kongregate: open window"); }
		public void ButtonSetNativeRendering(bool enabled) { NativeRendering = enabled; }
	}

	public class UserServices
	{
		/// <summary>Nobody signs in to Kongregate here.</summary>
		public bool IsGuest() { return true; }
	}
}

/// <summary>The SDK's events; the API is ready at start, so neither fires.</summary>
public static class KongregateManager
{
	public static event Action eventReady;
	public static event Action eventLoginComplete;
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
