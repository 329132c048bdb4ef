using KangaObjects;

namespace Kanga.Market
{
    /// <summary>
    /// Static events of special offers. Listeners must remove their handlers when they go.
    /// </summary>
    public static class SpecialOfferEvents
    {
        public delegate void SpecialOfferPurchasedEvent(Product product, ProductManager.PurchaseResult result);

        /// <summary>
        /// Raised for every purchase attempt of an offer, failed and cancelled ones included.
        /// </summary>
        public static event SpecialOfferPurchasedEvent SpecialOfferPurchased;
        public static void SendSpecialOfferPurchased(Product product, ProductManager.PurchaseResult result)
        {
            if (SpecialOfferPurchased != null)
            {
                SpecialOfferPurchased(product, result);
            }
        }
    }
}
