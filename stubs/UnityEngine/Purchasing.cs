// Stands in for Unity IAP (UnityEngine.Purchasing and UnityEngine.Purchasing.Security): billing answers unpaid — products are listed without receipts and a purchase fails, unless a test sets UnityPurchasing.testPurchaseSucceeds; receipts never validate.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public interface IPurchasingModule
	{
	}

	public enum ProductType
	{
		Consumable,
		NonConsumable,
		Subscription
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending
	}

	public enum PurchaseFailureReason
	{
		PurchasingUnavailable,
		ExistingPurchasePending,
		ProductUnavailable,
		SignatureInvalid,
		UserCancelled,
		PaymentDeclined,
		Unknown
	}

	public enum InitializationFailureReason
	{
		PurchasingUnavailable,
		NoProductsAvailable,
		AppNotKnown
	}

	public class ProductDefinition
	{
		public ProductDefinition(string id, ProductType type) {
			this.id = id;
			this.type = type;
		}

		public string id { get; private set; }
		public ProductType type { get; private set; }
	}

	public class ProductMetadata
	{
		public ProductMetadata(string priceString, string title, string currencyCode, decimal localizedPrice) {
			localizedPriceString = priceString;
			localizedTitle = title;
			isoCurrencyCode = currencyCode;
			this.localizedPrice = localizedPrice;
		}

		public string localizedPriceString { get; private set; }
		public string localizedTitle { get; private set; }
		public string isoCurrencyCode { get; private set; }
		public decimal localizedPrice { get; private set; }
	}

	public class Product
	{
		internal Product(ProductDefinition definition, ProductMetadata metadata) {
			this.definition = definition;
			this.metadata = metadata;
			// Every product is always purchasable here, while in Unity the store decides this for
			// each product.
			availableToPurchase = true;
		}

		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase { get; private set; }
		public string receipt { get; internal set; }
	}

	public class ProductCollection
	{
		List<Product> products;

		internal ProductCollection(List<Product> products) {
			this.products = products;
		}

		public Product[] all { get { return products.ToArray(); } }

		public Product WithID(string id) {
			foreach (Product p in products)
				if (p.definition.id == id)
					return p;
			return null;
		}
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct) {
			this.purchasedProduct = purchasedProduct;
		}

		public Product purchasedProduct { get; private set; }
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IStoreExtension
	{
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		static StandardPurchasingModule instance = new StandardPurchasingModule();

		public static StandardPurchasingModule Instance() {
			return instance;
		}
	}

	public class ConfigurationBuilder
	{
		internal List<ProductDefinition> definitions = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) {
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type) {
			definitions.Add(new ProductDefinition(id, type));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		/// <summary>
		/// When true a purchase reaches ProcessPurchase with a receipt (which still does not validate).
		/// Only tests set it.
		/// </summary>
		public static bool testPurchaseSucceeds = false;

		/// <summary>
		/// Answers at once: OnInitialized with every product of the builder, no receipts.
		/// </summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) {
			List<Product> products = new List<Product>();
			foreach (ProductDefinition d in builder.definitions)
				products.Add(new Product(d, new ProductMetadata("$0.99", d.id, "USD", 0.99m)));
			listener.OnInitialized(new StoreController(listener, new ProductCollection(products)), new ExtensionProvider());
		}

		class StoreController : IStoreController
		{
			IStoreListener listener;
			ProductCollection _products;

			public StoreController(IStoreListener listener, ProductCollection products) {
				this.listener = listener;
				_products = products;
			}

			public ProductCollection products { get { return _products; } }

			public void InitiatePurchase(Product product) {
				Debug.Log("InitiatePurchase " + product.definition.id);
				if (!testPurchaseSucceeds) {
					// A purchase always fails here with UserCancelled unless a test turns it on,
					// while Unity reports the store's real outcome and reason.
					listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled);
					return;
				}
				product.receipt = "{\"Store\":\"GooglePlay\",\"TransactionID\":\"test." + product.definition.id + "\",\"Payload\":\"\"}";
				// The Complete or Pending answer is ignored here, while in Unity Pending keeps the
				// transaction open until the purchase is confirmed.
				listener.ProcessPurchase(new PurchaseEventArgs(product));
			}
		}

		class ExtensionProvider : IExtensionProvider, IAppleExtensions
		{
			public T GetExtension<T>() where T : IStoreExtension {
				return (T)(object)this;
			}

			public void RestoreTransactions(Action<bool> callback) {
				// Reports failure at once and restores nothing, while Unity runs the store's
				// restore and then reports how it went.
				callback(false);
			}
		}
	}
}

namespace UnityEngine.Purchasing.Security
{
	public class IAPSecurityException : Exception
	{
		public IAPSecurityException() : base("The receipt could not be validated") {
		}
	}

	public interface IPurchaseReceipt
	{
		string transactionID { get; }
		string productID { get; }
		DateTime purchaseDate { get; }
	}

	public class GooglePlayReceipt : IPurchaseReceipt
	{
		public string productID { get; private set; }
		public string transactionID { get; private set; }
		public DateTime purchaseDate { get; private set; }
		public int purchaseState { get; private set; }
		public string purchaseToken { get; private set; }
	}

	public class AppleInAppPurchaseReceipt : IPurchaseReceipt
	{
		public string productID { get; private set; }
		public string transactionID { get; private set; }
		public DateTime purchaseDate { get; private set; }
		public string originalTransactionIdentifier { get; private set; }
		public DateTime subscriptionExpirationDate { get; private set; }
		public DateTime cancellationDate { get; private set; }
		public int quantity { get; private set; }
	}

	public class CrossPlatformValidator
	{
		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) {
		}

		/// <summary>
		/// The stand-in holds no store keys: no receipt validates.
		/// </summary>
		public IPurchaseReceipt[] Validate(string unityIAPReceipt) {
			throw new IAPSecurityException();
		}
	}
}
