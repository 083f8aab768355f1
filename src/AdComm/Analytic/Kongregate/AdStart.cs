/*
 * Reports each ad start as an "ad_start" event with the ad type as a string, whether the ad was
 * optional, the offer context and the origin. It then also sends an Adjust event if the analytics
 * settings map the key "ad" to a token.
 */
using UniRx;
using Platforms;
using System.Collections.Generic;

namespace AdComm.Analytic.Kongregate
{
	public class AdStart: IKongregateAnalyticExtension
	{
		const string ADJUST_KEY = "ad";
		const string KEY = "ad_start";

		KongregateAnalyticService service;

		public void WireData(KongregateAnalyticService service)
		{
			this.service = service;

			MessageBroker.Default.Receive<PlatformAd.AdStartEvent>()
				.Subscribe(OnAdStart)
				.AddTo(this.service.Disposables);
		}

		void OnAdStart(PlatformAd.AdStartEvent evt)
		{
			var option = new Dictionary<string, object>
			{
				{ "ad_type", evt.Type.ToString() },
				{ "is_optional", evt.Optional },
				{ "context_of_offer", evt.Context },
				{ "origin", evt.Origin }
			};
			
			service.SendEvent(KEY, option);

			var adjustToken = service.GetAdjustToken(ADJUST_KEY);

			// GetAdjustToken returns an empty string when the map has no entry for the key, so in
			// that case only the plain event is sent.
			if(!string.IsNullOrEmpty(adjustToken))
			{
				service.SendAdjustEvent(adjustToken);
			}
		}
	}
}
