/*
 * Counts a liana jump only at jump start, adding one entry when the avatar jumps while on a liana;
 * trigger filtering and per-frame counting are turned off.
 */
using UnityEngine;

public class AboveLianaSender : AboveObstacleSender {



	public override void Set (MTask.MParram aboveTagP, CharAvatar avatar, AboveObstacleSender.AboveTag aboveTag)
	{
		base.Set (aboveTagP, avatar, aboveTag);
	}

	protected override void onJumpStart(int photonID)
	{
		if (avatar.isOnLiana) 
		{
			Singleton<MTaskController>.Instance.AddMData(new MParameter(aboveTagP, countPerHit, (int)aboveTag));
		}
	}

	protected override void CollideMe(Collider2D other) {}
	protected override void OnUpdate() {}
}
