using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Core.Debugging;
using Core.Utils;
using KangaObjects;
using KangaServer;

namespace Kanga.Market
{
    /// <summary>
    /// Holds the store's products, fetched when the manager is first asked for, and buys them: the
    /// app store takes the payment, then the server checks the receipt. Bought products are
    /// remembered in save data.
    /// </summary>
    public class ProductManager : MonoSingleton<ProductManager>, ProductServer.IDelegate, PurchaseServer.IDelegate
    {
        public enum PurchaseResult
        {
            SUCCESS,
            FAILED,
            CANCELLED
        }

        // Save data key of a bought product; the sub-keys are its product code and client ID.
        private const string PURCHASED_KEY = "purchased_product";

        // The last products answer, one product's JSON a line, so an offline start knows them.
        private const string CACHED_PRODUCTS_KEY = "cached_products";

        private PurchaseServer m_purchaseServer;

        // The game's own product set.
        private Products m_gameProducts = new GameProducts();

        private readonly List<Product> m_products = new List<Product>();

        // One purchase at a time: the server's answer does not name the product.
        private Product m_pendingProduct;
        private Action<Product, PurchaseResult> m_pendingCallback;

        protected override void Init()
        {
            m_purchaseServer = new PurchaseServer(this);
            string cached = SaveDataManager.GetString(CACHED_PRODUCTS_KEY, null);
            if (!string.IsNullOrEmpty(cached))
            {
                foreach (string json in cached.Split('\n'))
                {
                    Product product = new Product();
                    product.FromJson(json);
                    m_products.Add(product);
                }
            }
            new ProductServer(this).GetProducts();
        }

        #region Products
        public Product GetProductWithClientID(string clientId)
        {
            return m_products.Find(product => product.clientID == clientId);
        }

        public Product GetProductFromProductCode(string productCode)
        {
            return m_products.Find(product => product.productCode == productCode);
        }

        /// <summary>
        /// subscriptionSettings.productID, or androidProductID on Android; the game's product set
        /// answers when the settings name none.
        /// </summary>
        public string GetSubscriptionProductID()
        {
            GameSettings.SubscriptionSettings settings = MonoSingleton<GameSettingsManager>.Instance.GetGameSettings().subscriptionSettings;
            string productID = Application.platform == RuntimePlatform.Android ? settings.androidProductID : settings.productID;
            return string.IsNullOrEmpty(productID) ? m_gameProducts.GetSubscriptionProductID() : productID;
        }

        public bool HasPurchasedSubscription()
        {
            return IsPurchased(GetSubscriptionProductID());
        }

        public bool HasPurchasedNoAds()
        {
            return m_gameProducts.HasPurchasedNoAds();
        }
        #endregion
        //--------------------------------------------------------------------------------------------//


        #region Purchase
        /// <summary>
        /// productId is a product code or a client ID. The callback gets CANCELLED when the store is
        /// not paid, else the server's answer on the receipt; FAILED at once for an unknown product
        /// or while another purchase is pending.
        /// </summary>
        public void BuyProduct(string productId, Action<Product, PurchaseResult> callback)
        {
            Product product = GetProductFromProductCode(productId) ?? GetProductWithClientID(productId);
            if (product == null || m_pendingProduct != null)
            {
                Debugger.Log("BuyProduct refused: " + productId, Debugger.Severity.MESSAGE, Debugger.Category.GENERAL);
                callback(product, PurchaseResult.FAILED);
                return;
            }

            m_pendingProduct = product;
            m_pendingCallback = callback;
            Store.AppStore.Purchase(product.productCode, StorePurchaseAnswered);
        }

        private void StorePurchaseAnswered(bool paid, string receipt, string transactionId)
        {
            if (!paid)
            {
                FinishPurchase(PurchaseResult.CANCELLED);
                return;
            }

            string subscriptionID = GetSubscriptionProductID();
            if (m_pendingProduct.productCode == subscriptionID || m_pendingProduct.clientID == subscriptionID)
            {
                m_purchaseServer.PurchaseAppStoreSubscription(m_pendingProduct.productCode, transactionId, receipt);
            }
            else
            {
                m_purchaseServer.PurchaseAppStoreProduct(m_pendingProduct.productCode, receipt, false, m_pendingProduct.localizedPrice, m_pendingProduct.currencyCode);
            }
        }

        public void PurchaseSuccess(ResponseObjectHandler objHandler)
        {
            SetPurchased(m_pendingProduct.productCode);
            SetPurchased(m_pendingProduct.clientID);
            FinishPurchase(PurchaseResult.SUCCESS);
        }

        public void PurchaseFail(Hashtable errorTable)
        {
            FinishPurchase(PurchaseResult.FAILED);
        }

        private void FinishPurchase(PurchaseResult result)
        {
            Product product = m_pendingProduct;
            Action<Product, PurchaseResult> callback = m_pendingCallback;
            m_pendingProduct = null;
            m_pendingCallback = null;

            Debugger.Log("Purchase " + product.productCode + ": " + result, Debugger.Severity.MESSAGE, Debugger.Category.GENERAL);
            callback(product, result);
        }

        public bool IsPurchased(string productId)
        {
            return !string.IsNullOrEmpty(productId) && SaveDataManager.GetBool(PURCHASED_KEY, productId, false);
        }

        private void SetPurchased(string productId)
        {
            if (!string.IsNullOrEmpty(productId))
            {
                SaveDataManager.SetBool(PURCHASED_KEY, productId, true);
            }
        }
        #endregion
        //--------------------------------------------------------------------------------------------//


        #region Server delegate
        public void GetProductsCacheSuccess(ResponseObjectHandler objHandler)
        {
            SetProducts(objHandler);
        }

        public void GetProductsSuccess(ResponseObjectHandler objHandler)
        {
            SetProducts(objHandler);
        }

        public void GetProductsFail()
        {
            Debugger.Log("Products request failed", Debugger.Severity.MESSAGE, Debugger.Category.GENERAL);
        }

        private void SetProducts(ResponseObjectHandler objHandler)
        {
            m_products.Clear();
            string[] jsons = new string[objHandler.GetNumHits()];
            for (int i = 0; i < objHandler.GetNumHits(); i++)
            {
                m_products.Add(objHandler.GetHitFromIndex<Product>(i));
                jsons[i] = objHandler.GetHitJson(i);
            }
            SaveDataManager.SetString(CACHED_PRODUCTS_KEY, string.Join("\n", jsons));
            MarketEvents.SendProductsFetched();
        }
        #endregion
    }
}
