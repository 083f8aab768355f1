/*
 * Base for Unity IAP stores that sell PlayFab catalog items priced in "RM", with receipt
 * validation left to subclasses through ValidateReceipt. OnLogin must run before ProcessCatalog,
 * because it sets the logger, store and PlayFab wrapper that the later steps use. ProcessCatalog
 * returns an observable whose first subscription starts Unity IAP initialisation while any others
 * wait on it; the IStoreListener callbacks then copy product metadata into the catalog and
 * complete or fail the waiting observers. Purchase hands an item to the store controller, and
 * ProcessPurchase validates the receipt, confirms the transaction and raises PurchaseSuccess or
 * PurchaseFail.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Purchasing;
using UniRx;

using PlayFab;
using PlayFab.ClientModels;

namespace Platforms {

    /// <summary>
    /// Payload of the purchase events; fields not passed to a constructor stay null, and each
    /// shorter constructor chains to the five-argument one.
    /// </summary>
    public struct PurchaseEvent {
        // The item purchased
        public CatalogStoreItem Item;
        // The currency of the purchase
        public string CurrencyCode;
        // UnityPurchasing receipt
        public object TransactionDetails;
        // PlayFab purchase result
        public PurchaseItemResult PurchaseItemResult;
        // PlayFab Error if purchase failed validation
        public PlayFabError Error;

        public PurchaseEvent(CatalogStoreItem item, string currencyCode) : this(item, currencyCode, null, null, null) { }
        public PurchaseEvent(CatalogStoreItem item, string currencyCode, object transactionDetails) : this(item, currencyCode, transactionDetails, null, null) { }
        public PurchaseEvent(CatalogStoreItem item, string currencyCode, object transactionDetails, PurchaseItemResult purchaseItemResult) : this(item, currencyCode, transactionDetails, purchaseItemResult, null) { }
        public PurchaseEvent(CatalogStoreItem item, string currencyCode, PlayFabError error) : this(item, currencyCode, null, null, error) { }
        public PurchaseEvent(CatalogStoreItem item, string currencyCode, object transactionDetails, PlayFabError error) : this(item, currencyCode, transactionDetails, null, error) { }
        public PurchaseEvent(CatalogStoreItem item, string currencyCode, object transactionDetails, PurchaseItemResult purchaseItemResult, PlayFabError error) {
            Item = item;
            CurrencyCode = currencyCode;
            TransactionDetails = transactionDetails;
            PurchaseItemResult = purchaseItemResult;
            Error = error;
        }
    }

    public abstract class UnityPurchasingStore : IPlatformStoreExtension, IStoreListener {

        // Observers waiting for ProcessCatalog result
        private List<IObserver<Unit>> initializeObservers = new List<IObserver<Unit>>();

        // Events that are triggered when a purchase occurs
        public event Action<PurchaseEvent> PurchaseSuccess;
        public event Action<PurchaseEvent> PurchaseFail;

        protected Logger.Logger logger;
        protected IPlatformStore platformStore;
        protected PlayFabWrapper playFab;

        protected IStoreController storeController;
        /// <summary>
        /// True from the start of initialisation until OnInitialized or OnInitializeFailed resets
        /// it; it prevents a second Initialize call while one is running.
        /// </summary>
        protected bool initializingUnityPurchasing;

        /// <summary>
        /// Built once from the catalog held at the first initialisation and reused on every retry.
        /// </summary>
        private ConfigurationBuilder configurationBuilder;
        private List<CatalogStoreItem> catalog;

        public abstract int EnabledForPlatform(PlatformType type);

        public abstract void ValidateReceipt(PurchaseEventArgs e, Action onSuccess, Action<PlayFabError> onError);

        #region IPlatformStoreExtension

        public void Dispose() { }

        public CurrencyType CurrencyType {
            get { return CurrencyType.Real; }
        }

        public IObservable<Unit> OnLogin(IPlatformStore platformStore, LoginResult result) {
            // Init
            this.logger = Logger.Logger.GetLogger(this);
            this.platformStore = platformStore;
            this.playFab = platformStore.PlayFab;

            return Observable.ReturnUnit();
        }

        public IObservable<Unit> ProcessCatalog(List<CatalogStoreItem> catalog) {
            // The catalog is stored when this method is called, not when the observable is
            // subscribed; initialisation itself starts only on subscription.
            this.catalog = catalog;

            return Observable.Create<Unit>(observer => {
                // Every subscriber is queued before the check, so whichever call finishes
                // initialisation reaches it; disposing the subscription removes it from the queue.
                initializeObservers.Add(observer);

                // 1. Initializing la lanciato, quindi aggiungo l'observer alla lista di observers in attesa
                // e ritorno l'IDisposable per rimuoverli dalla lista.
                if(initializingUnityPurchasing) return Disposable.Create(() => initializeObservers.Remove(observer));

                // 2. Inizializzazione non ancora lanciata, la lancio e aggiungo il mio callback alla lista.
                initializingUnityPurchasing = true;
                InitializeUnityPurchasing();

                return Disposable.Create(() => initializeObservers.Remove(observer));
            });
        }

        #endregion IPlatformStoreExtension

        #region IStoreListener

        public void OnInitializeFailed(InitializationFailureReason error) {
            // Fail
            initializingUnityPurchasing = false;

            // The list is copied and cleared before notifying, so observers that remove themselves
            // on disposal don't change the list being looped over, and a later subscription starts
            // a new initialisation with an empty queue.
            var onErrorObservers = new List<IObserver<Unit>>(initializeObservers);
            initializeObservers.Clear();
            for (int i = 0; i < onErrorObservers.Count; ++i) {
                // OnError so that observing methods can act
                onErrorObservers[i].OnError(new Exception(string.Format("UnityPurchasingStore exception: [{0}]", error)));
            }
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
            logger.Info("UnityPurchasing initialized, processing...");
            initializingUnityPurchasing = false;
            storeController = controller;

            // Each store product's metadata is written onto the catalog entry whose ItemId matches
            // its product id.
            var products = controller.products.all;
            // Add store item metadata to catalog
            for (int i = 0; i < products.Length; ++i) {
                catalog.Find(v => v.ItemId == products[i].definition.id).Metadata = products[i].metadata;
            }

            // Iterates over a copy, from last to first, since completing an observer can dispose
            // its subscription and remove it from initializeObservers.
            var tempInitObs = new List<IObserver<Unit>>(initializeObservers);
            logger.Debug("Processing complete.");
            for (int i = tempInitObs.Count - 1; i >= 0; --i) {
                tempInitObs[i].OnNext(Unit.Default);
                tempInitObs[i].OnCompleted();
            }
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason) {
            logger.Warning("OnPurchaseFailed for product [{0}]: [{1}]", product.definition.id, failureReason.ToString());
            // Error
            var storeItem = platformStore.StoreMap[product.definition.id];
            var error = new PlayFabError() {
                Error = PlayFabErrorCode.UnknownError,
                ErrorMessage = failureReason.ToString()
            };
            if(PurchaseFail != null) PurchaseFail(new PurchaseEvent(storeItem, "RM", error));
        }

        /// <summary>
        /// Looks up the product by ItemId, and the outcome arrives later through ProcessPurchase or
        /// OnPurchaseFailed; storeController is set only once OnInitialized has run.
        /// </summary>
        public void Purchase(CatalogStoreItem item, string currencyCode) {
            // Attempt purchasing the item
            storeController.InitiatePurchase(storeController.products.WithID(item.ItemId));
        }

        /// <summary>
        /// Returns Pending so Unity IAP keeps the transaction open until ConfirmPendingPurchase is
        /// called from a validation callback; both the success and failure callbacks confirm it, so
        /// a failed validation does not leave the purchase pending.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseDetails) {
            // ValidateReceipt
            var storeItem = platformStore.StoreMap[purchaseDetails.purchasedProduct.definition.id];
            ValidateReceipt(purchaseDetails, () => {
                // Success
                logger.Warning("ProcessPurchase Validated Success: [{0}]", purchaseDetails.purchasedProduct.transactionID);
                storeController.ConfirmPendingPurchase(purchaseDetails.purchasedProduct);
                // The purchased Product itself is passed as the event's transaction details; no
                // PurchaseItemResult is set.
                if(PurchaseSuccess != null) PurchaseSuccess(new PurchaseEvent(storeItem, "RM", purchaseDetails.purchasedProduct));
            }, error => {
                // Fail
                logger.Warning("ProcessPurchase Validated Fail: [{0}]", purchaseDetails.purchasedProduct.transactionID);
                storeController.ConfirmPendingPurchase(purchaseDetails.purchasedProduct);
                if(PurchaseFail != null) PurchaseFail(new PurchaseEvent(storeItem, "RM", purchaseDetails.purchasedProduct, error));
            });
            return PurchaseProcessingResult.Pending;
        }

        #endregion IStoreListener

        private void InitializeUnityPurchasing() {
            configurationBuilder = configurationBuilder ?? CreateConfigurationBuilder(catalog);
            logger.Debug("Initializing UnityPurchasing...");
            UnityPurchasing.Initialize(this, configurationBuilder);
        }

        private ConfigurationBuilder CreateConfigurationBuilder(List<CatalogStoreItem> storeItems) {
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            // Only items with an "RM" entry in their price map are registered with Unity IAP.
            var realCurrencyItems = storeItems.Where(i => i.StoreItem.VirtualCurrencyPrices.ContainsKey("RM"));
            foreach (var item in realCurrencyItems) {
                // An item is Consumable when its consumable section has a positive use count or
                // period; for example, UsageCount 3 gives Consumable, while a missing section or
                // both values at zero give NonConsumable.
                bool consumable = item.CatalogItem.Consumable != null &&
                    (item.CatalogItem.Consumable.UsageCount > 0 ||
                     item.CatalogItem.Consumable.UsagePeriod > 0);
                builder.AddProduct(item.ItemId, consumable ? ProductType.Consumable : ProductType.NonConsumable);
            }

            return builder;
        }
    }
}
