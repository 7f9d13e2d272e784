/*
 * A pooled trail effect that flies from a picked spawner to the avatar that picked it. ShootTrail
 * sets the start point and target once and is ignored while a picker is set. Update waits 0.15 s,
 * then eases toward a point 0.2 above the picker with a growing step. When it arrives, a local or
 * bot picker is granted a random ability, and the trail goes back to the pool.
 */
using UnityEngine;

public class AbilityPickTrail : MonoBehaviour {

	[SerializeField] public Renderer[] renderers;
	[SerializeField] public ParticleSystem[] pss;

	// set by spawner
	protected CharAvatar picker;
	protected float lerpStep = 0f;
	protected float tresholdToFinish = 0.15f;
	protected float t = -0.15f;
	//------------------------------------------------

	public void ShootTrail(CharAvatar picker, Transform sender) {
		if (this.picker == null) {
			transform.position = sender.position;
			this.picker = picker;
			// The local player's trail starts with a step ten times smaller, so it leaves the
			// start point more slowly.
			lerpStep = picker.isLocalPlayer ? 0.010f : 0.1f;
		}
	}
	//------------------------------------------------

	private void ReturnToPool() {
		picker = null;
		lerpStep = 0f;
		t = -0.15f;
		AbilitiesController.Instance.ReturnTrailToPool(this);
	}
	//------------------------------------------------

	private void Update() {
		if (picker != null) {
			t += Time.deltaTime;
			// t starts at -0.15, so the trail holds still for the first 0.15 s.
			if (t > 0f) {
				lerpStep += picker.isLocalPlayer ? 0.017f : 0.020f;
				Vector3 target = picker.transform.position + new Vector3(0, 0.2f, 0);
				// The factor is normalized to 60 fps: at 60 fps, deltaTime * 60 is 1, and the lerp
				// factor equals lerpStep.
				transform.position = Vector3.Lerp(transform.position, target, lerpStep * Time.deltaTime * 60);
				float dist = (transform.position - target).magnitude;
				// The trail finishes only after 0.3 s in total and within 0.15 units of the
				// target, so an early near miss does not end it.
				if (t > 0.3f && dist < tresholdToFinish) {
					// autopick on end
					if (picker.isLocalPlayer || picker.isBot) {
						AbilitiesController.Instance.GetRndAbility(picker.place, picker.photonID);
						if (picker.isLocalPlayer) {
							SoundController.Instance.PlayBonusSound(SoundController.BonusSound.PICK_TRAIL);
						}
					}
					ReturnToPool();
				}

			}
		} 

		if (GameController.Instance.gameState == GameController.GameState.GAME_MAIN_MENU) {
			ReturnToPool();
		}
	}
}
