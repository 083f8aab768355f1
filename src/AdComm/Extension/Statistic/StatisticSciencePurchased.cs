/*
 * Totals "scientist" resources gained two ways: ResourceQuantity rewards of researched experiments
 * received on MessageBroker.Default, and "SC" currency bundled in successful purchases of
 * "VirtualCurrencyScience" or "VirtualCurrencyBundle" items. Both subscriptions add into the same
 * value under Key.
 */
using System;
using Platforms;
using Adic;
using UniRx;
using PlayFab.ClientModels;

namespace AdComm.Extension.Statistic
{
	public class StatisticSciencePurchased : IStatisticExtension
	{
		public const string Key = "Store.Science.Purchased";

		[Inject]
		private IPlatformStore platformStore;

		private readonly ReactiveProperty<double> value = new ReactiveProperty<double>();

		public StatisticSciencePurchased()
		{
		}

		public void WireData(StatisticService service)
		{
			service.Model.Stats.Add(Key, value);

			MessageBroker.Default.Receive<ExperimentItemViewModel.ExperimentResearchedEvent>()
			.SelectMany((evt) => evt.Experiment.Rewards)
			.Where((reward) => reward.Type == ExperimentModel.ERewardType.ResourceQuantity && reward.Resources.Contains(Resources.Get("scientist")))
			.Subscribe((reward) =>
			{
				value.Value += reward.Value;
			})
			.AddTo(service.Disposables);

			platformStore.OnPurchaseSuccess
			.Where((evt) => evt.Item.CatalogItem.ItemClass == "VirtualCurrencyScience" || evt.Item.CatalogItem.ItemClass == "VirtualCurrencyBundle")
			.SelectMany((evt) => evt.Item.CatalogItem.Bundle.BundledVirtualCurrencies)
			.Where((bundle) => bundle.Key == "SC")
			.Subscribe((item) =>
			{
				value.Value += item.Value;
			})
			.AddTo(service.Disposables);
		}
	}
}
