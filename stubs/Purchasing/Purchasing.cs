// Stands in for Unity IAP (UnityEngine.Purchasing): the types the scripts use, a product catalog read
// from Resources/IAPProductCatalog (lines of id, type, price, currency code; tab-separated) and
// UnityPurchasing, which opens the stand-in store (StandInStore).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Here ProductType is internal and has no Subscription member, unlike Unity IAP, where it is
    /// public and also has Subscription.
    /// </summary>
    internal enum ProductType
    {
        Consumable,
        NonConsumable
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    /// <summary>
    /// Only two reasons exist here, while Unity IAP defines more, such as UserCancelled and
    /// PurchasingUnavailable.
    /// </summary>
    public enum PurchaseFailureReason
    {
        ProductUnavailable,
        PaymentDeclined
    }

    public enum InitializationFailureReason
    {
        NoProductsAvailable
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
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

    public class ProductDefinition
    {
        public string id;
        public string storeSpecificId;
        internal ProductType type;
    }

    public class ProductMetadata
    {
        public decimal localizedPrice;
        public string isoCurrencyCode;
    }

    public class Product
    {
        public ProductDefinition definition;
        public ProductMetadata metadata;
        public bool availableToPurchase;
        /// <summary>Null until the product is bought.</summary>
        public string receipt;
    }

    public class ProductCollection
    {
        internal readonly List<Product> all = new List<Product>();

        public Product WithID(string id)
        {
            return all.Find(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public readonly Product purchasedProduct;

        public PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }
    }

    internal class ProductCatalogItem
    {
        public string id;
        public ProductType type;
        public decimal price;
        public string currencyCode;
    }

    public class ProductCatalog
    {
        internal readonly List<ProductCatalogItem> allProducts = new List<ProductCatalogItem>();

        public static ProductCatalog LoadDefaultCatalog()
        {
            var catalog = new ProductCatalog();
            var asset = Resources.Load<TextAsset>("IAPProductCatalog");
            if (asset == null)
            {
                return catalog;
            }
            foreach (string line in asset.text.Split('\n'))
            {
                string[] cells = line.Trim().Split('\t');
                if (cells.Length < 4)
                {
                    continue;
                }
                catalog.allProducts.Add(new ProductCatalogItem
                {
                    id = cells[0],
                    type = (ProductType)Enum.Parse(typeof(ProductType), cells[1]),
                    price = decimal.Parse(cells[2], CultureInfo.InvariantCulture),
                    currencyCode = cells[3]
                });
            }
            return catalog;
        }
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductCatalogItem> products = new List<ProductCatalogItem>();

        /// <summary>
        /// The module argument is ignored here, unlike Unity IAP, which builds the store
        /// configuration from the modules it is given.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }
    }

    public static class IAPConfigurationHelper
    {
        public static void PopulateConfigurationBuilder(ref ConfigurationBuilder builder, ProductCatalog catalog)
        {
            builder.products.AddRange(catalog.allProducts);
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// The listener is called back before this returns, unlike Unity IAP, where initialization
        /// finishes later, once the store answers.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            var store = new StandInStore(listener, builder.products);
            listener.OnInitialized(store, store);
        }
    }
}
