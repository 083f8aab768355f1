/*
 * Builds one inventory container per capsule from the player's PlayFab crate items. It publishes
 * the selected capsule and its container through one-slot replay subjects, and opens crates
 * through a cloud script call. PostConstruct must run before ChangeCrate or OpenNextCrate, because
 * it is the only place containers are created and filled. Opening a crate takes the first item of
 * a container, waits for the cloud script result, then consumes the item locally, lowers the crate
 * count, dispatches a grant command and broadcasts a CrateRewardEvent.
 */
using System.Collections.Generic;
using System.Linq;
using Adic;
using PlayFab;
using PlayFab.ClientModels;
using Platforms;
using Platforms.Logger;
using UniRx;
using AdComm.Command;

namespace AdComm {
    /// <summary>
    /// Connects Capsule Data to a rendered window
    /// </summary>
    public class CapsuleInventoryViewModel {
        /// <summary>
        /// Name of the cloud script function that CreateCloudscriptCall runs for every crate open.
        /// </summary>
        private const string CLOUD_SCRIPT_FUNCTION = "LimitedCrateHandlerV4";

        [Inject] public GameModel Model;
        [Inject] private ICommandDispatcher dispatcher;
        [Inject] private PlayFabWrapper playFab;
        [Inject] private DataService data;
        [Inject(InjectionIdentifiers.Constants.DataVersion)] private string dataVersion;

        private Logger logger;

        /// <summary>
        /// With a buffer of one, a late subscriber at once receives the capsule most recently
        /// passed to ChangeCrate.
        /// </summary>
        public ReplaySubject<CapsuleModel> Crate = new ReplaySubject<CapsuleModel>(1);
        /// <summary>
        /// Keyed by capsule BaseData.Id, while inventory items are matched to capsules by ItemId.
        /// </summary>
        public Dictionary<string, InventoryContainer> InventoryContainers = new Dictionary<string, InventoryContainer>();

        public ReplaySubject<InventoryContainer> Inventory = new ReplaySubject<InventoryContainer>(1);

        [Inject]
        private void PostConstruct() {
            logger = Logger.GetLogger(this);

            // Create an inventory container for each capsule
            foreach (CapsuleModel capsule in Model.Capsules.Values) {
                // TryGetValue keeps two capsules with the same BaseData.Id from making Add throw
                // on a duplicate key.
                if (!InventoryContainers.TryGetValue(capsule.BaseData.Id, out InventoryContainer container)) {
                    container = new InventoryContainer();
                    InventoryContainers.Add(capsule.BaseData.Id, container);
                }
            }

            // Iterate over all capsules in the player's inventory, 
            // and find the correct capsule model for the capsule and 
            // add it to the corresponding inventory container.
            foreach (ItemInstance item in data.ExternalData.Inventory.Where(item => item.ItemClass == "Crate")
                .OrderBy(item => item.PurchaseDate)) {
                // Crate items whose ItemId is not a key of Model.Capsules are skipped and never
                // counted.
                if (!Model.Capsules.TryGetValue(item.ItemId, out CapsuleModel capsule)) {
                    continue;
                }

                // This indexer cannot miss, because the first loop made a container for every
                // capsule's BaseData.Id.
                InventoryContainer container = InventoryContainers[capsule.BaseData.Id];

                container.Inventory.Add(item);
                // A null RemainingUses counts as one crate, so items with 3 uses and null uses
                // give a total of 4. The purchase-date ordering puts the oldest item at index 0,
                // which OpenNextCrate opens first.
                container.TotalCrates.Value += item.RemainingUses ?? 1;
            }
        }

        public void ChangeCrate(string crateId) {
            // crateId must be a key of Model.Capsules. A capsule without a container gets a fresh
            // empty one that is not stored.
            CapsuleModel crate = Model.Capsules[crateId];

            Crate.OnNext(crate);
            Inventory.OnNext(InventoryContainers.TryGetValue(crate.BaseData.Id, out InventoryContainer inventoryContainer)
                ? inventoryContainer
                : new InventoryContainer());
        }

        public IObservable<RewardModel> OpenNextCrate(InventoryContainer container, bool adBonus) {
            if (container.Inventory.Count == 0) {
                // An empty container gives an observable that fails with IndexOutOfRangeException
                // instead of throwing at the call site.
                return Observable.Throw<RewardModel>(new System.IndexOutOfRangeException());
            }

            // Get next inventory item and craft roll list 
            ItemInstance item = container.Inventory[0];
            // The item stays in the list until the result arrives, so a second call made before
            // then picks the same item.
            var roll = CreateCloudscriptCall(item.ItemInstanceId, adBonus);

            return roll.Select(itemInstances => {
                // Remove the item from player inventory
                int remainingUses = data.ConsumeItemInstance(item.ItemInstanceId);

                // An item with uses left stays at index 0, so the next open uses the same
                // instance.
                if (remainingUses <= 0) {
                    // Remove one of this item from the view inventory and decrement the count
                    container.Inventory.Remove(item);
                }

                // Lowered once per open, even when the item stays, because TotalCrates counts
                // remaining uses rather than items.
                container.TotalCrates.Value--;

                var list = new List<RewardModel>();

                // Grant the items from the craft results
                dispatcher.Dispatch<GrantItemInstanceRewardsCommand>(itemInstances, list);

                // Broadcast
                MessageBroker.Default.Publish(new CrateRewardEvent {
                    Id = item.ItemId,
                    Rewards = list,
                });

                // The command is given the list to fill. The first granted reward is returned, or
                // a new empty RewardModel when none were added.
                return list.Count > 0 ? list[0] : new RewardModel();
            });
        }

        private IObservable<List<ItemInstance>> CreateCloudscriptCall(string dropId, bool adBonus) {
            if (!playFab.IsClientLoggedIn()) {
                logger.Error("Must be logged in to execute a cloud script");
                // Never emits no value, no error and no completion, so subscribers are left
                // waiting.
                return Observable.Never<List<ItemInstance>>();
            }

            var args = new {
                dropId,
                dataVersion,
                method = "open",
                adBonus,
            };

            // Create runs this body once per subscription, so each subscriber starts its own cloud
            // script call. The returned Disposable.Empty means unsubscribing does not stop a
            // request already sent.
            return Observable.Create<List<ItemInstance>>(observer => {
                playFab.ExecuteCloudScript<List<ItemInstance>>(CLOUD_SCRIPT_FUNCTION,
                    args,
                    result => {
                        // The cast requires FunctionResult to be a List<ItemInstance>; any other
                        // type throws inside the callback.
                        observer.OnNext((List<ItemInstance>) result.FunctionResult);
                        observer.OnCompleted();
                    }, e =>
                        observer.OnError(e.ToException()));

                return Disposable.Empty;
            });
        }

        public struct CrateRewardEvent {
            public string Id;

            public List<RewardModel> Rewards;
        }

        /// <summary>
        /// Inventory is ordered oldest first. TotalCrates is the sum of remaining uses, not the
        /// item count.
        /// </summary>
        public class InventoryContainer {
            public List<ItemInstance> Inventory = new List<ItemInstance>();
            public ReactiveProperty<int> TotalCrates = new ReactiveProperty<int>();
        }
    }
}
