/*
 * Counts each MedalService.UnlockEvent published on MessageBroker.Default, adding one per event to
 * the value registered under Key in the service's statistics model, until service.Disposables is
 * disposed.
 */
using System;
using Adic;
using UniRx;

namespace AdComm.Extension.Statistic
{
	public class StatisticTotalMedalsUnlocked : IStatisticExtension
	{
		public const string Key = "Medal.Unlocked.Total";

		private readonly ReactiveProperty<double> value = new ReactiveProperty<double>();

		public StatisticTotalMedalsUnlocked()
		{
		}

		public void WireData(StatisticService service)
		{
			service.Model.Stats.Add(Key, value);

			MessageBroker.Default.Receive<MedalService.UnlockEvent>()
			.Subscribe((_) =>
			{
				value.Value += 1.0;
			})
			.AddTo(service.Disposables);
		}
	}
}
