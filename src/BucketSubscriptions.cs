using System.Collections.Generic;

/// <summary>
/// Holds the subscription popup's counters.
/// </summary>
public class BucketSubscriptions : BucketBase
{
	private const string BUCKET_KEY = "BUCKET_SUBSCRIPTIONS";

	/// <summary>
	/// How many times the subscription popup opened by itself at boot.
	/// </summary>
	public const string TIMES_SHOWN_AUTO = "subscription_times_shown_auto";

	public override string GetBucketKey()
	{
		return BUCKET_KEY;
	}

	public override void AddKeys(Dictionary<string, BucketBase> keyBucketDict)
	{
		base.AddKeys(keyBucketDict);
		keyBucketDict.Add(TIMES_SHOWN_AUTO, this);
	}
}
