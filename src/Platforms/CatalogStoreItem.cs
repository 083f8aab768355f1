using System;

using UnityEngine.Purchasing;
using UniRx;

using PlayFab.ClientModels;

namespace Platforms {

    /// <summary>
    /// One item of the store: the game server's catalog item with its store prices, the app
    /// store's localized price for real-money items, and the shop's state of it. Views compare
    /// items by reference, so each id has one instance.
    /// </summary>
    public class CatalogStoreItem {

        public readonly string ItemId;
        public readonly CatalogItem CatalogItem;
        public readonly StoreItem StoreItem;

        // Filled once the app store lists the product; null otherwise
        public ProductMetadata Metadata;

        // Set by the store triggers
        public readonly ReactiveProperty<bool> IsActive = new ReactiveProperty<bool>(false);
        public readonly ReactiveProperty<bool> Purchased = new ReactiveProperty<bool>(false);

        // Seconds left of a limited-time offer, and when it ends
        public readonly ReactiveProperty<double> TimeRemaining = new ReactiveProperty<double>(0);
        public DateTime ExpiryDate;

        public CatalogStoreItem(CatalogItem catalogItem, StoreItem storeItem) {
            ItemId = catalogItem.ItemId;
            CatalogItem = catalogItem;
            StoreItem = storeItem;
        }
    }
}
