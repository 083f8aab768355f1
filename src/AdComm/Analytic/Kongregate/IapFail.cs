/*
 * Reports failed real-money purchases, those with currency code "RM", to analytics as finished
 * purchases with status "RECEIPT_FAIL".
 */
using Platforms;
using UniRx;
using UnityEngine.Purchasing;

namespace AdComm.Analytic.Kongregate
{
	public class IapFail: IKongregateAnalyticExtension
	{
		KongregateAnalyticService service;

		public void WireData(KongregateAnalyticService service)
		{
			this.service = service;

			this.service.Store.OnPurchaseFail
				.Where(evt => { return evt.CurrencyCode == "RM"; })
				.Subscribe(OnRealMoneyPurchaseEvent)
				.AddTo(this.service.Disposables);
		}

		void OnRealMoneyPurchaseEvent(PurchaseEvent evt)
		{
			var receipt = (Product)evt.TransactionDetails;
			// Without a receipt the transaction id is sent empty, and without an error the reason
			// is sent as "<unknown>".
			var transactionId = (receipt != null)? receipt.transactionID : string.Empty;
			var failReason = (evt.Error != null)? evt.Error.ErrorMessage : "<unknown>";

			service.SendPurchaseFinishEvent(transactionId, failReason);
		}
	}
}
