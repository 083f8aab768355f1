using System;

namespace Platforms {

    /// <summary>
    /// A shop view of one store item; onClick asks for the purchase of the item in a currency.
    /// </summary>
    public interface IPlatformStoreItemView {

        void Init(CatalogStoreItem item, Action<CatalogStoreItem, string> onClick);
    }
}
