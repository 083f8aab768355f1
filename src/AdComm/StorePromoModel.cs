/*
 * Builds a promo model from a stored StorePromo, reading the expiry as a DateTime tick count and
 * the purchased flag through Convert.ToBoolean.
 */
using System;

namespace AdComm
{
    public class StorePromoModel
    {
        public string Id = string.Empty;
        public DateTime Expiry;
        public bool Purchased;

        public StorePromoModel() { }

        public StorePromoModel(StorePromo promo)
        {
            Id = promo.Id;
            Expiry = new DateTime(promo.Expiry);
            Purchased = System.Convert.ToBoolean(promo.Purchased);
        }
        
    }
}
