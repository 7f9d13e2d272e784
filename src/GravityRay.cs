/*
 * An ability that broadcasts SyncStart to all players. When it is received, the ability attaches
 * to its owner. On the local or bot owner's client, it gives each other eligible player a Flying
 * ability, records a kill event for the owner, and destroys itself after the particle system's
 * duration.
 */
using UnityEngine;
using System.Collections.Generic;

public class GravityRay : Ability {
	[SerializeField]ParticleSystem ps = null;
	//--------------------------------------------------
	public override void MakeAction() {
		Vector3 pos = owner.transform.position;
		abilitySync.photonView.RPC("SyncStart", PhotonTargets.All, pos);
	}
	//--------------------------------------------------
	public override void ReciveSyncStart(Vector3 pos) {
		base.ReciveSyncStart(pos);

		transform.position = owner.transform.position;
		transform.SetParent(owner.transform);
		if (owner.isLocalPlayer)
		PlaySound(0);
		if (owner.isLocalPlayer || owner.isBot) {
			// shoot these who below array
			foreach(KeyValuePair<int, CharAvatar> item in PhotonController.Instance.players) {
				// A player is hit if it is at most 5 units behind the owner or anywhere ahead, has
				// not finished, is not the owner, is not shielded and is not already flying. With
				// the owner at x = 20, a player at 16 is hit but one at 14 is not.
				if (item.Value.transform.position.x >= owner.transform.position.x - 5 && item.Value.characterState != CharAvatar.CharacterState.FINISH
					&& item.Value != owner && !item.Value.IsShielded() && item.Value.HandleAbilityCount<Flying>()<=0) {
					item.Value.photonView.RPC("SpawAbility", PhotonTargets.All, "Flying");
					item.Value.photonView.RPC("AddDieToStats", PhotonTargets.All, owner.photonID, 1, "Gravity Ray");
				}
			}

			/* not autoreturnable!!!*/
			Invoke("EndShootAnim", ps.duration);
		}
	}
	//--------------------------------------------------
	private void EndShootAnim() {
		// Both this Invoke path and SyncEnd end in DestroyMe.
		DestroyMe();
	}
	//--------------------------------------------------
	public override void ReciveSyncEnd(Vector3 pos, int photonID, int state) {
		DestroyMe();
	}
	//--------------------------------------------------
}
