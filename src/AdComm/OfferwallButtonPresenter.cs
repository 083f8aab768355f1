/*
 * Shows the offerwall button only while the ad service reports the offerwall as ready. On click it
 * publishes a start event, shows the offerwall, and then publishes a fail or finish event based on
 * the result.
 */
using System;
using Adic;
using Platforms;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm
{
	public class OfferwallButtonPresenter : MonoBehaviour
	{
		private void Start()
		{
			this.Inject();
			this.Btn_Offerwall = base.GetComponent<Button>();
			this.ads.OfferwallReady.Subscribe(this.Btn_Offerwall.gameObject.SetActive).AddTo(base.gameObject);
			this.Btn_Offerwall.onClick.AsObservable().Subscribe(this.ShowOfferwall).AddTo(base.gameObject);
		}

		private void ShowOfferwall(Unit click)
		{
			MessageBroker.Default.Publish<PlatformAd.AdStartEvent>(new PlatformAd.AdStartEvent
			{
				Type = PlatformAd.AdType.OfferWall,
				Optional = true,
				Context = "OfferWall",
				Origin = base.GetType().FullName
			});
			this.ads.ShowOfferwall().Subscribe(this.OnShowOfferwallComplete);
		}

		private void OnShowOfferwallComplete(PlatformAd.ShowResult result)
		{
			// Only Failed counts as failure, and every other result is reported as a finished ad.
			// All three events carry the same context and origin.
			if (result == PlatformAd.ShowResult.Failed)
			{
				MessageBroker.Default.Publish<PlatformAd.AdFailEvent>(new PlatformAd.AdFailEvent
				{
					Type = PlatformAd.AdType.OfferWall,
					Context = "OfferWall",
					Origin = base.GetType().FullName
				});
				return;
			}
			MessageBroker.Default.Publish<PlatformAd.AdFinishEvent>(new PlatformAd.AdFinishEvent
			{
				Type = PlatformAd.AdType.OfferWall,
				Context = "OfferWall",
				Origin = base.GetType().FullName
			});
		}

		private Button Btn_Offerwall;

		[Inject]
		private PlatformAd ads;
	}
}
