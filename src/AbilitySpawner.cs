/*
 * A pickup point placed in the level. Spawn builds a sharedID from the position that every client
 * computes the same way, and shows the pickup only when spawnChance beats the seeded noise for
 * that id. When a character's collider touches it, PickMe disables the trigger and hands the
 * pickup to AbilitiesController for the picker and for any other player within 0.5 units. Hide
 * shrinks the pickup and schedules RespawnSelf, which reruns OnEnable to restore its scale and
 * collider.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(CircleCollider2D))]
public class AbilitySpawner : EnvObject {
	//-----------------------
	public int sharedID = -1;
	private CircleCollider2D myCollider;
	//-----------------------
	private bool isInit = false;
	private bool isHiding = false;
	public static float respawnDelay = 0.375f;
	private Vector3 baseScale;
	//-----------------------
	//--------------------------------------------------------------------
	private void Awake() {
		myCollider = GetComponent<CircleCollider2D>();
		myCollider.isTrigger = true;
		// baseScale is captured only once, from either Awake or the first OnEnable. Later enables
		// restore the scale from it.
		if (!isInit) {
			isInit = true;
			baseScale = transform.localScale;
		}

		// The pickup stays inactive until Spawn decides to show it.
		gameObject.SetActive(false);
	}
	//--------------------------------------------------------------------
	private void OnEnable() {
		CancelInvoke("RespawnSelf");
		isHiding = false;
		myCollider.enabled = true;
		if (!isInit) {
			isInit = true;
			baseScale = transform.localScale;
		}
		else {
			transform.localScale = baseScale;
		}
	}
	//--------------------------------------------------------------------
	public override void Spawn(int seed) {
		Vector2 pos2d = transform.position;

		// create shared id
		int multiplierIndX = 30000;
		int multiplierIndY = 10;
		// Casting truncates toward zero. For example, position (12.7, 3.46) gives 12 * 30000 +
		// (int)34.6 = 360000 + 34 = 360034.
		int sharedID = ((int)pos2d.x) * multiplierIndX + ((int)(pos2d.y * multiplierIndY));
		this.sharedID = sharedID;// id 100% same on avatars

		Clear();
		// The result depends only on sharedID and the ability seed, so every client shows or hides
		// the same pickups.
		if (spawnChance >= PseodoRandom.NoiseX01(sharedID, PseodoRandom.SeedID.SEED_ABILITY)) {
			gameObject.SetActive(true);
			myCollider.enabled = true;
		}
		else {
			gameObject.SetActive(false);
		}
	}
	//--------------------------------------------------------------------
	public override void Clear() {
		CancelInvoke("RespawnSelf");
	}
	//--------------------------------------------------------------------
	public void Hide() {
		isHiding = true;
		// After 0.375 s, RespawnSelf reruns OnEnable, which clears isHiding, re-enables the
		// collider and restores baseScale.
		Invoke("RespawnSelf", respawnDelay);
	}
	//------------------------------------------------
	private void RespawnSelf() {
		OnEnable();
	}
	//------------------------------------------------
	private void Update() {
		if (isHiding) {
			// While hiding, the scale moves 10% of the way toward zero each frame.
			transform.localScale = Vector3.Lerp(transform.localScale, Vector3.zero, 0.1f);
			if (transform.localScale.x < 0.1f) {
			}
		}
	}
	//------------------------------------------------
	public void PickMe(CharAvatar picker) {
		// The collider is disabled first, so the same pickup cannot trigger twice before it
		// respawns.
		myCollider.enabled = false;
		if (picker.isLocalPlayer) {
			SoundController.Instance.PlayBonusSound(SoundController.BonusSound.ABILITY);
			MTaskController.Instance.AddMData(new MParameter(MTask.MParram.collectAbility, 1));
			((GameMenu)AbstractMenu.GetMenu(AbstractMenu.MenuListID.GAME)).RollAbility();
		}

		// also take info from other players with distance check
		AbilitiesController.Instance.PickAbility(this, picker);
		// Every other player whose center is within 0.5 units of the spawner is also given the
		// pickup.
		foreach (KeyValuePair<int, CharAvatar> item in PhotonController.Instance.players) {
			if (item.Value != picker) {
				if (Vector3.Distance(item.Value.GetCenter(), transform.position) <= 0.5f) {
					AbilitiesController.Instance.PickAbility(this, item.Value);
				}
			}
		}
	} 
	//------------------------------------------------
	private void OnTriggerEnter2D(Collider2D collider2D) {// for other avas
		CharSuppColliderData charCollider = collider2D.GetComponent<CharSuppColliderData>();
		if (charCollider != null) {
			PickMe(charCollider.myCharAvatar);
		}
	}
	//------------------------------------------------
	private void OnDrawGizmos() {
		Gizmos.color = new Color(0, 1, 0, 0.35f);
		Gizmos.DrawSphere(transform.position, 0.25f);
	}
}
