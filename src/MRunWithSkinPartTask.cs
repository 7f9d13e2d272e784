/*
 * Task naming one specific skin part. The second parameter selects a skin part through
 * GetSkinPartSkipPaid, and that part's item ID and display name are cached on first use and
 * substituted for {0} in both messages.
 */
using UnityEngine;

public class MRunWithSkinPartTask : MTask
{
	bool wasCached = false;
	int secParCache = -1;
	string cachemess = string.Empty;

	public MRunWithSkinPartTask ()
	{
		
	}

	void CachedSecParram ()
	{
		TryToLocalize ();
		if (!wasCached)
		{
			wasCached = true;
			secondParram = Mathf.Max (secondParram, 1);
			Debug.Log ("secondParram=" + secondParram);

			var skinPart = Singleton<SkinController>.Instance.GetSkinPartSkipPaid (secondParram);
			secParCache = skinPart.shopInfo.itemID;
			cachemess = skinPart.shopInfo.dispayedName;
		}
	}

	public override string GetMessage ()
	{
		CachedSecParram();
		return message.Replace("{0}", cachemess);
	}

	public override void GenSecparram ()
	{
		// Random.Range with ints excludes its upper bound, so a count of 10 yields 1 to 8.
		// Clearing wasCached forces the lookup to run again.
		secondParram = Random.Range(1,Singleton<SkinController>.Instance.FullSkinPartCount(secondParram) - 1);
		wasCached = false;
		CachedSecParram();
	}

	public override int GetSecParram ()
	{
		CachedSecParram();
		return secParCache;
	}

	public override string GetShortMessage ()
	{
		CachedSecParram();
		return shortMessage.Replace("{0}", cachemess);
	}
}
