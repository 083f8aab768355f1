/*
 * Buys one item for a given currency code through IPlatformStore and reports the result
 * asynchronously. Execute reads the arguments, retains the command, resolves its services once
 * from the container and starts the purchase. The store's success or error callback then forwards
 * the PurchaseEvent to the caller's delegate, if one was given, and releases the command.
 */
using System;
using Adic;
using Adic.Container;
using Platforms;
using UnityEngine;

namespace AdComm.Command
{
	public class PlayFabVirtualCurrencyPurchaseCommand : Adic.Command
	{
		[Inject]
		private IInjectionContainer container;

		private GameModel gameModel;
		private IPlatformStore store;
		private PlayFabWrapper playFab;

		private string itemId;
		private string currencyCode;
		private Action<PurchaseEvent> onCompleteCallback;
		private Action<PurchaseEvent> onErrorCallback;

		public PlayFabVirtualCurrencyPurchaseCommand ()
		{

		}

		public override void Execute (params object[] parameters)
		{
			this.itemId = (string)parameters [0];
			this.currencyCode = (string)parameters [1];
			// The completion and error delegates are optional; when fewer arguments are passed
			// they stay null and the result is dropped before Release.
			this.onCompleteCallback = parameters.Length > 2 ? (Action<PurchaseEvent>)parameters [2] : null;
			this.onErrorCallback = parameters.Length > 3 ? (Action<PurchaseEvent>)parameters [3] : null;

			// Retain keeps the command alive while the purchase runs asynchronously, and both
			// OnComplete and OnError end with the matching Release.
			this.Retain();

			gameModel = gameModel ?? container.Resolve<GameModel> ();
			store = store ?? container.Resolve<IPlatformStore> ();
			playFab = playFab ?? container.Resolve<PlayFabWrapper> ();

			ProcessPurchase ();
		}

		private void ProcessPurchase ()
		{
			store.Purchase (itemId, currencyCode, OnComplete, OnError);
		}

		private void OnComplete (PurchaseEvent result)
		{
			if (onCompleteCallback != null)
				onCompleteCallback (result);
			Release ();
		}

		private void OnError (PurchaseEvent result)
		{
			if (onErrorCallback != null)
				onErrorCallback (result);
			Release ();
		}
	}
}
