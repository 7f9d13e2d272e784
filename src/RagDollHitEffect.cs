/*
 * Plays one kick sound when the ragdoll spine first hits something that is not tagged DollPart.
 */
using UnityEngine;

public class RagDollHitEffect : MonoBehaviour {
	private float baseTreshold = 0.5f;
	public CharAvatar avatar;
	private float soundTreshold;
	private float nextSoundStep = 0.75f;
	private bool isAllowedSound = true;
	private int kicksLimmit = 1;
	private int kickTimes = 0;
	private AudioSource source;

	void Awake() {
		soundTreshold = baseTreshold;
	}

	/// <summary>
	/// Each enable resets the sound state and blocks sound. Only the local player's avatar
	/// re-allows it after soundTreshold seconds.
	/// </summary>
	void OnEnable() {
		soundTreshold = baseTreshold;
		kickTimes = 0;
		isAllowedSound = false;
		if(avatar.isLocalPlayer)
			Invoke("reactivateSound", soundTreshold);

	}

	void reactivateSound() {
		isAllowedSound = true;
	}

	/// <summary>
	/// The AudioSource is created on first use.
	/// </summary>
	void playKick() {
		if(source == null) {
			source = Singleton<SoundController>.Instance.CreateSceneAudio(gameObject);
			source.playOnAwake = false;
		}
		++kickTimes;
		Singleton<SoundController>.Instance.SetKickAudioBy(source, avatar.avaAudioGroup, avatar.isLocalPlayer);
		isAllowedSound = false;
		if(avatar.isLocalPlayer)
			Invoke("reactivateSound", soundTreshold);
		// The delay grows 0.5, 1.25, 2.0 s until OnEnable resets it.
		soundTreshold += nextSoundStep;
	}

	void OnCollisionEnter2D(Collision2D coll) {
		// kicksLimmit of 1 allows at most one kick for each enable.
		if(!isAllowedSound || coll.gameObject.CompareTag("DollPart") || kickTimes >= kicksLimmit)
			return;
		playKick();
	}
}
