/*
 * Reports each FallRock obstacle touched while the local avatar is running or resurrecting,
 * counting on contact instead of on jumps.
 */
using UnityEngine;

public class AboveRedBlockSender : AboveObstacleSender {

	GameObject lastRedBlock;
	GameObject lastRedBlock2;

	public override void Set (MTask.MParram aboveTagP, CharAvatar avatar, AboveTag aboveTag)
	{
		base.Set (aboveTagP, avatar, aboveTag);
	}

	protected override void onJumpStart(int photonID)
	{
	}
	protected override void CollideMe(Collider2D other)
	{
		var myAvatar = Singleton<PhotonController>.Instance.myAvatar;
		ObstacleHit hiter = other.GetComponent<ObstacleHit>();
		if (hiter && hiter.attachObstacle.ObstacleName=="FallRock" && myAvatar && other.gameObject != lastRedBlock && other.gameObject != lastRedBlock2 && other.gameObject) {
			if (myAvatar.characterState == CharAvatar.CharacterState.RUN ||
			    myAvatar.characterState == CharAvatar.CharacterState.RESURECT)
				{
				// Remembering two blocks stops repeated trigger callbacks from recounting one
				// rock; for contacts A, B, A the second A is skipped, but A, B, C, A counts A
				// again.
				lastRedBlock2 = lastRedBlock;
				lastRedBlock = other.gameObject;
				Singleton<MTaskController>.Instance.AddMData(new MParameter(aboveTagP, countPerHit, (int)aboveTag));
			}
		}
	}
	protected override void OnUpdate(){}
}
