using System;
using System.Collections.Generic;

using UniRx;

using PlayFab.ClientModels;

namespace Platforms {

    /// <summary>
    /// Sells the store's items in one kind of currency through a platform's own store.
    /// </summary>
    public interface IPlatformStoreExtension : IPlatform, IDisposable {

        CurrencyType CurrencyType { get; }

        /// <summary>
        /// Must run before ProcessCatalog.
        /// </summary>
        IObservable<Unit> OnLogin(IPlatformStore platformStore, LoginResult result);

        /// <summary>
        /// Completes once the platform store knows the catalog's items.
        /// </summary>
        IObservable<Unit> ProcessCatalog(List<CatalogStoreItem> catalog);

        /// <summary>
        /// The outcome arrives later through PurchaseSuccess or PurchaseFail.
        /// </summary>
        void Purchase(CatalogStoreItem item, string currencyCode);

        event Action<PurchaseEvent> PurchaseSuccess;
        event Action<PurchaseEvent> PurchaseFail;
    }
}
