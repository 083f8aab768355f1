/*
 * Counts each UnlockService.ClaimEvent published on MessageBroker.Default, adding one per event to
 * the value registered under Key in the service's statistics model, until service.Disposables is
 * disposed.
 */
using System;
using Adic;
using UniRx;

namespace AdComm.Extension.Statistic
{
	public class StatisticTotalUnlocksClaimed : IStatisticExtension
	{
		public const string Key = "Unlocks.Claimed.Total";

		private readonly ReactiveProperty<double> value = new ReactiveProperty<double>();

		public StatisticTotalUnlocksClaimed()
		{
		}

		public void WireData(StatisticService service)
		{
			service.Model.Stats.Add(Key, value);

			MessageBroker.Default.Receive<UnlockService.ClaimEvent>()
			.Subscribe((_) =>
			{
				value.Value += 1.0;
			})
			.AddTo(service.Disposables);
		}
	}
}
