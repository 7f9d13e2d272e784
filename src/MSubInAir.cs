/*
 * Sub-task that checks the local avatar on each update. It reports an inAir factor of 1 or 0 to
 * MTaskController only when the airborne state changes.
 */
using UnityEngine;

public class MSubInAir : MSubTask
{
	bool isInAir = false;

	public MSubInAir ()
	{
	
	}

	public override void TaskUpdate ()
	{
		bool update = false;
		bool inAirNow = false;

		if(PhotonController.Instance.myAvatar)
		{
			if (PhotonController.Instance.myAvatar.isFlying || PhotonController.Instance.myAvatar.IsJumpingUp() || PhotonController.Instance.myAvatar.isFallDown)
			{
				inAirNow = true;
				if(!isInAir)
				{
					isInAir = true;
					update = true;
				}
			}
		}
		// This is also reached when no avatar exists, so losing the avatar counts as landing.
		if(!inAirNow && isInAir){
			isInAir = false;
			update = true;
		}

		if(update)	Singleton<MTaskController>.Instance.AddMSubFactor("inAir", isInAir? 1 : 0);
	}

	public override string ConvertVToStr (float v)
	{		
		return  string.Empty;
	}

	public override void Delete ()
	{
		base.Delete ();
		isInAir = false;
	}
}
