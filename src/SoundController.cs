/*
 * Scene-wide audio singleton. AfterInitInstance builds lookup maps from the serialized arrays. The
 * Set...By methods pick a random clip from a group and play it through SetAudio, with non-forced
 * calls throttled per clip array through sortedLimitsGroups, whose expired entries Update removes
 * each frame. Coin and pickup sounds cycle through fixed AudioSource pools, and coin pitch rises
 * along a chain of quickly collected coins. Music and sound switches set exposed mixer parameters
 * and persist in PlayerPrefs.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Audio;
using Random=UnityEngine.Random;
using System;

public class SoundController : Singleton<SoundController> {

    public enum AudioGroupType
    {
        GROUP_MALE,
        GROUP_FEMALE,
        GROUP_ANIMAL
    };
    public enum BonusSound
    {
        BIG_COIN,
        ABILITY,
        GEMS,
        TROPHY,
        PICK_TRAIL
    }

    /// <summary>
    /// Voice set per character type, looked up through avaAudioGroupsMap; jumps serves a first jump
    /// and doubleJumps any later one.
    /// </summary>
    [Serializable]
    public struct AvaAudioGroup
    {
        public AudioGroupType type;
        public AudioClip[] jumps;
        public AudioClip[] doubleJumps;
        public AudioClip[] die;
        public AudioClip[] kick;
    }

    [Serializable]
    public struct HitObstacleSound
    {
        /// <summary>
        /// Every listed name maps to the same hitSound array, so those obstacles share one throttle
        /// entry.
        /// </summary>
        public string[] obstacleNames;
		public AudioClip[] hitSound;
    }

	[Serializable]
	public class CoinChainSoundData
	{
		/// <summary>
		/// Maximum gap in seconds between two coins for the second one to continue the pitch chain.
		/// </summary>
		public float coinMaxChainTimeTreshold = 0.2f;
		public float coinVolumeStep = 0.03f;
		/// <summary>
		/// Pitch added per chained coin; coinPitchMax caps the added amount, not the total pitch.
		/// </summary>
		public float coinPitchStep = 0.03f;
		public float coinStartVolume = 1f;
		public float coinVolumeMin = 0.2f;
		public float coinPitchMax = 1.5f;
	}

	[Serializable]
    public struct AbilitySound
    {
        public string name;
        public AudioClip[] shootSound;
		public AudioClip[] runSound;
		public AudioClip[] endSound;
		public AudioClip[] bonusSound;
    }

	[Serializable]
	public struct SoundVolume {
		public string name;
		public float volume;
	}

    [SerializeField]AvaAudioGroup[] audioAvaGroups;
    [SerializeField]HitObstacleSound[] hitSounds;
    [SerializeField]AbilitySound[] abilitySounds;
    [SerializeField]AudioClip[] resurectSounds;
    [SerializeField]AudioClip[] hitGrounSounds;
    [SerializeField]AudioClip[] stepsSounds;
    [SerializeField]AudioMixerGroup mainGroup;
    [SerializeField]AudioMixerGroup musicGroup;
    [SerializeField]AudioMixerGroup soundGroup;
    [SerializeField]AudioMixerGroup soundNetworkGroup;
    [SerializeField]AudioSource sceneSoundSetting;
	/// <summary>
	/// Per-clip-name volume multipliers, applied in SetAudio after the base volume is chosen.
	/// </summary>
	[SerializeField]SoundVolume[] soundVolume;
	/// <summary>
	/// Round-robin pools: each call takes the next source, so up to Length sounds can overlap
	/// before one is cut off.
	/// </summary>
	[SerializeField]AudioSource[] coinsSource;
	[SerializeField]AudioSource[] picksSource;
	[SerializeField]AudioClip[] coinsClip;
	[SerializeField]AudioClip[] picksClip;
	public AudioClip climb;
	public AudioClip liana;

	/// <summary>
	/// Game time accumulated in Update since the last chain reset; coinLastChainTime holds its
	/// value at the previous coin.
	/// </summary>
	float coinChainTime;
	float coinLastChainTime;
	int coinChainId;
	[SerializeField] CoinChainSoundData coinChainSoundData;
	int coinIter = 0;
	int pickIter = 0;

    Dictionary<string, AudioClip[]> hitSoundsMap = new Dictionary<string, AudioClip[]>();
    Dictionary<string, AbilitySound> abilitySoundMap = new Dictionary<string, AbilitySound>();
    Dictionary<AudioGroupType, AvaAudioGroup> avaAudioGroupsMap = new Dictionary<AudioGroupType, AvaAudioGroup>();
	Dictionary<string, float> soundsPower = new Dictionary<string, float>();
    [SerializeField]float soundTreshold = 0.3f;
    [SerializeField]float networkVolume = 0.6f;

    /// <summary>
    /// Throttle table keyed by clip array reference with a realtime expiry; arrays with equal
    /// contents but different instances throttle separately.
    /// </summary>
    Dictionary<AudioClip[], float> sortedLimitsGroups = new Dictionary<AudioClip[], float>();
    /// <summary>
    /// Expired keys are gathered here and removed after the loop, since removing entries while
    /// enumerating the dictionary would throw.
    /// </summary>
    List<AudioClip[]> tmpTrash = new List<AudioClip[]>(20);

    /// <summary>
    /// Dictionary.Add throws on a duplicate key, so a repeated obstacle name, group type, ability
    /// name or volume name in the serialized data stops the remaining maps from being built.
    /// </summary>
    public override void AfterInitInstance()
    {
        foreach(HitObstacleSound sound in hitSounds)
        {
            foreach(string obstacleName in sound.obstacleNames){
                hitSoundsMap.Add(obstacleName, sound.hitSound);
            }
        }
        foreach(AvaAudioGroup avaGrp in audioAvaGroups)
        {
            avaAudioGroupsMap.Add(avaGrp.type, avaGrp);
        }
        foreach(AbilitySound absound in abilitySounds)
        {
            abilitySoundMap.Add(absound.name, absound);
        }
		foreach (SoundVolume sound in soundVolume) 
		{
			soundsPower.Add(sound.name, sound.volume);
		}
    }
    void Awake()
    {
       InitInstance();
    }

	// Use this for initialization
	void Start () 
	{
		// A missing pref defaults to on; off is stored as -1, so any stored value other than 1
		// reads as off.
		SetMusic(PlayerPrefs.GetInt("volume_m", 1) == 1);
		SetSounds(PlayerPrefs.GetInt("volume_s", 1) == 1);
	}

	#region Ava Sounds Management
	public void SetMusic(bool isOn)
	{
		// 0 dB leaves the group at unity gain and -80 dB silences it.
		musicGroup.audioMixer.SetFloat("volume_m", isOn ? 0 : -80);
		PlayerPrefs.SetInt("volume_m", isOn ? 1 : -1);
	}
	public void SetSounds(bool isOn)
	{
		soundGroup.audioMixer.SetFloat("volume_s", isOn ? 0 : -80);
		// The network group is switched together with local sounds.
		soundNetworkGroup.audioMixer.SetFloat("volume_sn", isOn ? 0 : -80);
		PlayerPrefs.SetInt("volume_s", isOn ? 1 : -1);
	}

	public bool isMusic()
	{
		float outM = 0f; 
		musicGroup.audioMixer.GetFloat("volume_m", out outM);
		// Reads the state back from the mixer: 0 gives true and -80 gives false.
		return outM >= 0;
	}
	public bool isSounds()
	{
		float outS = 0f;
		soundGroup.audioMixer.GetFloat ("volume_s", out outS);

		return outS >= 0;
	}
		
	public void Mute()
	{
	}
	public void UnMute()
	{
	}
	#endregion


	public AvaAudioGroup GetAvaAudioGroup(AudioGroupType type)
    {
        // The indexer throws KeyNotFoundException for a type absent from audioAvaGroups.
        return avaAudioGroupsMap[type];
    }
    /// <summary>
    /// Copies 3D falloff and blend settings from the template source and routes output through
    /// soundGroup.
    /// </summary>
    public void SetSceneAudioSetting(AudioSource source)
    {
        source.rolloffMode = this.sceneSoundSetting.rolloffMode;
        source.minDistance = this.sceneSoundSetting.minDistance;
        source.maxDistance = this.sceneSoundSetting.maxDistance;
        source.spatialBlend = this.sceneSoundSetting.spatialBlend;
        source.reverbZoneMix = this.sceneSoundSetting.reverbZoneMix;
        source.outputAudioMixerGroup = soundGroup;
    }
    public AudioSource CreateSceneAudio(GameObject holder)
    {
        AudioSource source = holder.AddComponent<AudioSource>();
        SetSceneAudioSetting(source);
        return source;
    }
    /// <summary>
    /// forceGet selects local playback at full volume on soundGroup; otherwise the clip plays at
    /// networkVolume on the quieter network group. A clip listed in soundVolume is scaled by its entry.
    /// </summary>
    public void SetAudio(AudioSource audioSource, AudioClip clip, bool forceGet)
    {
        audioSource.clip = clip;
        if (forceGet)
        {
            audioSource.volume = 1f;
            audioSource.outputAudioMixerGroup = soundGroup;
        }
        else
        {
            audioSource.volume = networkVolume;
            audioSource.outputAudioMixerGroup = soundNetworkGroup;
        }
		float mod = audioSource.volume;
		// The lookup uses the clip name; with networkVolume 0.6 and an entry of 0.5, the final
		// volume is 0.3.
		if  (soundsPower.TryGetValue (audioSource.clip.name, out mod)) {
			audioSource.volume *= mod;
		}
        audioSource.Play();
    }	

    /// <summary>
    /// jumpCount 0 uses jumps and any other value uses doubleJumps. A non-forced call is dropped
    /// while the group is in sortedLimitsGroups, and a forced one always plays and renews the
    /// expiry. With soundTreshold 0.3, a call at 10.0 s plays and sets the expiry to 10.3, a
    /// non-forced call at 10.1 is dropped, and one made after Update removes the entry plays.
    /// </summary>
    public void SetJumpBy(AudioSource audioSource, AvaAudioGroup avaAudioGroup, int jumpCount, bool forceGet)
    {
        AudioClip[] clips = jumpCount == 0 ? avaAudioGroup.jumps : avaAudioGroup.doubleJumps;
        if(forceGet ||!sortedLimitsGroups.ContainsKey(clips))
        {
            sortedLimitsGroups[clips] = Time.realtimeSinceStartup + soundTreshold;
            AudioClip clip = clips[Random.Range(0, clips.Length)];
            if(clip != null)
            {
                SetAudio(audioSource, clip, forceGet);
            }
        }
    }
    public void SetResurectBy(AudioSource audioSource, AvaAudioGroup avaAudioGroup, bool forceGet)
    {
        // Only forced calls play; a non-forced call does nothing.
        if(forceGet)
        {
            sortedLimitsGroups[resurectSounds] = Time.realtimeSinceStartup + soundTreshold;
            AudioClip clip = resurectSounds[Random.Range(0, resurectSounds.Length)];
            if (clip != null)
            {
                SetAudio(audioSource, clip, forceGet);
            }
        }
    }
    public void SetOntoGroundBy(AudioSource audioSource, AvaAudioGroup avaAudioGroup, bool forceGet)
    {
        // Landing and step sounds play only when forced and skip the throttle table.
        if (forceGet)
        {
            AudioClip clip = hitGrounSounds[Random.Range(0, hitGrounSounds.Length)];
            if (clip != null)
            {
                SetAudio(audioSource, clip, forceGet);
            }
        }
    }
    public void SetRunBy(AudioSource audioSource, AvaAudioGroup avaAudioGroup, bool forceGet)
    {
        if (forceGet)
        {
            AudioClip clip = stepsSounds[Random.Range(0, stepsSounds.Length)];
            if (clip != null)
            {
                SetAudio(audioSource, clip, forceGet);
            }
        }
    }
    public void SetKickAudioBy(AudioSource audioSource, AvaAudioGroup avaAudioGroup, bool forceGet)
    {
        // Kick and die sounds use the same per-array throttle as jumps.
        if (forceGet || !sortedLimitsGroups.ContainsKey(avaAudioGroup.kick))
        {
            sortedLimitsGroups[avaAudioGroup.kick] = Time.realtimeSinceStartup + soundTreshold;
            AudioClip clip = avaAudioGroup.kick[Random.Range(0, avaAudioGroup.kick.Length)];
            if(clip != null)
            {
                SetAudio(audioSource, clip, forceGet);
            }
        }
    }
    public void SetDieAudioBy(AudioSource audioSource, AvaAudioGroup avaAudioGroup, bool forceGet)
    {
        if (forceGet || !sortedLimitsGroups.ContainsKey(avaAudioGroup.die))
        {
            sortedLimitsGroups[avaAudioGroup.die] = Time.realtimeSinceStartup + soundTreshold;
            AudioClip clip = avaAudioGroup.die[Random.Range(0, avaAudioGroup.die.Length)];
            if(clip != null)
            {
                SetAudio(audioSource, clip, forceGet);
            }
        }
    }
    public void SetHitAudioBy(AudioSource audioSource, string obstacleName, bool forceGet)
    {
        // A missing or destroyed source returns before the lookup; an unknown obstacle name makes
        // the indexer throw.
        if (!audioSource) return;
        AudioClip[] hitClips = hitSoundsMap[obstacleName];
        if (forceGet || !sortedLimitsGroups.ContainsKey(hitClips))
        {
            sortedLimitsGroups[hitClips] = Time.realtimeSinceStartup + soundTreshold;
            AudioClip clip = hitClips[Random.Range(0, hitClips.Length)];
            if(clip != null)
            {
                SetAudio(audioSource, clip, forceGet);
            }
        }
    }

    /// <summary>
    /// type selects 0 shoot, 1 run, 2 end or 3 bonus clips, and any other value plays nothing. An
    /// unknown ability name makes the indexer throw.
    /// </summary>
    public void SetAbilityAudioBy(AudioSource audioSource, string ability, int type, bool forceGet)
    {
        AbilitySound absound = abilitySoundMap[ability];
        AudioClip[] clips = null;
        bool accepted = false;
        AudioClip res = null;
        switch(type)
        {
            case 0:
                clips = absound.shootSound;
                // An empty clip array is never accepted, so nothing is indexed and nothing plays.
                accepted = (forceGet || !sortedLimitsGroups.ContainsKey(clips)) && clips.Length > 0;
                if (accepted)
                {
                    res = clips[Random.Range(0, clips.Length)];
                    audioSource.loop = false;
                    sortedLimitsGroups[clips] = Time.realtimeSinceStartup + soundTreshold;
                }
                break;
            case 1:
                clips = absound.runSound;
                accepted = (forceGet || !sortedLimitsGroups.ContainsKey(clips)) && clips.Length > 0;
                if (accepted)
                {
                    res = clips[Random.Range(0, clips.Length)];
                    // Run clips loop until the source is stopped elsewhere; the other types set
                    // loop to false, so a source reused after a run sound plays only once.
                    audioSource.loop = true;
                    sortedLimitsGroups[clips] = Time.realtimeSinceStartup + soundTreshold;
                }
                break;
            case 2:
                clips = absound.endSound;
                accepted = (forceGet || !sortedLimitsGroups.ContainsKey(clips)) && clips.Length > 0;
                if (accepted)
                {
                    res = clips[Random.Range(0, clips.Length)];
                    audioSource.loop = false;
                    sortedLimitsGroups[clips] = Time.realtimeSinceStartup + soundTreshold;
                }
                break;
            case 3:
                clips = absound.bonusSound;
                accepted = (forceGet || !sortedLimitsGroups.ContainsKey(clips)) && clips.Length > 0;
                if (accepted)
                {
                    res = clips[Random.Range(0, clips.Length)];
                    audioSource.loop = false;
                    sortedLimitsGroups[clips] = Time.realtimeSinceStartup + soundTreshold;
                }
                break;
            default:
                break;
        }
        if(accepted)
        {
            SetAudio(audioSource, res, forceGet);
        }
    }
    public AudioMixerGroup GetObstacleSoundMixer() { return soundGroup; }
    public AudioMixerGroup GetCharacterSoundMixer() { return soundGroup; }
	public void ClearCoinChain()
	{
		// Zeroing both times restarts the gap measurement from this moment, and resetting the id
		// returns the pitch to 1.
		coinChainTime = 0;
		coinLastChainTime = 0;
		coinChainId = 0;
	}
	public void PlayCoinSoundNoPitch(float pitch, float volume)
	{
		// Plays the next pooled coin source with the given pitch and volume, leaving the chain
		// state untouched.
		var source = coinsSource [(coinIter++) % coinsSource.Length];
		source.clip = coinsClip [Random.Range (0, coinsClip.Length)];
		source.pitch = pitch;
		source.volume = volume;
		source.Stop ();
		source.Play ();
	}
	public void PlayGemsSoundNoPitch(float pitch, float volume)
	{
		var source = picksSource [(pickIter++) % picksSource.Length];
		// picksClip is indexed by BonusSound order, so GEMS reads element 2 and the array must
		// list its clips in enum order.
		source.clip = picksClip [(int)BonusSound.GEMS];
		source.pitch = pitch;
		source.volume = volume;
		source.Stop ();
		source.Play ();
	}
	public void PlayCoinSound()
	{
		// dt is the game time since the previous coin. With the defaults, coins 0.1 s apart give
		// ids 0, 1, 2 and pitches 1, 1.03, 1.06; the pitch stops rising at 2.5 from id 50, and a
		// gap over 0.2 s resets it to 1.
		var dt = coinChainTime - coinLastChainTime;
		coinLastChainTime = coinChainTime;
		if (dt > coinChainSoundData.coinMaxChainTimeTreshold) {
			ClearCoinChain ();
		} else {
			coinChainId++;
		}

		var source = coinsSource [(coinIter++) % coinsSource.Length];
		source.clip = coinsClip [Random.Range (0, coinsClip.Length)];
		source.pitch = 1f + Mathf.Min (coinChainId * coinChainSoundData.coinPitchStep, coinChainSoundData.coinPitchMax);
		// Volume is picked at random between coinVolumeMin and coinStartVolume, which is 0.2 to 1
		// by default.
		source.volume = Random.Range(coinChainSoundData.coinVolumeMin, coinChainSoundData.coinStartVolume) ;
		source.Stop ();
		source.Play ();
	}
	/// <summary>
	/// Pitch and volume are not set here, so values left on the pooled source by
	/// PlayGemsSoundNoPitch carry over.
	/// </summary>
	public void PlayBonusSound(BonusSound type)
	{
		var source = picksSource [(pickIter++) % picksSource.Length];
		source.clip = picksClip[(int)type];
		source.Stop ();
		source.Play ();
	}

	void Update()
	{
		// Chain time uses scaled deltaTime, while throttle expiries use realtimeSinceStartup and
		// keep running regardless of timeScale.
		coinChainTime += Time.deltaTime;
        var curtime = Time.realtimeSinceStartup;
        foreach(var limit in sortedLimitsGroups)
        {
            if(limit.Value <= curtime)
            {
                tmpTrash.Add(limit.Key);
            }
        }
        for(int i=0; i<tmpTrash.Count; i++)
        {
            sortedLimitsGroups.Remove(tmpTrash[i]);
        }
        tmpTrash.Clear();
	}
}
