using System.Collections.Generic;

/// <summary>
/// Groups cross-promotion interstitial and banner tracking keys, stored locally only.
/// </summary>
public class BucketCrossPromotion : BucketBase
{
    private const string BUCKET_KEY = "BUCKET_CROSS_PROMOTION";

    public const string CROSSPROMO_BOOT_COUNTER = "interstitial_boot_counter";

    public const string CROSSPROMO_BOOT_FIRST = "interstitial_boot_first";

    public const string INTERSTITITAL_SHOWN_TIMESTAMP = "interstitial_shown_timestamp";

    public const string INTERSTITITAL_SHOWN_THIS_SESSION = "interstitial_shown_this_session";

    public const string CROSSPROMO_ADD_COUNTER = "banner_counter";

    public const string CROSSPROMO_ADD_FIRST = "banner_first";

    public const string PROMOTION_HASH = "CrossPromotionLocHash";

    public const string PROMOTION_INDEX = "CrossPromotionLocIndex";

    public const string PROMOTION_DAY = "CrossPromotionLocDay";

    public override string GetBucketKey()
    {
        return "BUCKET_CROSS_PROMOTION";
    }

    public override bool GetAllowsCloudSave()
    {
        return false;
    }

    public override void AddKeys(Dictionary<string, BucketBase> keyBucketDict)
    {
        // The base keys are added first; a duplicate anywhere in the dictionary makes Add throw
        // and stops registration of the remaining keys.
        base.AddKeys(keyBucketDict);
        keyBucketDict.Add("interstitial_boot_counter", this);
        keyBucketDict.Add("interstitial_boot_first", this);
        keyBucketDict.Add("interstitial_shown_timestamp", this);
        keyBucketDict.Add("interstitial_shown_this_session", this);
        // Order here does not matter for lookup, only that each string matches its constant
        // exactly.
        keyBucketDict.Add("banner_first", this);
        keyBucketDict.Add("banner_counter", this);
        keyBucketDict.Add("CrossPromotionLocHash", this);
        keyBucketDict.Add("CrossPromotionLocIndex", this);
        keyBucketDict.Add("CrossPromotionLocDay", this);
    }
}
