// Stands in for the app store behind Unity IAP: it answers unpaid. Every purchase fails as not
// paid, unless a test's own call to SetNextPurchasePaid lets the next one through.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        private static bool nextPurchasePaid;

        private readonly IStoreListener listener;
        private readonly ProductCollection productCollection = new ProductCollection();

        /// <summary>For tests only: the next purchase is paid.</summary>
        public static void SetNextPurchasePaid()
        {
            nextPurchasePaid = true;
        }

        internal StandInStore(IStoreListener listener, List<ProductCatalogItem> items)
        {
            this.listener = listener;
            foreach (ProductCatalogItem item in items)
            {
                productCollection.all.Add(new Product
                {
                    definition = new ProductDefinition { id = item.id, storeSpecificId = item.id, type = item.type },
                    metadata = new ProductMetadata { localizedPrice = item.price, isoCurrencyCode = item.currencyCode },
                    availableToPurchase = true
                });
            }
        }

        public ProductCollection products
        {
            get { return productCollection; }
        }

        public void InitiatePurchase(Product product)
        {
            if (product == null || !product.availableToPurchase)
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                return;
            }
            if (!nextPurchasePaid)
            {
                Debug.Log("[Store] " + product.definition.id + " not paid");
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }
            nextPurchasePaid = false;
            // Payload is left empty, where Unity IAP puts the store's own receipt.
            product.receipt = "{\"Store\":\"StandInStore\",\"TransactionID\":\"" + Guid.NewGuid().ToString("N") + "\",\"Payload\":\"\"}";
            Debug.Log("[Store] " + product.definition.id + " paid");
            // The value ProcessPurchase returns is dropped, so answering Pending changes nothing,
            // unlike Unity IAP, which keeps such a purchase pending until it is confirmed.
            listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            return (T)(object)this;
        }

        /// <summary>Sends the non-consumables paid for in this run through ProcessPurchase again.</summary>
        public void RestoreTransactions(Action<bool> callback)
        {
            foreach (Product product in productCollection.all)
            {
                if (product.definition.type == ProductType.NonConsumable && product.receipt != null)
                {
                    listener.ProcessPurchase(new PurchaseEventArgs(product));
                }
            }
            callback(true);
        }
    }
}
