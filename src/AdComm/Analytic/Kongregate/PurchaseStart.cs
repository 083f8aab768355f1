/*
 * Reports the start of each real-money ("RM") store purchase with quantity 1, using the catalog
 * item class as the purchase type.
 */
using Platforms;
using UniRx;

namespace AdComm.Analytic.Kongregate
{
	public class PurchaseStart: IKongregateAnalyticExtension
	{
		KongregateAnalyticService service;

		public void WireData(KongregateAnalyticService service)
		{
			this.service = service;

			this.service.Store.OnPurchaseStart
				.Where(evt => { return evt.CurrencyCode == "RM"; })
				.Subscribe(evt => {
					this.service.SendPurchaseStartEvent(evt.Item.ItemId, 1, evt.Item.CatalogItem.ItemClass);
				})
				.AddTo(this.service.Disposables);
		}
	}
}
