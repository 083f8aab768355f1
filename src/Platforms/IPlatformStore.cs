using System;
using System.Collections.Generic;

using UniRx;

using PlayFab.ClientModels;

namespace Platforms {

    /// <summary>
    /// The game's store: the catalog and store items from the game server once logged in, and
    /// purchases in real money ("RM") or in a virtual currency.
    /// </summary>
    public interface IPlatformStore {

        PlayFabWrapper PlayFab { get; }

        // Store items by item id
        Dictionary<string, CatalogStoreItem> StoreMap { get; }

        // Every catalog item by item id, bundled items included
        Dictionary<string, CatalogItem> CatalogMap { get; }

        // Empty until the catalog is loaded
        List<CatalogStoreItem> CatalogStore { get; }

        /// <summary>
        /// Emits the store items once, after they are loaded and every store extension processed
        /// them; replays to later subscribers.
        /// </summary>
        IObservable<List<CatalogStoreItem>> Ready { get; }

        IObservable<PurchaseEvent> OnPurchaseStart { get; }
        IObservable<PurchaseEvent> OnPurchaseSuccess { get; }

        // A failure always carries an Error
        IObservable<PurchaseEvent> OnPurchaseFail { get; }

        /// <summary>
        /// Exactly one of the callbacks (either may be null) is called for each purchase.
        /// </summary>
        void Purchase(CatalogStoreItem item, string currencyCode, Action<PurchaseEvent> onSuccess, Action<PurchaseEvent> onFail);
        void Purchase(string itemId, string currencyCode, Action<PurchaseEvent> onSuccess, Action<PurchaseEvent> onFail);
    }
}
