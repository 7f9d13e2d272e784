/*
 * Sub-task that displays its value as the name of the skin it selects.
 */
using UnityEngine;

public class MSkinSubTask : MSubTask
{
	public MSkinSubTask ()
	{
		
	}

	public override string ConvertVToStr (float v)
	{
		return Singleton<SkinController>.Instance.GetSkin((int)v).skinName;	
	}
}
