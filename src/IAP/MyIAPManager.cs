/*
 * Wraps the store purchasing service for the game. Init registers every product id from
 * MyIAPConstants and starts initialization, and the store then calls back into the listener
 * methods below. After OnInitialized caches each product's localized title, price and description,
 * Purchase can start a buy. ProcessPurchase sends the receipt to the game server and confirms the
 * transaction with the store only once the server answers. Purchasing also needs the server's IAP
 * table, supplied through UpdateIAPTable; _processingPurchase blocks a second Purchase while one
 * is in flight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Firebase.Analytics;
using LastHero.Network;
using LastHero.Network.Data;
using Network.Data;
using UnityEngine;
using UnityEngine.Purchasing;

namespace IAP
{
    public class MyIAPManager : MonoBehaviour, IStoreListener
    {
        private static MyIAPManager _instance;
        private IStoreController controller;
        private IExtensionProvider extensions;
        private bool _loaded = false;
        
        private bool _processingPurchase;
        /// <summary>
        /// Caller's callback for the current purchase; it is invoked at most once with the server's
        /// purchase data and then cleared.
        /// </summary>
        private Action<IAPPurchase> _onSuccess;

        private IAPTableResource _iapListFromServer;
        
        /// <summary>
        /// These three are keyed by the store product id reported in OnInitialized, and stay empty
        /// until the store has initialized.
        /// </summary>
        private readonly Dictionary<string, string> _productTitle = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _productDesc = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _productPrice = new Dictionary<string, string>();

        public static MyIAPManager Instance => _instance;

        /// <summary>
        /// True only when the instance exists, the server table has arrived, the store has
        /// initialized and no purchase is in flight.
        /// </summary>
        public static bool IsPurchasingAvailable => _instance != null && _instance._iapListFromServer != null && _instance._loaded && !_instance._processingPurchase;
        public static bool IsConnectedToStore => _instance != null && _instance._loaded;

        public void Purchase(MyIAPProduct product, Action<IAPPurchase> onSuccess = null)
        {
            // A refused call never invokes onSuccess and leaves any previously stored callback
            // unchanged.
            if (!IsPurchasingAvailable)
            {
                Debug.LogWarning("Purchase manager is busy");
                return;
            }

            var productName = MyIAPConstants.GetProductId(product);
            _processingPurchase = true;
            _onSuccess = onSuccess;
            LoadingWindow.Enable();
            // The outcome arrives later through ProcessPurchase or OnPurchaseFailed, which clear
            // the busy flag.
            controller.InitiatePurchase(productName);
        }

        public CurrencyAmount GetProductCurrencyAmount(MyIAPProduct product, int index)
        {
            if (_iapListFromServer == null)
            {
                // Until the server table arrives, every product reports no currency.
                return CurrencyAmount.Empty;
            }
            
            var productName = MyIAPConstants.GetProductId(product);
            return _iapListFromServer.GetCurrencyAmount(productName, index);
        }
        
        public string GetProductPrice(MyIAPProduct product)
        {
            var productName = MyIAPConstants.GetProductId(product);
            // Indexing throws KeyNotFoundException if the store did not return this id in
            // OnInitialized, including before initialization.
            return _productPrice[productName];
        }
        public string GetProductTitle(MyIAPProduct product)
        {
            var productName = MyIAPConstants.GetProductId(product);
            return _productTitle[productName];
        }
        
        public string GetProductDesc(MyIAPProduct product)
        {
            var productName = MyIAPConstants.GetProductId(product);
            return _productDesc[productName];
        }
        
        
        public void UpdateIAPTable(IAPTableResource res)
        {
            _iapListFromServer = res;
        }

        public void Init()
        {
            // Set before initializing, so Instance is usable while the store is still connecting.
            _instance = this;
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            
            foreach (var productName in MyIAPConstants.ConsumableProducts.Values)
            {
                builder.AddProduct(productName, ProductType.Consumable);
            }

            foreach (var productName in MyIAPConstants.NonConsumableProducts.Values)
            {
                builder.AddProduct(productName, ProductType.NonConsumable);
            }

            // Completes asynchronously by calling OnInitialized or OnInitializeFailed on this
            // object.
            UnityPurchasing.Initialize(this, builder);
        }
        
        void IStoreListener.OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            _loaded = true;
            this.controller = controller;
            this.extensions = extensions;

            foreach (var product in controller.products.all)
            {
                _productTitle[product.definition.id] = product.metadata.localizedTitle;
                _productPrice[product.definition.id] = product.metadata.localizedPriceString;
                _productDesc[product.definition.id] = product.metadata.localizedDescription;
            }
            
            // Raised after the metadata dictionaries are filled, so listeners can read prices at
            // once.
            ExEvent.IAPManagerEvents.Loaded.Call();
        }

        void IStoreListener.OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.LogError("IAP Init failed");
        }

        /// <summary>
        /// Releases the busy flag and loading window; the stored success callback is kept until the
        /// next Purchase replaces it.
        /// </summary>
        void IStoreListener.OnPurchaseFailed(Product i, PurchaseFailureReason p)
        {
            Debug.LogWarning("IAP purchase failed");
            _processingPurchase = false;
            LoadingWindow.Disable();
        }

        PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs e)
        {
            _processingPurchase = false;
            // The game server validates the receipt; the transaction is confirmed with the store
            // only in its success reply.
            NetworkManager.Api.RequestIAP(e.purchasedProduct.receipt, data =>
            {
                controller.ConfirmPendingPurchase(e.purchasedProduct);
                _processingPurchase = false;
                if (_onSuccess != null)
                {
                    _onSuccess(data);
                    _onSuccess = null;
                }
                LoadingWindow.Disable();

                // For an id such as "pack.small" the last dot-separated segment gives the event
                // "donate_small"; ids without a dot log nothing.
                if (e.purchasedProduct.definition.id.Contains("."))
                {
                    var productName = e.purchasedProduct.definition.id.Split('.').Last();
                    FirebaseAnalytics.LogEvent("donate_" + productName);
                }
                

            }, (code, error) =>
            {
                // On a server error the purchase is not confirmed, so it stays pending with the
                // store.
                _processingPurchase = false;
                LoadingWindow.Disable();
                Debug.LogError("Purchase failed with message: " + error.description);
            });
            // Pending keeps the transaction open until ConfirmPendingPurchase is called from the
            // server reply above.
            return PurchaseProcessingResult.Pending;
        }
    }
}
