/*
 * Counts rewarded video ad failures published as AdFailEvent on MessageBroker.Default, adding one
 * per event to the value registered under Key; failures of other ad types are ignored.
 */
using System;
using Adic;
using UniRx;
using Platforms;

namespace AdComm.Extension.Statistic
{
	public class StatisticPropagandaFailed : IStatisticExtension
	{
		public const string Key = "Propaganda.Failed.Total";

		private readonly ReactiveProperty<double> value = new ReactiveProperty<double>();

		public StatisticPropagandaFailed()
		{
		}

		public void WireData(StatisticService service)
		{
			service.Model.Stats.Add(Key, value);

			MessageBroker.Default.Receive<PlatformAd.AdFailEvent>()
			.Where((ad_event) => ad_event.Type == PlatformAd.AdType.RewardedVideo)
			.Subscribe((_) =>
			{
				value.Value += 1.0;
			})
			.AddTo(service.Disposables);
		}
	}
}
