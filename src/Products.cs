/// <summary>
/// Base product queries that report no no-ads purchase and no product IDs; subclasses may override
/// each.
/// </summary>
public class Products
{
    public Products()
    {
    }

    public virtual bool HasPurchasedNoAds()
    {
        return false;
    }

    public virtual string GetNoAdsProduct()
    {
        return null;
    }

    public virtual string GetSubscriptionProductID()
    {
        return null;
    }
}
