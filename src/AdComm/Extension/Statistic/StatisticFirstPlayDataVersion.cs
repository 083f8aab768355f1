/*
 * Records the injected data version as a number the first time a GameStartedEvent arrives after
 * wiring, so the value under Key keeps the version the player first played with.
 */
using System;
using UniRx;
using Adic;

namespace AdComm.Extension.Statistic
{
	public class StatisticFirstPlayDataVersion : IStatisticExtension
	{
		public const string Key = "FirstPlay.DataVersion";

		[Inject(InjectionIdentifiers.Constants.DataVersion)]
		private string dataVersion;

		private readonly ReactiveProperty<double> value = new ReactiveProperty<double>();

		public StatisticFirstPlayDataVersion()
		{
		}

		public void WireData(StatisticService service)
		{
			service.Model.Stats.Add(Key, value);

			// Take(1) ends the subscription after the first game start, so later starts never
			// change the value.
			MessageBroker.Default.Receive<GameController.GameStartedEvent>()
			.Take(1)
			.Subscribe((_) =>
			{
				// A value above zero already held by the property is kept, so only an unset or
				// zero value is replaced.
				if (value.Value <= 0.0)
				{
					value.Value = Convert.ToDouble(dataVersion);
				}
			})
			.AddTo(service.Disposables);
		}
	}
}
