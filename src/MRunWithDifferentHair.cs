using UnityEngine;

public class MRunWithDifferentHair : MTask 
{
	 /// <summary>
	 /// Records the hair item id worn at creation, or -1 with no hair equipped, so GetSecParram can
	 /// detect a change later.
	 /// </summary>
	 void Awake ()
	{
		IntEnc hairID = null;
		
		
		if(Singleton<PlayerInfo>.Instance.skinParts.TryGetValue(SkinController.SkinPartType.HAIR, out hairID))
		{
			PlayerPrefs.SetInt("MRunWithDifferentHair", Singleton<SkinController>.Instance.GetSkinPart(hairID.GetValue()).shopInfo.itemID);
		}
		else
		{
			PlayerPrefs.SetInt("MRunWithDifferentHair", -1);
		}
	}

	/// <summary>
	/// Returns 0 once the current hair differs from the recorded one, else 1; with no hair equipped
	/// the current id is -1.
	/// </summary>
	public override int GetSecParram ()
	{	
		int curHaidID = -1;
		IntEnc hairID = null;
		
		if(Singleton<PlayerInfo>.Instance.skinParts.TryGetValue(SkinController.SkinPartType.HAIR, out hairID))
		{
			curHaidID = Singleton<SkinController>.Instance.GetSkinPart(hairID.GetValue()).shopInfo.itemID;
		}

		
		var ishairChanged = curHaidID != PlayerPrefs.GetInt("MRunWithDifferentHair");
		if(ishairChanged)
		{
			return 0;
		}
		return 1;
	}
}
