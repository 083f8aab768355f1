/*
 * Loads the PlayFab catalog and one store once, joins each store item to its catalog entry, then
 * runs every enabled extension's login and catalog processing and completes Ready with the joined
 * list. Purchases are routed by currency code: "RM" goes to the highest-priority real-money
 * extension, whose results return through its events and are matched to waiting callbacks per
 * item, oldest first; any other code becomes a PlayFab PurchaseItem call. Each purchase emits
 * OnPurchaseStart, then OnPurchaseSuccess or OnPurchaseFail alongside the caller's callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UniRx;

using PlayFab;
using PlayFab.ClientModels;

namespace Platforms {

    /// <summary>
    /// Loads the catalog and the store from PlayFab after the first login, lets every enabled
    /// store extension process them, then reports Ready. Real-money purchases go to the
    /// real-money extension; virtual-currency purchases are PlayFab purchases.
    /// </summary>
    public class PlatformStore : IPlatformStore {

        // The PlayFab store whose prices the game sells at
        public const string STORE_ID = "Main";
        /// <summary>
        /// Although routed to the real-money extension, Purchase still requires the item to list a
        /// price under this code in VirtualCurrencyPrices.
        /// </summary>
        public const string REAL_MONEY = "RM";

        private Logger.Logger logger;
        private PlatformAccount account;
        private List<IPlatformStoreExtension> extensions;
        private IPlatformStoreExtension realMoneyStore;
        /// <summary>
        /// Set only when the real-money extension's login and catalog processing complete without
        /// error; until then, and always after a failure, "RM" purchases fail at once.
        /// </summary>
        private bool realMoneyReady;
        /// <summary>
        /// loading blocks a second load while one runs; loaded, set once processing is done, blocks
        /// any later one. OnLoadError clears loading so a later login retries.
        /// </summary>
        private bool loading;
        private bool loaded;

        private readonly Dictionary<string, CatalogStoreItem> storeMap = new Dictionary<string, CatalogStoreItem>();
        private readonly Dictionary<string, CatalogItem> catalogMap = new Dictionary<string, CatalogItem>();
        /// <summary>
        /// Store items in store order; an id listed twice in the store appears twice here but only
        /// once, the last, in StoreMap.
        /// </summary>
        private readonly List<CatalogStoreItem> catalogStore = new List<CatalogStoreItem>();

        /// <summary>
        /// Emits the list once and completes; as a replay of one, late subscribers still get it.
        /// </summary>
        private readonly ReplaySubject<List<CatalogStoreItem>> ready = new ReplaySubject<List<CatalogStoreItem>>(1);
        private readonly Subject<PurchaseEvent> purchaseStart = new Subject<PurchaseEvent>();
        private readonly Subject<PurchaseEvent> purchaseSuccess = new Subject<PurchaseEvent>();
        private readonly Subject<PurchaseEvent> purchaseFail = new Subject<PurchaseEvent>();

        // Callbacks of the real-money purchases in progress, by item id, oldest first
        private readonly Dictionary<string, Queue<KeyValuePair<Action<PurchaseEvent>, Action<PurchaseEvent>>>> pending =
            new Dictionary<string, Queue<KeyValuePair<Action<PurchaseEvent>, Action<PurchaseEvent>>>>();

        /// <summary>
        /// Keeps the extensions enabled for the platform; the one selling real money with the
        /// highest priority takes "RM" purchases.
        /// </summary>
        public PlatformStore(PlatformAccount account, PlatformType platformType, IEnumerable<IPlatformStoreExtension> extensions) {
            this.logger = Logger.Logger.GetLogger(this);
            this.account = account;
            // A negative priority means disabled; the rest go highest first. With priorities 5, 0
            // and -1 the list holds the first two, in that order.
            this.extensions = extensions.Where(e => e.EnabledForPlatform(platformType) >= 0)
                .OrderByDescending(e => e.EnabledForPlatform(platformType))
                .ToList();
            // Taken after sorting, so it is the highest-priority real-money extension; null when
            // there is none, and then every "RM" purchase fails.
            this.realMoneyStore = this.extensions.FirstOrDefault(e => e.CurrencyType == CurrencyType.Real);

            // Every extension's events are hooked, not only the real-money one's, and results are
            // matched to pending callbacks by item id alone.
            foreach (var extension in this.extensions) {
                extension.PurchaseSuccess += OnExtensionPurchaseSuccess;
                extension.PurchaseFail += OnExtensionPurchaseFail;
            }

            account.OnLogin.Subscribe(OnLogin);
        }

        #region IPlatformStore

        public PlayFabWrapper PlayFab {
            get { return account.PlayFab; }
        }

        public Dictionary<string, CatalogStoreItem> StoreMap {
            get { return storeMap; }
        }

        public Dictionary<string, CatalogItem> CatalogMap {
            get { return catalogMap; }
        }

        public List<CatalogStoreItem> CatalogStore {
            get { return catalogStore; }
        }

        public IObservable<List<CatalogStoreItem>> Ready {
            get { return ready; }
        }

        public IObservable<PurchaseEvent> OnPurchaseStart {
            get { return purchaseStart; }
        }

        public IObservable<PurchaseEvent> OnPurchaseSuccess {
            get { return purchaseSuccess; }
        }

        public IObservable<PurchaseEvent> OnPurchaseFail {
            get { return purchaseFail; }
        }

        public void Purchase(string itemId, string currencyCode, Action<PurchaseEvent> onSuccess, Action<PurchaseEvent> onFail) {
            CatalogStoreItem item;
            if (itemId != null && storeMap.TryGetValue(itemId, out item)) {
                Purchase(item, currencyCode, onSuccess, onFail);
                return;
            }
            // An unknown or null id still emits OnPurchaseStart, with a null item, so listeners
            // see a start before every fail.
            logger.Warning("Purchase of unknown item [{0}]", itemId);
            var ev = new PurchaseEvent(null, currencyCode);
            purchaseStart.OnNext(ev);
            Fail(ev, string.Format("Item [{0}] is not in the store", itemId), onFail);
        }

        public void Purchase(CatalogStoreItem item, string currencyCode, Action<PurchaseEvent> onSuccess, Action<PurchaseEvent> onFail) {
            logger.Info("Purchasing [{0}] with [{1}]...", item.ItemId, currencyCode);
            var ev = new PurchaseEvent(item, currencyCode);
            purchaseStart.OnNext(ev);

            uint price;
            if (item.StoreItem.VirtualCurrencyPrices == null || !item.StoreItem.VirtualCurrencyPrices.TryGetValue(currencyCode, out price)) {
                Fail(ev, string.Format("Item [{0}] has no price in [{1}]", item.ItemId, currencyCode), onFail);
                return;
            }

            if (currencyCode == REAL_MONEY) {
                if (realMoneyStore == null || !realMoneyReady) {
                    Fail(ev, "Real-money purchases are not available", onFail);
                    return;
                }
                // One FIFO queue per item id: two "RM" purchases of the same item in flight get
                // their callbacks in request order, matched to the extension's results as they
                // arrive.
                Queue<KeyValuePair<Action<PurchaseEvent>, Action<PurchaseEvent>>> callbacks;
                if (!pending.TryGetValue(item.ItemId, out callbacks)) {
                    pending[item.ItemId] = callbacks = new Queue<KeyValuePair<Action<PurchaseEvent>, Action<PurchaseEvent>>>();
                }
                callbacks.Enqueue(new KeyValuePair<Action<PurchaseEvent>, Action<PurchaseEvent>>(onSuccess, onFail));
                // No callback runs here; the result comes back through OnExtensionPurchaseSuccess
                // or OnExtensionPurchaseFail.
                realMoneyStore.Purchase(item, currencyCode);
                return;
            }

            // The server checks the balance, takes the price and adds the item to the inventory
            PlayFab.PurchaseItem(item.ItemId, currencyCode, (int)price, STORE_ID, result => {
                logger.Info("Purchase of [{0}] with [{1}] succeeded", item.ItemId, currencyCode);
                Succeed(new PurchaseEvent(item, currencyCode, null, result), onSuccess);
            }, error => {
                // Null message: Fail keeps the PlayFab error already on the event. The wrapper has
                // logged that error as well.
                Fail(new PurchaseEvent(item, currencyCode, error), null, onFail);
            });
        }

        #endregion IPlatformStore

        private void OnLogin(LoginResult result) {
            if (loading || loaded) return;
            loading = true;
            logger.Debug("Loading catalog and store [{0}]...", STORE_ID);

            // Catalog first, then store, one after the other; either error ends in OnLoadError,
            // and nothing is built until both have arrived.
            PlayFab.GetCatalogItems(catalogResult => {
                PlayFab.GetStoreItems(STORE_ID, storeResult => {
                    BuildStore(catalogResult.Catalog, storeResult.Store);
                    ProcessExtensions(result);
                }, OnLoadError);
            }, OnLoadError);
        }

        private void OnLoadError(PlayFabError error) {
            // The next login tries again
            loading = false;
            logger.Error("Loading the store failed: {0}", error.ErrorMessage);
        }

        private void BuildStore(List<CatalogItem> catalog, List<StoreItem> store) {
            // Catalog entries are indexed first so store items can be joined to them; an id
            // repeated in the catalog keeps its last entry.
            foreach (var catalogItem in catalog) {
                catalogMap[catalogItem.ItemId] = catalogItem;
            }
            foreach (var storeItem in store) {
                CatalogItem catalogItem;
                if (!catalogMap.TryGetValue(storeItem.ItemId, out catalogItem)) {
                    logger.Warning("Store item [{0}] is not in the catalog", storeItem.ItemId);
                    continue;
                }
                var item = new CatalogStoreItem(catalogItem, storeItem);
                storeMap[item.ItemId] = item;
                catalogStore.Add(item);
            }
            logger.Debug("Store [{0}] has {1} items of {2} in the catalog", STORE_ID, catalogStore.Count, catalogMap.Count);
        }

        /// <summary>
        /// Each extension logs in, then processes the catalog; one that fails is left out, and
        /// Ready follows once all are done.
        /// </summary>
        private void ProcessExtensions(LoginResult result) {
            // Select is lazy: each extension's OnLogin runs when ToArray below enumerates the
            // sequence. Each chain waits for login, then for ProcessCatalog on the joined list,
            // and reduces the whole run to one Unit at completion.
            var processed = extensions.Select(extension =>
                extension.OnLogin(this, result)
                    .SelectMany(_ => extension.ProcessCatalog(catalogStore))
                    .AsSingleUnitObservable()
                    .Select(_ => {
                        if (extension == realMoneyStore) realMoneyReady = true;
                        return Unit.Default;
                    })
                    .Catch<Unit, Exception>(e => {
                        logger.Error("Store extension [{0}] failed: {1}", extension.GetType().Name, e.Message);
                        return Observable.ReturnUnit();
                    }));

            // Ready completes here, so it fires once per store object.
            Observable.WhenAll(processed.ToArray()).Subscribe(_ => {
                loaded = true;
                loading = false;
                logger.Info("Store ready");
                ready.OnNext(catalogStore);
                ready.OnCompleted();
            });
        }

        private void OnExtensionPurchaseSuccess(PurchaseEvent ev) {
            Succeed(ev, Dequeue(ev).Key);
        }

        private void OnExtensionPurchaseFail(PurchaseEvent ev) {
            Fail(ev, null, Dequeue(ev).Value);
        }

        // The callbacks of the oldest purchase of the item; none for a purchase the store
        // delivers by itself
        private KeyValuePair<Action<PurchaseEvent>, Action<PurchaseEvent>> Dequeue(PurchaseEvent ev) {
            Queue<KeyValuePair<Action<PurchaseEvent>, Action<PurchaseEvent>>> callbacks;
            // An emptied queue stays in the dictionary. With no match, the default pair has null
            // Key and Value, so Succeed and Fail publish the event but run no callback, as for a
            // purchase the store delivers by itself.
            if (ev.Item != null && pending.TryGetValue(ev.Item.ItemId, out callbacks) && callbacks.Count > 0) {
                return callbacks.Dequeue();
            }
            return default(KeyValuePair<Action<PurchaseEvent>, Action<PurchaseEvent>>);
        }

        private void Succeed(PurchaseEvent ev, Action<PurchaseEvent> onSuccess) {
            // try/finally: the caller's callback runs even when an OnPurchaseSuccess subscriber
            // throws, and that exception then propagates after it; Fail does the same.
            try {
                purchaseSuccess.OnNext(ev);
            } finally {
                if (onSuccess != null) onSuccess(ev);
            }
        }

        private void Fail(PurchaseEvent ev, string message, Action<PurchaseEvent> onFail) {
            // An error already on the event wins over message; otherwise an UnknownError carries
            // message, or "Purchase failed" when message is null, as on the extension-fail path.
            if (ev.Error == null) {
                ev.Error = new PlayFabError() {
                    Error = PlayFabErrorCode.UnknownError,
                    ErrorMessage = message ?? "Purchase failed"
                };
            }
            logger.Warning("Purchase of [{0}] with [{1}] failed: {2}", ev.Item != null ? ev.Item.ItemId : null, ev.CurrencyCode, ev.Error.ErrorMessage);
            try {
                purchaseFail.OnNext(ev);
            } finally {
                if (onFail != null) onFail(ev);
            }
        }
    }
}
