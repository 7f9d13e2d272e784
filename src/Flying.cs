/*
 * An ability that lifts its owner into a slow glide. MakeAction destroys the ability if the owner
 * is missing or already has a Flying ability; otherwise it broadcasts SyncStart. On every client,
 * ReciveSyncStart cuts gravity to a third, launches the owner with additionalForce and attaches to
 * the owner. FixedUpdate fades the effect in and out, slows the owner and caps its fall speed.
 * When time runs out or the owner dies, the local or bot owner sends SyncEnd, and DestroyMe
 * restores gravity and the flying state.
 */
using UnityEngine;

public class Flying : Ability {
	public float maxDuration = 4f;
	[SerializeField] private Vector2 additionalForce = new Vector2(0, 20f);
	[SerializeField] private float lowerVelocityBound = -0.5f;
	[SerializeField] private float speedMul = 0.7f;
	//--------------------------------------------------
	private float cachedGrabityScale = 1f;
	private float time = 0f;
	private bool isSyncShoot = false;
	//--------------------------------------------------
	public override void MakeAction() {
		if (owner == null || owner.HandleAbilityCount<Flying>() > 0) {
			base.DestroyMe();
			return;
		}

		Vector3 pos = owner.transform.position;
		abilitySync.photonView.RPC("SyncStart", PhotonTargets.AllViaServer, pos);
	}
	//--------------------------------------------------
	private void FixedUpdate() {
		if (isSyncShoot) {
			time += Time.fixedDeltaTime;
			if (time >= maxDuration || owner.characterState == CharAvatar.CharacterState.DIE) {
				if (owner != null) {
					if (owner.isLocalPlayer || owner.isBot) {
						abilitySync.photonView.RPC("SyncEnd", PhotonTargets.All, transform.position, -1, 1);
					}
				}
				return;
			}
			else if (time > maxDuration - 0.2f) {// on show/hide start - do it fast
				hiding();
			}
			else {
				showing();
			}

			if (owner != null) {
				// With speedMul 0.7, subSpeed is 30% of speed: a speed of 5 gives a subSpeed of
				// 1.5.
				owner.subSpeed = owner.speed * (1 - speedMul);
				if (owner.characterState != CharAvatar.CharacterState.FINISH) {
					Vector2 originSpeed = owner.myRigitBody2D.velocity;
					owner.myRigitBody2D.gravityScale = cachedGrabityScale * 0.33f;
					// This caps the downward speed: a y velocity of -2 becomes -0.5, while 3 stays
					// unchanged.
					owner.myRigitBody2D.velocity = new Vector2(originSpeed.x, originSpeed.y < lowerVelocityBound ? lowerVelocityBound : originSpeed.y);
				}
			}
		}
	}
	//--------------------------------------------------
	public override void DestroyMe() {
		if (owner != null) {
			owner.subSpeed = 0f;
			owner.isFlying = false;
			owner.MakeRunAnim();
			// cachedGrabityScale holds the owner's baseGravityScale from ReciveSyncStart, so the
			// normal gravity comes back.
			owner.myRigitBody2D.gravityScale = cachedGrabityScale;
		}
		time = 0f;
		isSyncShoot = false;
		base.DestroyMe();
	}
	//--------------------------------------------------
	public override void ReciveSyncStart(Vector3 pos) {
		base.ReciveSyncStart(pos);

		isSyncShoot = true;
		time = 0f;
		// Starting from zero scale lets showing grow the sprite back toward 1.
		transform.localScale = Vector3.zero;
		if (owner.isLocalPlayer) {
			PlaySound(0);
			PlaySound(1);
		}

		if (owner != null) {
			cachedGrabityScale = owner.baseGravityScale;
			if (owner.characterState != CharAvatar.CharacterState.FINISH && owner.characterState != CharAvatar.CharacterState.DIE) {
				owner.myRigitBody2D.gravityScale = cachedGrabityScale * 0.33f;
				owner.myRigitBody2D.velocity = additionalForce;
				owner.isFlying = true;
				owner.MakeRunAnim();
			}

			transform.position = owner.transform.position + new Vector3(0, 0.3f, -0.15f);
			transform.SetParent(owner.transform);

			if (owner.characterState == CharAvatar.CharacterState.DIE) {
				HideAbility();
			}
		}
	}
	//--------------------------------------------------
	public override void ReciveSyncEnd(Vector3 pos, int photonID, int state) {
		DestroyMe();
	}
	//--------------------------------------------------
}
