/*
 * Builds the store catalog the player sees from the platform store's items, filters it by the
 * player's current segment, and runs limited-time promotions. WireData must be called first; it
 * subscribes to catalog additions, a timer, the platform store's Ready stream and purchase
 * successes. When the store is ready, every item is kept in AllCatalogItems, and each segment
 * change rebuilds Catalog from it. Each item added to Catalog gets trigger monitoring and, if it
 * has promo data, a countdown tied to a saved StorePromoModel that timer ticks decrement. A
 * successful purchase runs a command that consumes inventory, deducts virtual currency prices,
 * computes a bonus and saves.
 */
namespace AdComm
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Adic;
    using Adic.Container;
    using AdComm.Command;
    using AdComm.JsonData;
    using AdComm.Service.Save;
    using Platforms;
    using PlayFab.ClientModels;
    using UniRx;
    using global::UniRx.Triggers;

    public class StoreItemService : IDisposable
    {
        [Inject(TimerService.Timer.Standard)]
        private IObservable<TimeSpan> timer;

        [Inject]
        private GameModel model;

        [Inject]
        private IPlatformStore platformStore;

        [Inject]
        private SaveService saveService;

        [Inject]
        private DataService dataService;

        [Inject]
        private TriggerService triggerService;

        [Inject]
        private global::SegmentService segmentService;

        [Inject]
        private IInjectionContainer container;

        /// <summary>
        /// Holds one value, so a late subscriber still receives the most recent purchase result.
        /// </summary>
        public ReplaySubject<PurchaseSuccessfulData> PurchaseProcessSucceeded = new ReplaySubject<PurchaseSuccessfulData>(1);
        public ReplaySubject<Unit> PurchaseProcessFailed = new ReplaySubject<Unit>(1);

        public ReactiveCollection<CatalogStoreItem> Catalog = new ReactiveCollection<CatalogStoreItem>();
        public ReactiveCollection<CatalogStoreItem> LimitedTimeItems = new ReactiveCollection<CatalogStoreItem>();
        /// <summary>
        /// Has no buffer limit, so every published catalog snapshot is replayed to each new
        /// subscriber.
        /// </summary>
        public ReplaySubject<List<CatalogStoreItem>> StoreUpdated = new ReplaySubject<List<CatalogStoreItem>>();
        /// <summary>
        /// Every item the platform store reported, unfiltered by segment; TriggerService looks up
        /// bundles here by id.
        /// </summary>
        public List<CatalogStoreItem> AllCatalogItems = new List<CatalogStoreItem>();

        private CompositeDisposable disposables = new CompositeDisposable();
        /// <summary>
        /// Subscriptions that belong only to the current segment's catalog; OnSegmentChanged clears
        /// them before rebuilding.
        /// </summary>
        private CompositeDisposable segmentDisposables = new CompositeDisposable();

        public IPlatformStore PlatformStore
        {
            get { return platformStore; }
        }

        /// <summary>
        /// Every subscription made here goes into disposables and ends when Dispose runs.
        /// </summary>
        public void WireData()
        {
            // Each item added to Catalog during a segment rebuild passes through OnItemAdded,
            // which wires its triggers and promo.
            Catalog.ObserveAdd()
                .Select(x => x.Value)
                .Subscribe(OnItemAdded)
                .AddTo(disposables);

            // The timer emits elapsed time; it is converted to seconds because OnTick subtracts
            // from TimeRemaining, which counts in seconds.
            timer
                .Select(ts => (float)ts.TotalSeconds)
                .Subscribe(OnTick)
                .AddTo(disposables);

            platformStore.Ready
                .Subscribe(GetStoreCompleted)
                .AddTo(disposables);

            platformStore.OnPurchaseSuccess
                .Subscribe(ev =>
                {
                    // A bought limited-time offer leaves the store; other items stay for sale.
                    if (LimitedTimeItems.Contains(ev.Item))
                    {
                        ev.Item.Purchased.Value = true;
                    }

                    OnPurchaseCompletedSuccessfully(ev.Item.CatalogItem);
                })
                .AddTo(disposables);
        }

        public void Dispose()
        {
            disposables.Dispose();
            segmentDisposables.Clear();
        }

        /// <summary>
        /// Teardown comes before the rebuild so that trigger callbacks and pending promo
        /// activations from the old catalog cannot touch items of the new one. An item with null
        /// Segments is in every segment; for segment "A", an item listing "A" and "B" is kept and
        /// one listing only "B" is dropped.
        /// </summary>
        private void OnSegmentChanged(string segmentId)
        {
            segmentDisposables.Clear();

            // The trigger subscriptions are dropped here because OnItemAdded registers fresh ones
            // for each item added below.
            triggerService.Dispose();

            Catalog.Clear();
            LimitedTimeItems.Clear();

            var segmentedIds = dataService.Store.Where(x => x.Segments == null || x.Segments.Contains(segmentId)).Select(x => x.ItemId);
            // Keeps the order of AllCatalogItems; ids in the store data with no platform item are
            // skipped.
            var segmentedItems = AllCatalogItems.Where(x => segmentedIds.Contains(x.ItemId));
            segmentedItems.ForEach(Catalog.Add);

            // Publishes a copy so that later changes to Catalog do not alter the snapshot
            // subscribers received.
            StoreUpdated.OnNext(Catalog.ToList());
        }

        private void GetStoreCompleted(List<CatalogStoreItem> catalog)
        {
            for (int i = 0; i < catalog.Count; i++)
            {
                AllCatalogItems.Add(catalog[i]);
            }

            // Subscribing only after AllCatalogItems is filled ensures the first segment rebuild
            // sees the full catalog.
            segmentService.CurrentSegment
                .Subscribe(OnSegmentChanged)
                .AddTo(disposables);
        }

        /// <summary>
        /// Items with no matching store data get no trigger wiring and keep their current IsActive
        /// value.
        /// </summary>
        private void OnItemAdded(CatalogStoreItem item)
        {
            var itemData = dataService.Store.FirstOrDefault(x => x.ItemId == item.ItemId);
            if (itemData != null)
            {
                // The combined trigger result is written straight into IsActive, which is what
                // releases a pending promo below.
                triggerService.MonitorTriggers(itemData.Triggers, x => item.IsActive.Value = x, itemData.TriggerDelay);

                if (itemData.PromoData != null)
                {
                    WireLimitedTimeItem(item, itemData);
                }
            }
        }

        /// <summary>
        /// Three cases: a saved, unpurchased promo resumes its countdown from the saved expiry; a
        /// saved, purchased one is marked Purchased; with no save, a new promo starts only while
        /// now is in [StartDate, EndDate). For example, Duration 24 gives 86400 seconds and an
        /// expiry 24 hours ahead.
        /// </summary>
        private void WireLimitedTimeItem(CatalogStoreItem item, StoreItemData itemData)
        {
            var saveItem = model.StorePromos.FirstOrDefault(x => x.Id == item.ItemId);
            var utc = DateTime.UtcNow;

            if (saveItem != null)
            {
                if (!saveItem.Purchased)
                {
                    // An expiry 2 hours ahead gives 7200 seconds; an expiry already past gives a
                    // negative value, which ends the countdown at once in AddLimitedTimeBundle.
                    item.TimeRemaining.Value = saveItem.Expiry.Subtract(utc).TotalSeconds;
                    AddLimitedTimeBundle(item, saveItem);
                }
                else
                {
                    item.Purchased.Value = true;
                }
            }
            else if (DateTime.Compare(itemData.PromoData.StartDate, utc) <= 0 && DateTime.Compare(itemData.PromoData.EndDate, utc) > 0)
            {
                var duration = itemData.PromoData.Duration;
                item.TimeRemaining.Value = (duration * 60 * 60);
                item.ExpiryDate = utc.AddHours(duration);
                saveItem = new StorePromoModel() { Id = item.ItemId, Expiry = item.ExpiryDate };

                // The promo is saved and listed only when the item first becomes active; if the
                // segment changes first, this pending subscription is cleared and nothing is
                // saved.
                item.IsActive
                    .Where(x => x)
                    .Take(1)
                    .Subscribe(_ =>
                    {
                        model.StorePromos.Add(saveItem);
                        AddLimitedTimeBundle(item, saveItem);
                    }).AddTo(segmentDisposables);
            }
        }

        private void AddLimitedTimeBundle(CatalogStoreItem item, StorePromoModel saveItem)
        {
            LimitedTimeItems.Add(item);

            // TimeRemaining replays its current value on subscribe, so an already elapsed
            // countdown fires immediately; marking the save record Purchased makes the next load
            // take the purchased branch above.
            item.TimeRemaining
                .First(x => x <= 0)
                .Subscribe(__ =>
                {
                    item.IsActive.Value = true;
                    saveItem.Purchased = true;
                })
                .AddTo(disposables);

            // A purchase removes the bundle from both collections and records it in the save
            // model.
            item.Purchased
                .First(x => x)
                .Subscribe(__ =>
                {
                    RemoveLimitedTimeBundle(item);
                    saveItem.Purchased = true;
                })
                .AddTo(disposables);
        }

        private void RemoveLimitedTimeBundle(CatalogStoreItem item)
        {
            LimitedTimeItems.Remove(item);
            Catalog.Remove(item);
        }

        private void OnTick(float seconds)
        {
            // Iterates from the end so that an item removed from LimitedTimeItems by a callback
            // during this loop does not shift the items still to be visited.
            for (int i = LimitedTimeItems.Count - 1; i >= 0; i--)
            {
                LimitedTimeItems[i].TimeRemaining.Value -= seconds;
            }
        }

        /// <summary>
        /// The handler is resolved from the container on each purchase. Its callback deducts the
        /// item's virtual currency prices from local resources, sums a bonus over the consumed
        /// items, and only when store data exists for the item publishes the result, adds the bonus
        /// to PiggyBank and saves.
        /// </summary>
        private void OnPurchaseCompletedSuccessfully(CatalogItem item)
        {
            var command = new ConsumePlayFabInventoryAndGrantRewardsCommand
            {
                OnError = null,

                OnItemConsumed = delegate (List<StoreItemData> itemList)
                {
                    Resources.ResourceModel resource;

                    foreach (var price in item.VirtualCurrencyPrices)
                    {
                        resource = Resources.GetByCurrency(price.Key);
                        // Currencies with no mapped resource are skipped and leave every balance
                        // unchanged.
                        if (resource != Resources.None)
                        {
                            model.Resources[resource].Value -= price.Value;
                        }
                    }

                    var bonus = 0d;

                    foreach (var storeItemData in itemList)
                    {
                        ProcessItem(storeItemData.Rewards, ref bonus);
                    }

                    var data = dataService.Store.FirstOrDefault(x => x.ItemId == item.ItemId);

                    if (data != null)
                    {
                        PurchaseProcessSucceeded.OnNext(new PurchaseSuccessfulData
                        {
                            Item = data,
                            Bonus = bonus
                        });

                        model.PiggyBank.Value += bonus;

                        saveService.Save(null);
                    }
                }
            };

            container.Resolve<ICommandHandler<ConsumePlayFabInventoryAndGrantRewardsCommand>>().Handle(command);
        }

        /// <summary>
        /// Only virtual currency rewards with id "SC" add to the bonus, at half their value rounded
        /// up: a value of 25 gives 12.5, rounded to 13. Every other id and reward type adds
        /// nothing.
        /// </summary>
        private void ProcessItem(RewardModel[] rewards, ref double bonus)
        {
            foreach (var reward in rewards)
            {
                switch (reward.Reward)
                {
                    case RewardModel.RewardType.VirtualCurrency:
                        switch (reward.RewardId)
                        {
                            case "SC":
                                bonus += Math.Ceiling(reward.Value * .5f);
                                break;

                            case "GB":
                                break;
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Published once per successful purchase: the store data of the bought item and the bonus
    /// added to PiggyBank.
    /// </summary>
    public class PurchaseSuccessfulData
    {
        public StoreItemData Item;
        public double Bonus;
    }

    /// <summary>
    /// Window in which a new promo countdown may start, with StartDate inclusive and EndDate
    /// exclusive; Duration is the countdown length in hours.
    /// </summary>
    public class PromoData
    {
        public DateTime StartDate;
        public DateTime EndDate;
        public int Duration;
    }
}
