/*
 * Counts rewarded video ad rewards published as AdRewardEvent on MessageBroker.Default, adding one
 * per event to the value registered under Key; rewards from other ad types are ignored.
 */
using System;
using Adic;
using UniRx;
using Platforms;

namespace AdComm.Extension.Statistic
{
	public class StatisticPropagandaSuccess : IStatisticExtension
	{
		public const string Key = "Propaganda.Success.Total";

		private readonly ReactiveProperty<double> value = new ReactiveProperty<double>();

		public StatisticPropagandaSuccess()
		{
		}

		public void WireData(StatisticService service)
		{
			service.Model.Stats.Add(Key, value);

			MessageBroker.Default.Receive<PlatformAd.AdRewardEvent>()
			.Where((ad_event) => ad_event.Type == PlatformAd.AdType.RewardedVideo)
			.Subscribe((_) =>
			{
				value.Value += 1.0;
			})
			.AddTo(service.Disposables);
		}
	}
}
