/*
 * Holds, as UtcTicks from the Standard timer's scheduler, the time of the latest successful
 * purchase whose CurrencyCode is "RM", registered under Key in the service's statistics model.
 */
using System;
using Platforms;
using Adic;
using UniRx;
using PlayFab.ClientModels;

namespace AdComm.Extension.Statistic
{
	public class StatisticLastSpendDate : IStatisticExtension
	{
		public const string Key = "Store.LastSpend.Date";

		[Inject]
		private IPlatformStore platformStore;

		[Inject]
		private TimerService timerService;

		private readonly ReactiveProperty<double> value = new ReactiveProperty<double>();

		public StatisticLastSpendDate()
		{
		}

		public void WireData(StatisticService service)
		{
			// Seeded with the current time before registration, so until a purchase arrives the
			// stat reads as the wiring time, not zero.
			value.Value = timerService.GetScheduler(TimerService.Timer.Standard).Now.UtcTicks;
			service.Model.Stats.Add(Key, value);

			platformStore.OnPurchaseSuccess
			.Where((evt) => evt.CurrencyCode == "RM")
			.Subscribe((item) =>
			{
				// Each qualifying purchase overwrites the value rather than adding to it.
				value.Value = timerService.GetScheduler(TimerService.Timer.Standard).Now.UtcTicks;
			})
			.AddTo(service.Disposables);
		}
	}
}
