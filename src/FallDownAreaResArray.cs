/*
 * Fall area whose respawn point advances with each counted death of a player. Counts are kept per
 * photon ID, reset whenever the component is enabled, and used as an index into respawnPointArray
 * until it runs out.
 */
using UnityEngine;

public class FallDownAreaResArray : FallDownArea {
	[SerializeField]
	private GameObject[] respawnPointArray;

	void OnTriggerEnter2D(Collider2D other){
		TryToHitObstacle(other);
	}

	private void OnEnable() {
		fallCounts.Clear();
	}

	private System.Collections.Generic.Dictionary<int, int> fallCounts = new System.Collections.Generic.Dictionary<int, int> ();
	public override Vector3 GetRespawn(int photonid){
		var fallCount =  fallCounts.ContainsKey(photonid) ? fallCounts [photonid] : 0;

		// With three points, counts 0, 1 and 2 pick entries 0 to 2, and a count of 3 or more falls
		// back to the inherited respawnPoint.
		if (fallCount >= respawnPointArray.Length) {
			return respawnPoint.transform.position;
		}

		return respawnPointArray [fallCount].transform.position;
	}

	public override void HitObstacle(CharAvatar charAvatar){
		if (charAvatar != null) {
			if (charAvatar.isLocalPlayer || charAvatar.isBot) {
                if (charAvatar.lastFallDownArea == null){
					if(charAvatar.characterState != CharAvatar.CharacterState.DIE){
						charAvatar.charStatistic.AddDeathByAbility (obstacleName.Length == 0 ? deathType.ToString() : obstacleName);
					}

					FallDownArea lastfall = charAvatar.lastFallDownArea;
					charAvatar.lastFallDownArea = this;
					if(!charAvatar.DieAction (CharAvatar.DeathType.FALL_DEATH)){
						charAvatar.lastFallDownArea = lastfall;
					}
					else{
						// A fall is counted only when DieAction accepted the death; a refused
						// death leaves the count unchanged.
						if(!fallCounts.ContainsKey(charAvatar.photonID)){
							fallCounts[charAvatar.photonID] = 0;
						}
						fallCounts[charAvatar.photonID] = fallCounts[charAvatar.photonID] + 1;
					}
                }
			}
		}
	}
}
