/*
 * Postcards storage bucket that also answers for the already_seen key when buckets are registered
 * by key.
 */
using System.Collections.Generic;

public class BucketPostcards : BucketBase
{
	private const string BUCKET_KEY = "Postcards";
	public const string ALREADY_SEEN    = "already_seen";
	
	public BucketPostcards ()
	{
	}
	
	override public string GetBucketKey() {
		return BUCKET_KEY;
	}
    override public void AddKeys(Dictionary<string, BucketBase> keyBucketDict)
    {
        base.AddKeys(keyBucketDict);
        // Dictionary.Add throws if already_seen is already registered.
        keyBucketDict.Add(ALREADY_SEEN, this);
    }
}
