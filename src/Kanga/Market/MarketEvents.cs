namespace Kanga.Market
{
    /// <summary>
    /// Static events of the store. Listeners must remove their handlers when they go.
    /// </summary>
    public static class MarketEvents
    {
        public delegate void MarketEvent();

        /// <summary>
        /// Raised after each products answer, cached or fresh, once ProductManager holds it.
        /// </summary>
        public static event MarketEvent ProductsFetched;
        public static void SendProductsFetched()
        {
            if (ProductsFetched != null)
            {
                ProductsFetched();
            }
        }
    }
}
