// Unity IAP stand-in: the products, listener and controller types the game calls.
using System.Collections.Generic;

namespace UnityEngine.Purchasing.Extension
{
	public interface IPurchasingModule { }
}

namespace UnityEngine.Purchasing
{
	using UnityEngine.Purchasing.Extension;

	public enum ProductType { Consumable, NonConsumable }

	public enum PurchaseProcessingResult { Complete, Pending }

	public enum PurchaseFailureReason { ExistingPurchasePending, PaymentDeclined }

	public enum InitializationFailureReason { NoProductsAvailable }

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IExtensionProvider { }

	public class ProductDefinition
	{
		public ProductDefinition(string id) { this.id = id; }
		public string id { get; private set; }
	}

	public class ProductMetadata
	{
		public ProductMetadata(string priceString, decimal price) { localizedPriceString = priceString; localizedPrice = price; }
		public string localizedPriceString { get; private set; }
		public decimal localizedPrice { get; private set; }
	}

	public class Product
	{
		internal Product(ProductDefinition definition, ProductMetadata metadata) { this.definition = definition; this.metadata = metadata; }
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		/// <summary>The store's receipt of the last paid purchase (null before one).</summary>
		public string receipt { get; internal set; }
		public string transactionID { get; internal set; }
	}

	public class ProductCollection
	{
		readonly Product[] products;
		internal ProductCollection(Product[] products) { this.products = products; }
		public Product[] all { get { return products; } }
		public Product WithID(string id) { return System.Array.Find(products, p => p.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
		public Product purchasedProduct { get; private set; }
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
		public static StandardPurchasingModule Instance() { return instance; }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();
		ConfigurationBuilder() { }
		/// <summary>
		/// The module argument is ignored in this stub, while Unity's builder is built from the
		/// given module.
		/// </summary>
		public static ConfigurationBuilder Instance(IPurchasingModule module) { return new ConfigurationBuilder(); }
		/// <summary>
		/// The product type is dropped in this stub, so each definition keeps only its id; Unity's
		/// AddProduct stores the type in the ProductDefinition.
		/// </summary>
		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			Products.Add(new ProductDefinition(id));
			return this;
		}
	}
}
