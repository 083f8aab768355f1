/*
 * Applies a list of purchased item instances. Each item's catalog entry is expanded into game
 * model changes and reward entries. The instance is then stored in the external inventory,
 * replacing any entry with the same ItemInstanceId or else appended. ProcessItem recurses into
 * bundled items, credits bundled "SC" currency straight onto the model, and hands experiment items
 * to GrantRewardCommand.
 */
namespace AdComm.Command
{
	using System.Collections.Generic;
	using System.Linq;
	using Adic;
	using PlayFab.ClientModels;
	using Platforms;
	
	public class GrantItemInstanceRewardsCommand : Command
	{
		[Inject]
		private GameModel model;
		
		[Inject]
		private IPlatformStore store;
		
		[Inject]
		private DataService dataService;

		public override void Execute(params object[] parameters)
		{
			var itemInstances = (List<ItemInstance>)parameters[0];
			var rewards = (List<RewardModel>)parameters[1];

			foreach (var item in itemInstances)
			{
				ProcessItem(item.ItemId, ref rewards);
				// Matching on ItemInstanceId keeps one inventory entry per instance, so processing
				// the same instance again updates it instead of duplicating it.
				var existingIndex = dataService.ExternalData.Inventory.FindIndex(i => i.ItemInstanceId == item.ItemInstanceId);
				
				if(existingIndex >= 0)
				{
					dataService.ExternalData.Inventory[existingIndex] = item;
				}
				else
				{
					dataService.ExternalData.Inventory.Add(item);
				}
			}
		}

		private void ProcessItem(string itemId, ref List<RewardModel> rewards)
		{
			var item = store.CatalogMap[itemId];

			if(item.Bundle != null)
			{
				if(item.Bundle.BundledItems != null)
				{
					foreach (string id in item.Bundle.BundledItems)
					{
						// Each bundled id goes through the same catalog lookup, so bundles inside
						// bundles are expanded depth first.
						ProcessItem(id, ref rewards);
					}
				}

				if(item.Bundle.BundledVirtualCurrencies != null && item.Bundle.BundledVirtualCurrencies.ContainsKey("SC"))
				{
					var scToAdd = item.Bundle.BundledVirtualCurrencies["SC"];
					model.Resources[Resources.GetByCurrency("SC")].Value += scToAdd;

					// SC from every bundle collects into a single reward entry, so two bundles of
					// 50 SC raise its Value by 100.
					var reward = rewards.FirstOrDefault(r => r.RewardId == Resources.GetByCurrency("SC").Id);

					if(reward == null)
					{
						reward = new RewardModel { Reward = RewardModel.RewardType.Resources, RewardId = Resources.GetByCurrency("SC").Id };
						rewards.Add(reward);
					}

					reward.Value += scToAdd;
				}
			}

			if(item.ItemClass == "Experiment")
			{
				var experimentReward = new RewardModel()
				{
					Reward = RewardModel.RewardType.Experiment,
					RewardId = item.ItemId
				};

				// Experiments are granted through GrantRewardCommand with no Value set, while the
				// SC above is added to the model directly.
				dispatcher.Dispatch<GrantRewardCommand>(experimentReward);
				rewards.Add(experimentReward);
			}
		}
	}
}
