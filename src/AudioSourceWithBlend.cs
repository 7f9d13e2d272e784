/*
 * Crossfades between two looping AudioSources on one mixer group. PlayNextSound starts a clip on
 * otherSource, and Update ramps mainSource down and otherSource up. Once mainSource is nearly
 * silent, the references swap so that mainSource names the new clip. A positive duration makes
 * Update call FadeOut after that many seconds. Update runs only while enabled is set, which each
 * entry point switches on and each finished fade switches off.
 */
using UnityEngine;
using UnityEngine.Audio;
public class AudioSourceWithBlend : MonoBehaviour
{
	public bool isSoundPlayed
	{
		get
		{
			// A source whose clip is still at time zero counts as playing, which covers one
			// waiting out a PlayDelayed delay.
			return (mainSource.clip != null && (mainSource.time <= 0f || mainSource.isPlaying)) || (otherSource.clip != null && (otherSource.time <= 0f || otherSource.isPlaying));
		}
	}
	private void Awake()
	{
		mainSource.loop = true;
		otherSource.loop = true;
		mainSource.outputAudioMixerGroup = this.outPutMixer;
		otherSource.outputAudioMixerGroup = this.outPutMixer;
	}
	public void StopAudio()
	{
		cacheDelay = 0f;
		enabled = false;
		otherSource.Stop();
		mainSource.Stop();
	}
	public void FadeOut(float fadeOutBlend = -1)
	{
		// A positive argument overrides the fade-out rate; otherwise the blend stored by the last
		// PlayNextSound is used.
		if (fadeOutBlend > 0f)
		{
			blendFix = blendFactor * fadeOutBlend;
		}
		else
		{
			blendFix = blendFactor * blendOut;
		}
		enabled = true;
		cacheDelay = 0f;
		isFadeOut = true;
	}
	public void PlayNextSound(AudioClip nextSound, float delay, bool isLoop, float blend = 1f, float blendIn = 1f, float duration = 0f)
	{
		this.duration = duration;
		playTime = 0f;
		isFadeOut = false;
		if (blend >= 0f)
		{
			// If mainSource is stopped, the volumes are reset so otherSource fades in from zero;
			// otherwise a running crossfade continues from its current levels.
			if (!mainSource.isPlaying)
			{
				mainSource.volume = maxVolume;
				otherSource.volume = 0f;
			}
			otherSource.clip = nextSound;
			otherSource.loop = isLoop;
			otherSource.PlayDelayed(delay);
			cacheDelay = delay;
			enabled = true;
		}
		else
		{
			mainSource.clip = nextSound;
			mainSource.loop = isLoop;
			// Full volume, as a completed fade-out leaves mainSource at zero.
			mainSource.volume = maxVolume;
			mainSource.PlayDelayed(delay);
			enabled = true;
		}
		// A blend that is not positive fades out at the default rate; a negative one only selects the direct swap.
		blendOut = blend > 0f ? blend : 1f;
		blendFix = blendFactor * blendIn;
	}
	public void SetPointerOnTimeLine(float timePoint)
	{
		otherSource.time = Mathf.Min(otherSource.clip.length - 0.001f, timePoint);
	}
	private void Update()
	{
		if (duration > 0f)
		{
			playTime += Time.deltaTime;
			if (playTime >= duration)
			{
				// Setting duration to -1 makes the timer call FadeOut only once.
				duration = -1f;
				playTime = 0f;
				FadeOut();
			}
		}
		if (isFadeOut)
		{
			mainSource.volume = Mathf.Lerp(mainSource.volume, 0f, blendFix * Time.deltaTime * 60f);
			otherSource.volume = Mathf.Lerp(otherSource.volume, 0f, blendFix * Time.deltaTime * 60f);
			if (mainSource.volume <= 0.05f && otherSource.volume <= 0.05f)
			{
				mainSource.volume = 0f;
				otherSource.volume = 0f;
				isFadeOut = false;
				mainSource.Stop();
				otherSource.Stop();
				// Once both sources are near silence, otherSource's clip, time and loop move to
				// mainSource and otherSource is cleared.
				mainSource.clip = otherSource.clip;
				mainSource.time = otherSource.time;
				mainSource.loop = otherSource.loop;
				otherSource.clip = null;
				enabled = false;
			}
		}
		else if (otherSource != null && otherSource.clip != null)
		{
			cacheDelay -= Time.deltaTime;
			if (cacheDelay < 0f)
			{
				cacheDelay = 0f;
			}
			// The Lerp weight is blendFix scaled to 60 fps. With blendFactor 0.15 and blendIn 1 it
			// is 0.15 per frame, so volume goes 1, 0.85, 0.72 and passes 0.075 after about 16
			// frames.
			mainSource.volume = Mathf.Lerp(mainSource.volume, 0f, blendFix * Time.deltaTime * 60f);
			otherSource.volume = Mathf.Lerp(otherSource.volume, maxVolume, blendFix * Time.deltaTime * 60f);
			if (mainSource.volume <= 0.075f)
			{
				// After the swap, Update stays enabled only if a timed FadeOut is still pending.
				AudioSource fadedSource = mainSource;
				mainSource = otherSource;
				otherSource = fadedSource;
				mainSource.volume = maxVolume;
				otherSource.volume = 0f;
				otherSource.Stop();
				otherSource.clip = null;
				enabled = (duration > 0f);
			}
		}
	}
	[SerializeField]
	public AudioSource mainSource;
	[SerializeField]
	public AudioSource otherSource;
	[SerializeField]
	private AudioMixerGroup outPutMixer;
	public float blendFactor = 0.15f;
	private float cacheDelay;
	private bool isFadeOut;
	private float blendOut = 1f;
	private float blendFix;
	private float maxVolume = 1f;
	private float playTime;
	private float duration;
}
