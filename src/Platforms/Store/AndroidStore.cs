/*
 * Google Play store for Unity Purchasing, which checks each purchase receipt through PlayFab.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Purchasing;

using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;

namespace Platforms.Store
{
	public class AndroidStore : UnityPurchasingStore
	{
		public override int EnabledForPlatform(PlatformType type)
		{
			// Returns 10 on an Android build running outside the Unity editor, and -1 otherwise.
			return (type == PlatformType.Android) && !Application.isEditor ? 10 : -1;
		}
		
		public override void ValidateReceipt(PurchaseEventArgs e, Action onSuccess, Action<PlayFabError> onError)
		{
			// The receipt is JSON whose Payload field is itself a JSON string holding "json" and
			// "signature"; a missing key throws KeyNotFoundException.
			var jsonDic 		= JsonWrapper.DeserializeObject<Dictionary<string, object>>(e.purchasedProduct.receipt);
			var purchaseData	= JsonWrapper.DeserializeObject<Dictionary<string, string>>((string) jsonDic["Payload"]);
			// PlayFab's result is discarded, and only the caller's onSuccess runs.
			var purchaseSuccess = new Action<ValidateGooglePlayPurchaseResult>(delegate(ValidateGooglePlayPurchaseResult _)
			{
				onSuccess();
			});
			
			playFab.ValidateGooglePlayPurchase(purchaseData["json"], purchaseData["signature"], purchaseSuccess, onError);
		}
	}
}
