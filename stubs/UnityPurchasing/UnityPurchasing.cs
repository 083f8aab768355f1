// Unity IAP stand-in: UnityPurchasing.Initialize and the app store behind it; every purchase fails unpaid unless a test's own call makes it pay.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing
{
	public static class UnityPurchasing
	{
		/// <summary>Answers on the next frame: the products of the builder that the app store lists, or NoProductsAvailable.</summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			EngineLoop.Later(() => {
				var products = new List<Product>();
				foreach (var definition in builder.Products)
				{
					decimal price;
					if (!AppStore.Prices.TryGetValue(definition.id, out price)) continue;
					var priceString = price.ToString("C2", CultureInfo.GetCultureInfo("en-US"));
					products.Add(new Product(definition, new ProductMetadata(priceString, price)));
				}
				Debug.Log(string.Format("UnityPurchasing: initialized with {0} of {1} products", products.Count, builder.Products.Count));
				if (products.Count == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				else listener.OnInitialized(new StoreController(listener, new ProductCollection(products.ToArray())), new ExtensionProvider());
			});
		}

		class ExtensionProvider : IExtensionProvider { }

		class StoreController : IStoreController
		{
			readonly IStoreListener listener;
			readonly HashSet<string> pending = new HashSet<string>();
			public StoreController(IStoreListener listener, ProductCollection products) { this.listener = listener; this.products = products; }

			public ProductCollection products { get; private set; }

			public void InitiatePurchase(Product product)
			{
				AppStore.Purchases.Add(product.definition.id);
				EngineLoop.Later(() => {
					if (pending.Contains(product.definition.id)) { listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending); return; }
					if (!AppStore.Pays) { listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined); return; }
					AppStore.Receipt(product);
					pending.Add(product.definition.id);
					if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete) pending.Remove(product.definition.id);
				});
			}

			public void ConfirmPendingPurchase(Product product)
			{
				pending.Remove(product.definition.id);
			}
		}
	}

	/// <summary>The app store behind the stand-in: its price listing, what was bought, and whether purchases are paid.</summary>
	public static class AppStore
	{
		/// <summary>False unless a test sets it: every purchase then fails with PaymentDeclined.</summary>
		public static bool Pays;

		/// <summary>
		/// The game server's catalog (PlayFab/Catalog.json beside the assemblies): the app store lists
		/// each item with a real-money ("RM") price, given there in cents.
		/// </summary>
		public static string ListingFile = Path.Combine(Path.GetDirectoryName(new Uri(typeof(AppStore).Assembly.CodeBase).LocalPath), Path.Combine("PlayFab", "Catalog.json"));

		static Dictionary<string, decimal> prices;

		/// <summary>The listed products and their prices in US dollars, read from ListingFile on first use.</summary>
		public static Dictionary<string, decimal> Prices
		{
			get
			{
				if (prices == null)
				{
					prices = new Dictionary<string, decimal>();
					if (File.Exists(ListingFile))
						foreach (var item in JArray.Parse(File.ReadAllText(ListingFile)))
						{
							var rm = item["VirtualCurrencyPrices"] == null ? null : item["VirtualCurrencyPrices"]["RM"];
							if (rm != null) prices[(string)item["ItemId"]] = (decimal)rm / 100m;
						}
				}
				return prices;
			}
		}

		/// <summary>The product ids of every purchase started, in order.</summary>
		public static readonly List<string> Purchases = new List<string>();

		static int orders;

		internal static void Receipt(Product product)
		{
			var order = "GPA.0000-" + (++orders).ToString("D4");
			var json = string.Format("{{\"orderId\":\"{0}\",\"packageName\":\"{1}\",\"productId\":\"{2}\",\"purchaseState\":0,\"purchaseToken\":\"token-{0}\"}}",
				order, Application.identifier, product.definition.id);
			var payload = string.Format("{{\"json\":{0},\"signature\":\"unsigned\"}}", Quote(json));
			product.transactionID = order;
			product.receipt = string.Format("{{\"Store\":\"GooglePlay\",\"TransactionID\":\"{0}\",\"Payload\":{1}}}", order, Quote(payload));
		}

		static string Quote(string s)
		{
			return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
		}

	}
}
