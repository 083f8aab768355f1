/*
 * Adds up the "GO" currency amounts granted by successful purchases of catalog items whose
 * ItemClass is "VirtualCurrencyGold" or "VirtualCurrencyBundle", publishing the running sum under
 * Key in the service's statistics model.
 */
using System;
using Platforms;
using Adic;
using UniRx;
using PlayFab.ClientModels;

namespace AdComm.Extension.Statistic
{
	public class StatisticGoldPurchased : IStatisticExtension
	{
		public const string Key = "Store.Gold.Purchased";

		[Inject]
		private IPlatformStore platformStore;

		private readonly ReactiveProperty<double> value = new ReactiveProperty<double>();

		public StatisticGoldPurchased()
		{
		}

		public void WireData(StatisticService service)
		{
			service.Model.Stats.Add(Key, value);

			platformStore.OnPurchaseSuccess
			.Where((evt) => evt.Item.CatalogItem.ItemClass == "VirtualCurrencyGold" || evt.Item.CatalogItem.ItemClass == "VirtualCurrencyBundle")
			.SelectMany((evt) => evt.Item.CatalogItem.Bundle.BundledVirtualCurrencies)
			.Where((bundle) => bundle.Key == "GO")
			.Subscribe((item) =>
			{
				value.Value += item.Value;
			})
			.AddTo(service.Disposables);
		}
	}
}
