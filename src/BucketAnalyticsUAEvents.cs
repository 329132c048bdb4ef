/*
 * Defines a bucket of analytics timestamp and counter keys that opts out of cloud save; AddKeys
 * maps each key to this instance in a shared key-to-bucket dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

public class BucketAnalyticsUAEvents : BucketBase
{
	private const string BUCKET_KEY = "ANALYTICS_UA_EVENTS_PROMOTION";

	public const string ANALYTICS_UA_EVENTS_TIMESTAMPS = "analytics_UA_events_timeStamps";

	public BucketAnalyticsUAEvents()
	{
	}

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
		base.AddKeys(keyBucketDict);
		// Dictionary.Add throws on a duplicate key, so no other bucket may register any of these
		// same key strings.
		keyBucketDict.Add(ANALYTICS_UA_EVENTS_TIMESTAMPS, this);
		keyBucketDict.Add("_Y_SessionsIn_X_Milliseconds", this);
		keyBucketDict.Add("_Y_TimeSpentIn_X_Milliseconds", this);
		keyBucketDict.Add("_Y_AdsWatchedIn_X_Milliseconds", this);
		keyBucketDict.Add("_Y_InterAdsWatchedIn_X_Milliseconds", this);
		keyBucketDict.Add("_Y_RewardAdsWatchedIn_X_Milliseconds", this);
		keyBucketDict.Add("_Y_AdsClickedIn_X_Milliseconds", this);
	}
}
