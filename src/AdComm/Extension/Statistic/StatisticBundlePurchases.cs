/*
 * Counts every successful store purchase whose CurrencyCode is "RM", adding one per purchase to
 * the value registered under Key in the service's statistics model, until service.Disposables is
 * disposed.
 */
using System;
using Platforms;
using Adic;
using UniRx;
using PlayFab.ClientModels;

namespace AdComm.Extension.Statistic
{
	public class StatisticBundlePurchases : IStatisticExtension
	{
		public const string Key = "Store.Bundle.Purchased";

		[Inject]
		private IPlatformStore platformStore;

		private readonly ReactiveProperty<double> value = new ReactiveProperty<double>();

		public StatisticBundlePurchases()
		{
		}

		public void WireData(StatisticService service)
		{
			service.Model.Stats.Add(Key, value);

			platformStore.OnPurchaseSuccess
			.Where((evt) => evt.CurrencyCode == "RM")
			.Subscribe((_) =>
			{
				// The count rises by one per purchase event, whatever the item or its price.
				value.Value += 1.0;
			})
			.AddTo(service.Disposables);
		}
	}
}
