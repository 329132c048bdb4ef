/*
 * Defines a bucket that groups cross-promotion and interstitial state keys: boot and banner
 * counters, a shown timestamp, a per-session shown flag, and promotion hash, index and day values.
 * It opts out of cloud save, and AddKeys registers each public key constant against this instance
 * in the shared dictionary so that lookups by any of these keys resolve to this bucket.
 */
using System.Collections.Generic;

public class BucketCrossPromotion : BucketBase
{
    private const string BUCKET_KEY = "BUCKET_CROSS_PROMOTION";

    public const string CROSSPROMO_BOOT_COUNTER = "interstitial_boot_counter";

    public const string CROSSPROMO_BOOT_FIRST = "interstitial_boot_first";

    public const string INTERSTITIAL_SHOWN_TIMESTAMP = "interstitial_shown_timestamp";

    public const string INTERSTITIAL_SHOWN_THIS_SESSION = "interstitial_shown_this_session";

    public const string CROSSPROMO_ADD_COUNTER = "banner_counter";

    public const string CROSSPROMO_ADD_FIRST = "banner_first";

    public const string PROMOTION_HASH = "CrossPromotionLocHash";

    public const string PROMOTION_INDEX = "CrossPromotionLocIndex";

    public const string PROMOTION_DAY = "CrossPromotionLocDay";

    public override string GetBucketKey()
    {
        return BUCKET_KEY;
    }

    public override bool GetAllowsCloudSave()
    {
        return false;
    }

    public override void AddKeys(Dictionary<string, BucketBase> keyBucketDict)
    {
        // The base registration runs before these keys; if a key is already present,
        // Dictionary.Add throws.
        base.AddKeys(keyBucketDict);
        keyBucketDict.Add(CROSSPROMO_BOOT_COUNTER, this);
        keyBucketDict.Add(CROSSPROMO_BOOT_FIRST, this);
        keyBucketDict.Add(INTERSTITIAL_SHOWN_TIMESTAMP, this);
        keyBucketDict.Add(INTERSTITIAL_SHOWN_THIS_SESSION, this);
        keyBucketDict.Add(CROSSPROMO_ADD_FIRST, this);
        keyBucketDict.Add(CROSSPROMO_ADD_COUNTER, this);
        keyBucketDict.Add(PROMOTION_HASH, this);
        keyBucketDict.Add(PROMOTION_INDEX, this);
        keyBucketDict.Add(PROMOTION_DAY, this);
    }
}
