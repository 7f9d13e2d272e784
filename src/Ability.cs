/*
 * Base component for a networked ability that belongs to one avatar, its owner. Awake hides the
 * object, and it stays inactive until ReciveSyncStart, driven by AbilitySync's SyncStart call,
 * turns it on; Start then widens the hit colliders for owners that are not local and calls the
 * OnStart hook. Subclasses call showing, hiding and blinking once per update to fade the sprite's
 * alpha, its scale and, for a local owner, the loop sound's volume. PlaySound and StopSound create
 * and control two audio sources on first use. The static SendKillStats records kills and deaths,
 * plays the death sound and adds a line to the kill feed.
 */
using UnityEngine;

public class Ability : MonoBehaviour {

	public int abilityID = -1; // id in sprite atlas

	[System.Serializable]
	public struct AbilityInfo {
		public string name;
		public Sprite icon;// small icon
		public Sprite statusIcon;// small icon
		public int chance;// percents chance to appearing
	}
	[System.NonSerialized]public float fixChance = 0f;// special bonus chance (set by AbilitiesController.cs)
	//------------------------------------------------------------

	public bool isKill = false;// add die to statistics

	public CharAvatar owner;
	public AbilityInfo abilityInfo;
	//-------------------------------------------

	protected AbilitySync abilitySync;
	protected CircleCollider2D[] hitCircleColliders;
	protected BoxCollider2D[] hitBoxColliders;

	public int[] placePreferred = new int[]{1, 10};// when avatar place in this plases -> chance for this ability will be 10 times bigger. Must be sorted

	protected AudioSource audioFX;
	protected AudioSource audioLoopFX;

	/// <summary>
	/// Start multiplies the collider sizes by this for owners that are not local. With 2, a circle
	/// radius of 0.5 becomes 1.0, and both sides of each box double.
	/// </summary>
	[SerializeField] protected float sizeMulSync = 2f;

	[SerializeField] protected SpriteRenderer spriteRenderer;
	//---------------------------
	// for endblinking
	[SerializeField] protected float endblinkDuration = 1.5f;
	/// <summary>
	/// Angular frequency of the cosine in blinking. With 19, one blink cycle lasts about 2π/19 ≈
	/// 0.33 s of the time argument.
	/// </summary>
	[SerializeField] protected float blinkPeriodMul = 19f;
	//---------------------------

