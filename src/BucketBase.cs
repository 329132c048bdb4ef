using System.Collections.Generic;

/// <summary>
/// A group of save-data keys (Core.Utils.SaveDataManager keeps one JSON file per bucket, named by
/// GetBucketKey). Subclasses register their keys in AddKeys; the base bucket registers none and is
/// the default bucket of keys that no bucket names.
/// </summary>
public class BucketBase
{
	private const string BUCKET_KEY = "BUCKET_DEFAULT";

	public virtual string GetBucketKey()
	{
		return BUCKET_KEY;
	}

	/// <summary>
	/// Whether the bucket may go into a cloud save; true unless a bucket says otherwise.
	/// </summary>
	public virtual bool GetAllowsCloudSave()
	{
		return true;
	}

	/// <summary>
	/// Maps each key of this bucket to it. Dictionary.Add throws when a key is already registered,
	/// so a key belongs to one bucket only.
	/// </summary>
	public virtual void AddKeys(Dictionary<string, BucketBase> keyBucketDict)
	{
	}
}
