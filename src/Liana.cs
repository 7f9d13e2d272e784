/*
 * Vine rail for running or jumping avatars. While an avatar is in the trigger and within the
 * curve's span, it is kept from dropping below the curve, flagged as on the liana and treated as
 * grounded. Leaving the trigger clears the flag and restores the run or jump animation.
 */
using UnityEngine;

public class Liana : RailAbstract {
	void Start(){
		Keyframe[] keys = animCurve.keys;
		// Key times are offsets from the liana's x, so keys from 0 to 8 on a liana at x 100 cover
		// x 100 to 108.
		railKeyStart = keys [0].time;
		railKeyEnd = keys [keys.Length - 1].time;
	}

	float railKeyStart;
	float railKeyEnd;

	void Update(){
	}
	
	void OnTriggerStay2D(Collider2D collisionInfo) {
		Transform charTransfrom = collisionInfo.gameObject.transform;
		CharAvatar charAvatar = charTransfrom.GetComponent<CharAvatar>();
		if (charAvatar != null) {
			bool wasOnLiana = charAvatar.isOnLiana;
			// The flag is cleared every frame and set again while the racer snaps to the liana; the
			// animation starts only on the frame it was not on it before.
			charAvatar.isOnLiana = false;
			if (charAvatar.characterState == CharAvatar.CharacterState.RUN  || charAvatar.characterState == CharAvatar.CharacterState.JUMP) {
				Vector3 pos = transform.position;
				float start = pos.x + railKeyStart;
				float end = pos.x + railKeyEnd;
				Vector3 charpos = charTransfrom.position;
				if (charpos.x >=  start && charpos.x <= end) {
					float boarder = 0f;
					// The height is sampled ahead by lianaXshift and raised by lianashift, both
					// scaled by scaleCharacterFactor. An avatar at x 50 with shift 0.5 and factor
					// 2 is sampled at x 51.
					GetRoadY(charpos.x + charAvatar.lianaXshift * GameController.Instance.scaleCharacterFactor, out boarder);
					boarder += charAvatar.lianashift * GameController.Instance.scaleCharacterFactor;
					// The curve only pushes up; an avatar above it is left alone and not marked as
					// on the liana.
					if (charpos.y <= boarder) {
						charpos.y = boarder;
						charTransfrom.position = charpos;
						charAvatar.SetGroundRiched();

						charAvatar.isOnLiana = true;
						if (wasOnLiana == false) {
							charAvatar.MakeRunAnim();
						}
					}
				}
			}
		}
	}

	void OnTriggerExit2D(Collider2D other){
		CharAvatar charAvatar = other.GetComponent<CharAvatar>();
		if (charAvatar != null) {
			bool wasOnLiana = charAvatar.isOnLiana;
			charAvatar.isOnLiana = false;
			// A running avatar always gets the run animation back; a jumping one gets the jump
			// animation back only if it was on the liana.
			if (charAvatar.characterState == CharAvatar.CharacterState.RUN) {
				charAvatar.MakeRunAnim();
			} else {
				if (wasOnLiana == true) {
					if(charAvatar.characterState == CharAvatar.CharacterState.JUMP){
						charAvatar.MakeJumpAnim();
					}
				}
			}
		}
	}

	void DebugDraw() {
		float last = 0f;
		last = transform.position.x;
		Gizmos.color = new Color (0, 0.15f, 0.95f, 1f);
		float step = 0.1f;
		Vector3 last_animpos = new Vector3 (0f, animCurve.Evaluate (0f), -0.5f);
		Keyframe key = animCurve [animCurve.length - 1];
		float length = key.time; 
		Vector3 shift = new Vector3 (0f, 0.1f, 0f);
		for (var i = step; i <=  length; i += step) {
			last = i;
			Vector3 now = new Vector3 (last, animCurve.Evaluate (i), -0.5f);
			last_animpos.z = now.z = -1;
			Debug.DrawLine (last_animpos + transform.position - shift, now + transform.position - shift, Color.green);
			Debug.DrawLine (last_animpos + transform.position + shift, now + transform.position + shift, Color.green);
			last_animpos = now;
		}
		last = length;
		Vector3 endnow = new Vector3 (last, animCurve.Evaluate (length), -0.5f);
		last_animpos.z = endnow.z = -1;
		Debug.DrawLine (last_animpos + transform.position - shift, endnow + transform.position - shift, Color.green);
		Debug.DrawLine (last_animpos + transform.position + shift, endnow + transform.position + shift, Color.green);
	}
}
