using Core.Utils;
using Kanga.Market;

/// <summary>
/// The game's own product set: its no-ads product is the server's no_ads, bought once the product
/// manager has it bought.
/// </summary>
public class GameProducts : Products
{
    private const string NO_ADS_PRODUCT = "no_ads";

    public override bool HasPurchasedNoAds()
    {
        return MonoSingleton<ProductManager>.Instance.IsPurchased(GetNoAdsProduct());
    }

    public override string GetNoAdsProduct()
    {
        return NO_ADS_PRODUCT;
    }
}
