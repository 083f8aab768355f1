// IronSource stand-in (ad network): rewarded video and offerwall always ready; a shown video finishes on the next frame; offerwall credits only when a test's own call grants them.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>The ad network's agent: readiness, showing, and the callbacks of IronSourceEvents.</summary>
public class IronSource
{
	static readonly IronSource agent = new IronSource();
	public static IronSource Agent { get { return agent; } }

	/// <summary>The ads shown, in order.</summary>
	public readonly List<string> Shown = new List<string>();

	public bool isRewardedVideoAvailable() { return true; }

	public bool isOfferwallAvailable() { return true; }

	/// <summary>The video plays and is watched to its end: rewarded, then closed, on the next frame.</summary>
	public void showRewardedVideo()
	{
		Shown.Add("RewardedVideo");
		Debug.Log("IronSource: showing rewarded video");
		EngineLoop.Later(() => {
			IronSourceEvents.RaiseRewarded();
			IronSourceEvents.RaiseClosed();
		});
	}

	/// <summary>The offerwall opens and is closed on the next frame; it credits nothing by itself.</summary>
	public void showOfferwall()
	{
		Shown.Add("Offerwall");
		Debug.Log("IronSource: showing offerwall");
		EngineLoop.Later(IronSourceEvents.RaiseOfferwallClosed);
	}

	/// <summary>A test's own call: the offerwall network credits the player on the next frame.</summary>
	public void GrantOfferwallCredits(int credits)
	{
		EngineLoop.Later(() => IronSourceEvents.RaiseCredited(credits));
	}
}

/// <summary>The callbacks of the ad network.</summary>
public static class IronSourceEvents
{
	public static event Action onRewardedVideoAdRewardedEvent;
	public static event Action onRewardedVideoAdClosedEvent;
	public static event Action onOfferwallClosedEvent;
	public static event Action<Dictionary<string, object>> onOfferwallAdCreditedEvent;

	internal static void RaiseRewarded() { if (onRewardedVideoAdRewardedEvent != null) onRewardedVideoAdRewardedEvent(); }
	internal static void RaiseClosed() { if (onRewardedVideoAdClosedEvent != null) onRewardedVideoAdClosedEvent(); }
	internal static void RaiseOfferwallClosed() { if (onOfferwallClosedEvent != null) onOfferwallClosedEvent(); }
	internal static void RaiseCredited(int credits)
	{
		if (onOfferwallAdCreditedEvent != null)
			onOfferwallAdCreditedEvent(new Dictionary<string, object> { { "credits", credits }, { "totalCredits", credits } });
	}
}
