/*
 * Forwards each ad reward event from the global message broker to the analytics service as an
 * "ad_end" event, carrying ad type, reward, offer context and origin. The subscription lives in
 * the service's Disposables, so disposing the service stops the reporting.
 */
using UniRx;
using Platforms;
using System.Collections.Generic;

namespace AdComm.Analytic.Kongregate
{
	public class AdReward: IKongregateAnalyticExtension
	{
		const string KEY = "ad_end";

		KongregateAnalyticService service;

		public void WireData(KongregateAnalyticService service)
		{
			this.service = service;

			MessageBroker.Default.Receive<PlatformAd.AdRewardEvent>()
				.Subscribe(OnAdRewardEvent)
				.AddTo(this.service.Disposables);
		}

		void OnAdRewardEvent(PlatformAd.AdRewardEvent evt)
		{
			var option = new Dictionary<string, object>
			{
				{ "ad_type", evt.Type },
				{ "reward", evt.Reward },
				{ "context_of_offer", evt.Context },
				{ "origin", evt.Origin }
			};
			
			service.SendEvent(KEY, option);
		}
	}
}
