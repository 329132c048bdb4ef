/*
 * Defines a bucket holding a difficulty-adjusted level offset and a fail count for the current
 * level, and registers both keys against this instance in the shared key-to-bucket dictionary.
 */
using System.Collections.Generic;

public class BucketOnboardingLevelSkip : BucketBase
{
	private const string BUCKET_KEY = "BUCKET_ONBOARDING_LEVEL_SKIP";

	public const string DIFFICULTY_ADJUSTED_LEVEL_OFFSET = "DIFFICULTY_ADJUSTED_LEVEL_OFFSET";

	public const string CURRENT_LEVEL_FAILS = "CURRENT_LEVEL_FAILS";

	public BucketOnboardingLevelSkip()
	{
	}

	public override void AddKeys(Dictionary<string, BucketBase> keyBucketDict)
	{
		base.AddKeys(keyBucketDict);
		keyBucketDict.Add(DIFFICULTY_ADJUSTED_LEVEL_OFFSET, this);
		keyBucketDict.Add(CURRENT_LEVEL_FAILS, this);
	}

	public override string GetBucketKey()
	{
		return BUCKET_KEY;
	}
}
