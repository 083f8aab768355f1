// PlayFab SDK stand-in: the server's catalog and stores (PlayFab/Catalog.json, PlayFab/Store.json) and purchases with virtual currency.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using PlayFab.ClientModels;
using PlayFab.Internal;

namespace PlayFab.ClientModels
{
	using PlayFab.SharedModels;

	public class CatalogItem
	{
		public string ItemId;
		public string ItemClass;
		public string DisplayName;
		public string Description;
		public Dictionary<string, uint> VirtualCurrencyPrices;
		public List<string> Tags;
		public CatalogItemConsumableInfo Consumable;
		public CatalogItemBundleInfo Bundle;
	}

	public class CatalogItemConsumableInfo
	{
		public uint? UsageCount;
		public uint? UsagePeriod;
	}

	public class CatalogItemBundleInfo
	{
		public List<string> BundledItems;
		public Dictionary<string, uint> BundledVirtualCurrencies;
	}

	public class StoreItem
	{
		public string ItemId;
		public Dictionary<string, uint> VirtualCurrencyPrices;
	}

	public class GetCatalogItemsRequest : PlayFabRequestCommon { }
	public class GetCatalogItemsResult : PlayFabResultCommon
	{
		public List<CatalogItem> Catalog;
	}

	public class GetStoreItemsRequest : PlayFabRequestCommon
	{
		public string StoreId;
	}
	public class GetStoreItemsResult : PlayFabResultCommon
	{
		public string StoreId;
		public List<StoreItem> Store;
	}

	public class PurchaseItemRequest : PlayFabRequestCommon
	{
		public string ItemId;
		public string VirtualCurrency;
		public int Price;
		public string StoreId;
	}
	public class PurchaseItemResult : PlayFabResultCommon
	{
		public List<ItemInstance> Items;
	}
}

namespace PlayFab
{
	public static partial class PlayFabClientAPI
	{
		public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(() => new GetCatalogItemsResult { Catalog = PlayFabServer.Catalog() }, resultCallback, errorCallback);
		}

		public static void GetStoreItems(GetStoreItemsRequest request, Action<GetStoreItemsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(() => new GetStoreItemsResult { StoreId = request.StoreId, Store = PlayFabServer.StoreItems(request.StoreId) }, resultCallback, errorCallback);
		}

		/// <summary>Buys a store item with the player's virtual currency, at the store's price.</summary>
		public static void PurchaseItem(PurchaseItemRequest request, Action<PurchaseItemResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(() => PlayFabServer.Update(Session, p => PlayFabServer.Purchase(p, request)), resultCallback, errorCallback);
		}
	}
}

namespace PlayFab.Internal
{
	public static partial class PlayFabServer
	{
		/// <summary>The catalog, from PlayFab/Catalog.json (a list of catalog items).</summary>
		public static List<CatalogItem> Catalog()
		{
			return JsonConvert.DeserializeObject<List<CatalogItem>>(File.ReadAllText(Path.Combine(ContentPath, "Catalog.json")));
		}

		/// <summary>A store's items, from PlayFab/Store.json (store id to its items and their prices).</summary>
		public static List<StoreItem> StoreItems(string storeId)
		{
			var stores = JsonConvert.DeserializeObject<Dictionary<string, List<StoreItem>>>(File.ReadAllText(Path.Combine(ContentPath, "Store.json")));
			List<StoreItem> store;
			if (storeId == null || !stores.TryGetValue(storeId, out store))
				throw new PlayFabException(PlayFabErrorCode.StoreNotFound, "Store not found: " + storeId);
			return store;
		}

		/// <summary>
		/// Checks the price against the store and the player's balance, takes the price, then grants
		/// the item: an instance with its catalog uses, and a bundle's items and currencies.
		/// </summary>
		public static PurchaseItemResult Purchase(PlayerRecord player, PurchaseItemRequest request)
		{
			var storeItem = StoreItems(request.StoreId).FirstOrDefault(i => i.ItemId == request.ItemId);
			if (storeItem == null)
				throw new PlayFabException(PlayFabErrorCode.ItemNotFound, "Item not found in store: " + request.ItemId);
			uint price;
			if (request.VirtualCurrency == null || storeItem.VirtualCurrencyPrices == null || !storeItem.VirtualCurrencyPrices.TryGetValue(request.VirtualCurrency, out price))
				throw new PlayFabException(PlayFabErrorCode.WrongVirtualCurrency, "Item is not sold for " + request.VirtualCurrency);
			if (price != request.Price)
				throw new PlayFabException(PlayFabErrorCode.WrongPrice, "Price does not match the store");
			int balance;
			player.VirtualCurrency.TryGetValue(request.VirtualCurrency, out balance);
			if (balance < price)
				throw new PlayFabException(PlayFabErrorCode.InsufficientFunds, "Insufficient funds");
			player.VirtualCurrency[request.VirtualCurrency] = balance - (int) price;

			var catalog = Catalog().ToDictionary(i => i.ItemId);
			var granted = new List<ItemInstance>();
			Grant(player, catalog, request.ItemId, request.VirtualCurrency, (uint) price, granted);
			return new PurchaseItemResult { Items = granted };
		}

		static void Grant(PlayerRecord player, Dictionary<string, CatalogItem> catalog, string itemId, string currency, uint price, List<ItemInstance> granted)
		{
			CatalogItem item;
			if (!catalog.TryGetValue(itemId, out item))
				throw new PlayFabException(PlayFabErrorCode.ItemNotFound, "Item not found in catalog: " + itemId);
			var instance = GrantItem(player, itemId, item.Consumable != null && item.Consumable.UsageCount.HasValue ? (int?) item.Consumable.UsageCount.Value : null);
			instance.ItemClass = item.ItemClass;
			instance.DisplayName = item.DisplayName;
			instance.UnitCurrency = currency;
			instance.UnitPrice = price;
			granted.Add(instance);
			if (item.Bundle == null)
				return;
			if (item.Bundle.BundledItems != null)
				foreach (var bundled in item.Bundle.BundledItems)
					Grant(player, catalog, bundled, null, 0, granted);
			if (item.Bundle.BundledVirtualCurrencies != null)
				foreach (var vc in item.Bundle.BundledVirtualCurrencies)
					AddCurrency(player, vc.Key, (int) vc.Value);
		}
	}
}
