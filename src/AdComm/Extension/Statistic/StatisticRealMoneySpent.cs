/*
 * Sums the "RM" price of the catalog item in each successful purchase whose CurrencyCode is "RM",
 * publishing the running total under Key in the service's statistics model.
 */
using System;
using Platforms;
using Adic;
using UniRx;
using PlayFab.ClientModels;

namespace AdComm.Extension.Statistic
{
	public class StatisticRealMoneySpent : IStatisticExtension
	{
		public const string Key = "Store.RealMoney.Spent";

		[Inject]
		private IPlatformStore platformStore;

		private readonly ReactiveProperty<double> value = new ReactiveProperty<double>();

		public StatisticRealMoneySpent()
		{
		}

		public void WireData(StatisticService service)
		{
			service.Model.Stats.Add(Key, value);

			platformStore.OnPurchaseSuccess
			.Where((evt) => evt.CurrencyCode == "RM")
			.Subscribe((item) =>
			{
				// The indexer throws when the item lists no "RM" price; the stored amount is added
				// as is, with no unit conversion.
				value.Value += item.Item.CatalogItem.VirtualCurrencyPrices["RM"];
			})
			.AddTo(service.Disposables);
		}
	}
}