	protected float startVolume = 1f;
	//-----------------------
	private void Awake() {
		abilitySync = GetComponent<AbilitySync>();
		// Because the object is deactivated here, Start and the hooks that follow it run only
		// after ReciveSyncStart first activates it.
		transform.gameObject.SetActive(false);// awake only by sync
		hitCircleColliders = GetComponents<CircleCollider2D>();
		hitBoxColliders = GetComponents<BoxCollider2D>();
	}
	//-----------------------
	private void Start() {
		// owner must already be set when Start runs, because it is read here without a null check.
		if (!owner.isLocalPlayer) {
			// bigger colliders for not local,if lag compination
			if (hitCircleColliders != null) {
				for (int i = 0; i < hitCircleColliders.Length; i++) {
					hitCircleColliders[i].radius *= sizeMulSync;
				}
			}
			if (hitBoxColliders != null) {
				for (int i = 0; i < hitBoxColliders.Length; i++) {
					hitBoxColliders[i].size *= sizeMulSync;
				}
			}
		}

		OnStart();
	}
	//-----------------------
	protected void blinking(float time, float maxDuration) {
		// cos runs from -1 to 1, so the target alpha swings between -0.15 and 0.85. Each call
		// moves the current alpha 20% of the way toward that target, which smooths the blink.
		float cos = Mathf.Cos((time - maxDuration - endblinkDuration) * blinkPeriodMul);
		Color color = spriteRenderer.color;
		color.a = Mathf.Lerp(color.a, 0.35f + 0.5f * cos, 0.2f);
		spriteRenderer.color = color;
		if (owner.isLocalPlayer) {
			// The loop volume swings between 0.2 and 1.0 times startVolume. audioLoopFX must
			// already exist, created by PlaySound(1).
			audioLoopFX.volume = (0.6f + 0.4f * cos) * startVolume;
		}
	}
	//-----------------------
	protected void showing() {
		// Scale moves 17.5% of the way toward 1 on each call. Alpha rises by 0.125 and is capped
		// at 1, so from 0 it reaches full opacity after 8 calls.
		float scale = transform.localScale.x;
		scale = Mathf.Lerp(scale, 1f, 0.175f);
		transform.localScale = new Vector3(scale, scale, scale);
		Color color = spriteRenderer.color;
		color.a += 0.125f;
		if (color.a > 1f) {
			color.a = 1f;
		}
		spriteRenderer.color = color;
		if (owner != null && owner.isLocalPlayer) {
			audioLoopFX.volume += 0.125f;
			if (audioLoopFX.volume > startVolume) audioLoopFX.volume = startVolume;
		}
	}
	//-----------------------
	protected void hiding() {
		Color color = spriteRenderer.color;
		// Alpha drops by 0.1 per call, taking 10 calls to go from 1 to 0. The scale below shrinks
		// by 30% per call: 1, then 0.7, then 0.49.
		color.a -= 0.1f;
		if (color.a < 0f) {
			color.a = 0f;
		}
		spriteRenderer.color = color;
		if (owner.isLocalPlayer) {
			audioLoopFX.volume -= 0.1f;
			if (audioLoopFX.volume < 0f) audioLoopFX.volume = 0f;
		}
		float scale = transform.localScale.x;
		scale = Mathf.Lerp(scale, 0f, 0.3f);
		transform.localScale = new Vector3(scale, scale, scale);
	}
	//-----------------------
	protected virtual void OnStart() {

	}
	//-----------------------
	protected void StopSound(int type) {// 0 - fx, 1 - loop; 2 - ohterhead
		// Types 0 and 2 both stop audioFX, and any type not listed does nothing. The null checks
		// cover sources that PlaySound has not created yet.
		switch (type) {
			case 0: if (audioFX != null) audioFX.Stop(); break;
			case 1: if (audioLoopFX != null) audioLoopFX.Stop(); break;
			case 2: if (audioFX != null) audioFX.Stop(); break;
		}
	}
	//-----------------------
	protected virtual void PlaySound(int type) {// 0 - fx, 1 - loop;
		// Types 0, 2 and 3 share one audioFX source and type 1 uses the loop source. Each source
		// is created on first use and reused after that. The ability name, the type and whether
		// the owner is local are passed to SoundController; any other type does nothing.
		switch (type) {
			case 0:
			case 2:// askip
			case 3:// action sound
				if (audioFX == null) {
					audioFX = SoundController.Instance.CreateSceneAudio(gameObject);
				}

				SoundController.Instance.SetAbilityAudioBy(audioFX, abilityInfo.name, type, owner.isLocalPlayer);
				break;
			case 1:
				if (audioLoopFX == null) {
					audioLoopFX = SoundController.Instance.CreateSceneAudio(gameObject);
				}

				SoundController.Instance.SetAbilityAudioBy(audioLoopFX, abilityInfo.name, type, owner.isLocalPlayer);
				break;
		}
	}
	//-----------------------
	public virtual void HideAbility() {// call it then you dont want to make Diplay.SetActive(false) to all
		// hide renderers
		SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>();
		// Only the renderers are disabled and the particles stopped, so the object and its scripts
		// stay active. GetComponentsInChildren skips inactive children by default.
		foreach (SpriteRenderer r in renderers) {
			r.enabled = false;
		}
		// stop particles
		ParticleSystem[] pss = GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem p in pss) {
			p.Stop();
		}
	}
	//-----------------------
	public virtual void ShowAbility() {// call it then you dont want to make Diplay.SetActive(false) to all
		// show renderers
		SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>();
		foreach (SpriteRenderer r in renderers) {
			r.enabled = true;
		}
		// play particles
		ParticleSystem[] pss = GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem p in pss) {
			p.Play();
		}
	}
	//-----------------------
	public virtual void MakeAction() {
		// online
	}
	//-----------------------
	// don't rewrite it
	public virtual void BaseUpdate() {
		// DestroyMe only schedules destruction, so with no owner it returns before reading owner.
		if (owner == null) {
			DestroyMe();
			return;
		}
		transform.position = owner.transform.position;
	}
	//-----------------------
	private void Update() {
	}
	//-----------------------
	public virtual void DestroyMe() {// don't rewrite it - only if you  not gonna make all alike - used by disabling object!!!
		// owner is cleared before Destroy takes effect, so a later BaseUpdate call in the same
		// frame takes the owner == null branch.
		owner = null;
		Destroy(this.gameObject);
	}
	//-----------------------
	public virtual void ReciveSyncCustom(int flag, object[] data) {

	}
	//-----------------------
	private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
	}
	//-----------------------
	public virtual void ReciveSyncStart(Vector3 pos) {
		gameObject.SetActive(true);
		// This frees the owner's myAbility slot. Otherwise, the next ability that
		// AbilitySync.SetOwnerId assigns to the same owner would destroy this one while it is
		// running.
		if (abilitySync.atachToAvatar && owner!=null) owner.myAbility = null;
	}
	//-----------------------
	public virtual void ReciveSyncEnd(Vector3 pos, int photonID, int state) {

	}
	//-----------------------
	// add die to statistics
	public static void SendKillStats(CharAvatar avatar, int kills, int killWhoID, string usedAbilityName) {
		if (avatar != null) {
			// totalKills grows only when AbilitiesController marks the ability as a killing one. A
			// local killer also gets two task records: a plain kill and a kill with this
			// abilityID.
			int abilityID = AbilitiesController.Instance.GetAbilityID(usedAbilityName);

			if (AbilitiesController.Instance.IsAbilityKill(abilityID)) {
				avatar.charStatistic.totalKills += kills;

				if (avatar.isLocalPlayer) {
					MTaskController.Instance.AddMData(new MParameter(MTask.MParram.doKills, 1));
					MTaskController.Instance.AddMData(new MParameter(MTask.MParram.doKillsWith, 1f, abilityID));
				}
			}
		}

		// This part runs even when avatar is null. In that case the kill feed shows an empty
		// killer name.
		if (usedAbilityName != null && usedAbilityName.Length > 0) {
			CharAvatar killWho = null;
			// The victim is looked up by id among the Photon players; if the id is missing, no
			// sound, feed line or death record is produced.
			if (PhotonController.Instance.players.TryGetValue(killWhoID, out killWho)) {
				if (avatar == PhotonController.Instance.myAvatar) {
					// magick for reach allways hearing distance 
					float old = killWho.audioFxSource.maxDistance;
					killWho.audioFxSource.maxDistance *= 2;
					SoundController.Instance.SetDieAudioBy(killWho.audioFxSource, killWho.avaAudioGroup, true);
					killWho.audioFxSource.maxDistance = old;
				}

				// -1 is a bot killing, 0 - nooone killing, 1 - i'am a guilty.
				int guiltyLevel = 0;
				if (PhotonController.Instance.myAvatar == avatar)
					guiltyLevel = 1;
				else if (PhotonController.Instance.myAvatar == killWho)
					guiltyLevel = -1;

				((GameMenu)GUIController.Instance.GetMenu(AbstractMenu.MenuListID.GAME)).killingStatusPanel.AddLine(avatar == null ? string.Empty : avatar.photonLobbyData.userNameText, usedAbilityName, killWho.photonLobbyData.userNameText, guiltyLevel);
				// The death is recorded on the victim whatever the guilt level.
				killWho.charStatistic.AddDeathByAbility(usedAbilityName);
			}
		}
	}
	//-----------------------
	protected bool IsAbilityCanTrigered() {
		// apply Ability by area visibility
		Vector3 min = TapController.Instance.GetTappedPlanePos(new Vector3(0f, 0f, 0f));
		Vector3 max = TapController.Instance.GetTappedPlanePos(new Vector3(Screen.width, Screen.height));
		// True only on the client that owns the photon view, and only while the ability's x lies
		// within the visible horizontal span widened by 1 unit on each side; y is not checked.
		// With a span of 0..10, x = -0.5 passes and x = 11.2 fails.
		return abilitySync.photonView.isMine && transform.position.x + 1 >= min.x && transform.position.x - 1 <= max.x;
	}
	//----------------------- 
}
