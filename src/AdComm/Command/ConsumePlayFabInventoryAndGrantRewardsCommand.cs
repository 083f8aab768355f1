using System;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using Platforms;
using Adic;
using UniRx;
using Platforms.Logger;
using AdComm.JsonData;

namespace AdComm.Command {

	/// <summary>
	/// Consumes every usable inventory item on PlayFab and grants the matching store rewards once
	/// per remaining use.
	/// </summary>
	public class ConsumePlayFabInventoryAndGrantRewardsCommandHandler : ICommandHandler<ConsumePlayFabInventoryAndGrantRewardsCommand> {

		[Inject]
		private PlayFabWrapper playFab;

		[Inject]
		private DataService dataService;

		[Inject]
		private ICommandDispatcher dispatcher;
		public void Handle(ConsumePlayFabInventoryAndGrantRewardsCommand cmd) {
			// A supplied inventory skips the PlayFab fetch; null means fetch, while an empty list
			// means nothing to consume.
			if (cmd.UseThisInventoryInsteadOfRetrievingFromPlayFab == null ) {
				playFab.GetUserInventory(delegate(GetUserInventoryResult result) {
					OnUserInventory(cmd, result.Inventory);
				}, cmd.OnError);
			} else {
				OnUserInventory(cmd, cmd.UseThisInventoryInsteadOfRetrievingFromPlayFab);
			}
		}

		/// <summary>
		/// OnItemConsumed is called exactly once on success, with an empty list when nothing was
		/// consumed.
		/// </summary>
		void OnUserInventory(ConsumePlayFabInventoryAndGrantRewardsCommand cmd, List<ItemInstance> inventory) {
			var observableList = new List<IObservable<Unit>>();
			var itemsConsumed = new List<StoreItemData>();
			if (inventory == null || inventory.Count == 0) {
				if (cmd.OnItemConsumed != null) {
					cmd.OnItemConsumed(itemsConsumed);
				}
			} else {
				foreach (var item in inventory) {
					var playFabItem = item;
					// Items without a use count, or with zero uses left, are skipped and never
					// consumed.
					if (playFabItem.RemainingUses.HasValue && playFabItem.RemainingUses.Value > 0) {

						// Deferred so the consume call only starts when Concat subscribes, one
						// item after another.
						observableList.Add(Observable.Create<Unit>(observer => {
							playFab.ConsumeItem(playFabItem.ItemInstanceId, playFabItem.RemainingUses.Value, delegate (ConsumeItemResult success) {
								// Consumed items with no matching store entry are still consumed
								// on PlayFab but grant nothing.
								var storeItemData = dataService.Store.Find(v => v.ItemId == playFabItem.ItemId);
								if (storeItemData != null) {
									itemsConsumed.Add(storeItemData);
									foreach (var reward in storeItemData.Rewards) {
										//No need to grant virtual currency since playfab does it automatically. We however still need to track the store transactions
										if (reward.Reward == RewardModel.RewardType.VirtualCurrency && cmd.DoNotGrantVirtualCurrency) {
											continue;
										} else {
											// Example: an item with 3 remaining uses dispatches
											// each reward 3 times.
											for (int i = 0; i < (playFabItem.RemainingUses??0); i++) {
												//The calculated bonus data might be different than what was calculated at the point of purchase
												dispatcher.Dispatch<GrantRewardCommand>(new object[] { reward, null, null });
											}
										}
									}
								}

								// Completing lets Concat move to the next item; any error stops
								// the chain and skips the remaining items.
								observer.OnCompleted();
							}, error => {
								observer.OnError(error.ToException());
							});
							return Disposable.Empty;
						}));
					}
				}
				if (observableList.Count == 0) {
					if (cmd.OnItemConsumed != null) {
						cmd.OnItemConsumed(itemsConsumed);
					}
				} else {
					Observable
						.Concat(observableList)
						.AsSingleUnitObservable()
						.Subscribe(
							_ => {
								if (cmd.OnItemConsumed != null) {
									cmd.OnItemConsumed(itemsConsumed);
								}
							},
							error => {
								if (cmd.OnError != null) {
									// The cast assumes every error came from the PlayFab wrapper
									// via ToException.
									cmd.OnError(((PlayFabWrapper.Exception)error).Error);
								}
							}
						);
				}
			}
		}
	}

	public class ConsumePlayFabInventoryAndGrantRewardsCommand {
		public Action<List<StoreItemData>> OnItemConsumed;
		public Action<PlayFabError> OnError;
		public List<ItemInstance> UseThisInventoryInsteadOfRetrievingFromPlayFab;
		public bool DoNotGrantVirtualCurrency;
	}
}
