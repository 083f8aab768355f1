/*
 * Reports successful real-money purchases as finished purchases, with the hard currency granted
 * plus the payload json and signature from the store receipt.
 */
using Platforms;
using UniRx;
using UnityEngine.Purchasing;
using System.Collections.Generic;
using PlayFab.Json;

namespace AdComm.Analytic.Kongregate
{
	public class RealMoneyPurchase: IKongregateAnalyticExtension
	{
		KongregateAnalyticService service;

		public void WireData(KongregateAnalyticService service)
		{
			this.service = service;

			this.service.Store.OnPurchaseSuccess
				.Where(evt => { return evt.CurrencyCode == "RM"; })
				.Subscribe(OnRealMoneyPurchaseResult)
				.AddTo(this.service.Disposables);
		}

		void OnRealMoneyPurchaseResult(PurchaseEvent evt)
		{
			var bundle = evt.Item.CatalogItem.Bundle;
			// The hard currency change is the bundle's "GO" amount, or 0 when the bundle lists no
			// virtual currencies or no "GO" entry.
			var hardCurrencyChange = (int)(bundle.BundledVirtualCurrencies != null && bundle.BundledVirtualCurrencies.ContainsKey("GO")? bundle.BundledVirtualCurrencies["GO"] : 0);

			var receipt = (Product)evt.TransactionDetails;

			// The receipt is JSON whose "Payload" field is itself a JSON string. Its "json" entry
			// is sent as the transaction id and its "signature" entry as the signature.
			var responseWrapper = JsonWrapper.DeserializeObject<Dictionary<string, object>>(receipt.receipt);
			var payload = JsonWrapper.DeserializeObject<Dictionary<string, string>>((string)responseWrapper["Payload"]);

			service.SendPurchaseFinishEvent(payload["json"], hardCurrencyChange, evt.Item.CatalogItem.ItemClass, payload["signature"]);
		}
	}
}
