/*
 * Trigger zone that kills a local player or bot by falling and records itself as that racer's fall
 * area. GetRespawn returns one fixed point, which subclasses can vary per player.
 */
using UnityEngine;

public class FallDownArea : Obstacles {
	[SerializeField]
	protected GameObject respawnPoint;

	[SerializeField]
	private float additionalDeathDelay = 0.5f;

	public float AdditionalDeathDelay{
		get { return additionalDeathDelay; }
	}

	void OnTriggerEnter2D(Collider2D other){
		TryToHitObstacle(other);
	}

	protected virtual Vector3 respawn{
		get{
			return respawnPoint.transform.position;
		}
	}

	public virtual Vector3 GetRespawn(int photonid){
		return respawn;
	}

	public override void HitObstacle(CharAvatar charAvatar){
		if (charAvatar != null) {
			if (charAvatar.isLocalPlayer || charAvatar.isBot) {
                // Further areas are ignored while the racer already has a lastFallDownArea. If
                // DieAction refuses the death, the previous value is restored, so the racer is not
                // left marked.
                if (charAvatar.lastFallDownArea == null){
					if(charAvatar.characterState != CharAvatar.CharacterState.DIE){
						charAvatar.charStatistic.AddDeathByAbility (obstacleName.Length == 0 ? deathType.ToString() : obstacleName);
					}

					FallDownArea lastfall = charAvatar.lastFallDownArea;
					charAvatar.lastFallDownArea = this;
					if(!charAvatar.DieAction (CharAvatar.DeathType.FALL_DEATH)){
						charAvatar.lastFallDownArea = lastfall;
					}
                }
			}
		}
	}
}
