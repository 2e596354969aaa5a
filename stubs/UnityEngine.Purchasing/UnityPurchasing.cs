// Stand-in for Unity IAP: the products load with a title and a price, and every purchase fails unpaid unless a test approves the next one.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IExtensionProvider
    {
    }

    public enum ProductType
    {
        Consumable,
        NonConsumable
    }

    public enum PurchaseProcessingResult
    {
        /// <summary>
        /// Only Pending exists here; Unity IAP also has Complete.
        /// </summary>
        Pending
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined
    }

    public enum InitializationFailureReason
    {
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        /// <summary>
        /// The product type is dropped here; Unity IAP keeps it in the product definition.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            Products.Add(new ProductDefinition(id));
            return this;
        }
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id)
        {
            this.id = id;
        }

        public string id { get; }
    }

    public class ProductMetadata
    {
        internal ProductMetadata(string localizedPriceString, string localizedTitle, string localizedDescription)
        {
            this.localizedPriceString = localizedPriceString;
            this.localizedTitle = localizedTitle;
            this.localizedDescription = localizedDescription;
        }

        public string localizedPriceString { get; }
        public string localizedTitle { get; }
        public string localizedDescription { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        internal ProductCollection(Product[] all)
        {
            this.all = all;
        }

        public Product[] all { get; }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; }
    }

    public static class UnityPurchasing
    {
        private static string s_ApprovedReceipt;

        // Host/test switch (not Unity API): the next purchase is paid and carries this receipt, once.
        public static void TestApproveNextPurchase(string receipt)
        {
            s_ApprovedReceipt = receipt;
        }

        // The store answers on a later frame, as a real store does.
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var products = new List<Product>();
            foreach (var definition in builder.Products)
            {
                // Every product gets the price string "$0.99" and its id as title and description;
                // Unity IAP fills these from the store's catalogue.
                products.Add(new Product(definition, new ProductMetadata("$0.99", definition.id, definition.id)));
            }

            var controller = new StoreController(listener, new ProductCollection(products.ToArray()));
            PlayerLoop.Post(() => listener.OnInitialized(controller, controller));
        }

        private sealed class StoreController : IStoreController, IExtensionProvider
        {
            private readonly IStoreListener m_Listener;

            public StoreController(IStoreListener listener, ProductCollection products)
            {
                m_Listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; }

            public void InitiatePurchase(string productId)
            {
                Product product = null;
                foreach (var candidate in products.all)
                {
                    if (candidate.definition.id == productId)
                    {
                        product = candidate;
                    }
                }

                var receipt = s_ApprovedReceipt;
                s_ApprovedReceipt = null;
                PlayerLoop.Post(() =>
                {
                    if (product == null || receipt == null)
                    {
                        m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                        return;
                    }

                    product.receipt = receipt;
                    // The returned result is ignored here; in Unity IAP it decides whether the
                    // purchase stays pending until confirmed.
                    m_Listener.ProcessPurchase(new PurchaseEventArgs(product));
                });
            }

            /// <summary>
            /// Does nothing here; in Unity IAP it finishes a purchase that ProcessPurchase returned
            /// as Pending.
            /// </summary>
            public void ConfirmPendingPurchase(Product product)
            {
            }
        }
    }
}
