/*
 * Jump pad synced over Photon. A local player or bot that collides with it sends SyncCharacter to
 * all clients. Each client either sets the avatar's velocity to jumpImpulce or, in curve mode,
 * zeroes its gravity and registers it for Update. Update moves each registered avatar's height
 * toward jumpCurve, evaluated at the avatar's horizontal distance past the pad. It releases the
 * avatar back to normal gravity and the fall animation once it passes the curve's end, dies or
 * enters the JUMP state.
 */
using System.Collections.Generic;
using UnityEngine;

public class Jumper : EnvSyncObject {
	private enum STATE{
		NONE = 0, SHOOT = 1
	}

	[SerializeField]
	private AnimationCurve jumpCurve;
	[SerializeField]
	private Vector2 jumpImpulce = new Vector2(7,7);
	[SerializeField]
	private Animator myAnimator;
	[SerializeField]
	private bool useCurveJump = true;

	private Dictionary<CharAvatar, JumpData> jumpChars = new Dictionary<CharAvatar, JumpData>();
	private class JumpData{
		public CharAvatar charAvatar;
		public float currentLerpFactor;
		public bool isJumped;
		public JumpData(CharAvatar charAvatar, float currentLerpFactor){
			this.charAvatar = charAvatar;
			this.currentLerpFactor = currentLerpFactor;
		}
	}

	private float jumpEnd;
	private float startLerpFactor = 0.3f;
	private float currentLerpFactor;

	protected override void OnStart ()
	{
		base.OnStart ();

		// jumpEnd is the time of the curve's last key, used as the distance past the pad where the
		// curved path ends.
		jumpEnd = jumpCurve.keys[jumpCurve.keys.Length - 1].time;
	}

	public override void ReciveSyncState (int state)
	{
		base.ReciveSyncState (state);
	}

	List<CharAvatar> cachedRemove = new List<CharAvatar>();
	public override void ReciveSyncCharacter (Vector3 pos, int photonID, int state)
	{
		this.state = state;

		CharAvatar avatar = Singleton<PhotonController>.Instance.GetAvatarByPhotonID(photonID);
		if (avatar != null) {
			if (useCurveJump) {
				avatar.myRigitBody2D.gravityScale = 0f;
				jumpChars[avatar] = new JumpData(avatar, startLerpFactor);
			} else {
				avatar.myRigitBody2D.velocity = jumpImpulce;
			}
			avatar.MakeJumpAnim ();
		}
	}
	
	
	void Update() {
		cachedRemove.Clear ();
		foreach (var keyvalue in jumpChars) {
			// Avatars that are gone, dead or in their own jump are released without further curve
			// movement.
			if(keyvalue.Value.charAvatar == null || keyvalue.Value.charAvatar.characterState == CharAvatar.CharacterState.DIE || keyvalue.Value.charAvatar.characterState == CharAvatar.CharacterState.JUMP){
				cachedRemove.Add (keyvalue.Value.charAvatar);
				continue;
			}

			Vector3 link = keyvalue.Value.charAvatar.transform.position;
			float shiftX = link.x - transform.position.x;
			// Nothing happens until the avatar is right of the pad. The first such frame fires the
			// pad's Jump trigger and, for the local player, reports jumpAbove to MTaskController.
			if (shiftX > 0f) {
				if (!keyvalue.Value.isJumped) {
					keyvalue.Value.isJumped = true;
					myAnimator.SetTrigger ("Jump");

					if (keyvalue.Value.charAvatar.isLocalPlayer) {
						MTaskController.Instance.AddMData(new MParameter(MTask.MParram.jumpAbove, 1, 3));
					}
				}

				if (shiftX <= jumpEnd) {
					float curveY = jumpCurve.Evaluate (shiftX) + transform.position.y;
					// The factor starts at 0.3 and grows about 2.4 per second, reaching 1 after
					// roughly 0.29 s, so the avatar blends onto the curve instead of snapping.
					keyvalue.Value.currentLerpFactor += 2.3999999f * Time.deltaTime;
					if (keyvalue.Value.currentLerpFactor > 1f) {
						keyvalue.Value.currentLerpFactor = 1f;
					}
					link.y = Mathf.Lerp (link.y, curveY, keyvalue.Value.currentLerpFactor);
					keyvalue.Value.charAvatar.transform.position = link;
					keyvalue.Key.isFallDown = false;
				} else {
						cachedRemove.Add (keyvalue.Value.charAvatar);
				}
			}
		}

		foreach (var avatar in cachedRemove) {
			if (avatar != null) {
				if (avatar.characterState != CharAvatar.CharacterState.JUMP) {
					// A JUMP-state avatar keeps its current gravity scale; every released avatar
					// is marked falling.
					avatar.myRigitBody2D.gravityScale = avatar.baseGravityScale;
				}
				avatar.isFallDown = true;
				avatar.MakeFallAnim ();
			}

			jumpChars.Remove (avatar);
		}
	}
	
	void OnCollisionEnter2D(Collision2D coll) {
		if (coll.enabled) {
			CharAvatar charAvatar = coll.gameObject.GetComponent<CharAvatar>();
			if (charAvatar != null) {
				if (charAvatar.isLocalPlayer || charAvatar.isBot) {
					// PhotonTargets.All includes the sender, so the launch also runs on this
					// client.
					enviromentSync.photonView.RPC("SyncCharacter", PhotonTargets.All, new object[]{transform.position, charAvatar.photonID, (int)STATE.SHOOT});
				}
			}
		}
	}	
	
	/// <summary>
	/// Draws the jump curve from the pad in 0.1-unit segments, plus a final segment to the last
	/// key's time.
	/// </summary>
	private void OnDrawGizmos() {
		float last = 0f;
		last = transform.position.x;
		Gizmos.color = new Color (0, 0.15f, 0.95f, 1f);
		float step = 0.1f;
		Vector3 last_animpos = new Vector3 (0f, jumpCurve.Evaluate (0f), 0f);
		Keyframe key = jumpCurve [jumpCurve.length - 1];
		float length = key.time;
		for (var i = step; i <=  length; i += step) {
			last = i;
			Vector3 now = new Vector3 (last, jumpCurve.Evaluate (i), 0f);
			last_animpos.z = now.z = -1;
			Gizmos.DrawLine (last_animpos + transform.position, now + transform.position);
			last_animpos = now;
		}
		last = length;
		Vector3 endnow = new Vector3 (last, jumpCurve.Evaluate (length), 0f);
		last_animpos.z = endnow.z = -1;
		Gizmos.DrawLine (last_animpos + transform.position, endnow + transform.position);
	}
}
