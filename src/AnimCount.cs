/*
 * Counts a UI number from fromValue toward toValue, either easing by a growing fraction each frame
 * or stepping at a fixed rate, and shows both the value and the amount still to go. OnEnable
 * rewinds the timer and redraws at once; Update then advances the value, plays a sound while it
 * changes and fires "Hide" on the remaining-amount animator once the target is reached.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnimCount : MonoBehaviour {
	public enum SoundType {
		SOUND_TYPE_COIN,
		SOUND_TYPE_GEMS,
		SOUND_TYPE_TROPHY,
		SOUND_TYPE_LEVEL,
	};

	#region Vars
	[SerializeField]
	private Text text;
	public int fromValue;
	public int toValue;
	public int baseValue; 
	public float duration = 1.5f;
	public float minLerp = 0.1f;
	public float countDelay = 0.5f;

	public SoundType soundType;
	public int soundTreshold = 8;

	[SerializeField]
	private Text textUnCount;

	[SerializeField]
	private RuntimeAnimatorController rtimeanimcontroller;
	[SerializeField]
	private Animator unCountAnimator;

	private float time;
	private int soundCounter = 0;

	private Animator myAnimator;

	public float simpleCounter = 0;
	#endregion

	private void Awake() {
		myAnimator = gameObject.AddComponent< Animator  >();
		myAnimator.runtimeAnimatorController = rtimeanimcontroller;
		myAnimator.applyRootMotion = true;

		myAnimator.Update (0);
	}

	private void OnEnable() {
		baseValue = fromValue;

		// Offset by one frame because the Update call below adds Time.deltaTime back, leaving time
		// at exactly -countDelay; counting starts once it climbs past zero.
		time = -Time.deltaTime - countDelay;
		soundCounter = 0;

		hideCounter = false;

		myAnimator.Update (0);
		if (unCountAnimator != null) {
			unCountAnimator.ResetTrigger( "Hide" );
		}

		Update ();
	}
	
	private void OnDisable() {
		myAnimator.SetTrigger ("Hide");
	}

	private bool hideCounter = false;
	// Update is called once per frame
	void Update () {
		time += Time.deltaTime;
		float lerp = 0;
		if (time < 0) {
			hideCounter = false;
			lerp = 0;
			baseValue = fromValue;
		} else {
			// The lerp is applied to the current value, so each frame closes a share of the
			// remaining gap: with minLerp 0.1, time 0 moves 0 toward 100 up to 10, and once time
			// reaches duration Mathf.Lerp clamps the factor and lands on toValue.
			lerp = minLerp + (1 - minLerp) * (time / duration);
		}

		int oldValue = fromValue;
		if (fromValue != toValue) {
			//lerp
			if (simpleCounter == 0) {
				if (fromValue < toValue) {
					// Rounding away from the start gives at least one unit of progress per frame,
					// so the ease cannot stall short of toValue.
					fromValue = Mathf.CeilToInt (Mathf.Lerp (fromValue, toValue, lerp));
				} else {
					fromValue = Mathf.FloorToInt (Mathf.Lerp (fromValue, toValue, lerp));
				}
			} else {
				if (time > 0) {
					//move
					if (fromValue < toValue) {
						// simpleCounter is seconds per unit: 0.05 with baseValue 10 gives 30 at
						// time 1.
						fromValue = (int)Mathf.Clamp (baseValue + time / simpleCounter, 0, toValue);
					} else {
						fromValue = (int)Mathf.Clamp (baseValue - time / simpleCounter, toValue, int.MaxValue);
					}
				}
			}

			if (soundCounter ++ % soundTreshold == 0 && oldValue != fromValue) {
				switch (soundType) {
				case SoundType.SOUND_TYPE_COIN:
					Singleton<SoundController>.Instance.PlayCoinSound();
					break;
				case SoundType.SOUND_TYPE_GEMS:
					Singleton<SoundController>.Instance.PlayBonusSound(SoundController.BonusSound.GEMS);
					break;
				case SoundType.SOUND_TYPE_TROPHY:
					Singleton<SoundController>.Instance.PlayBonusSound(SoundController.BonusSound.TROPHY);
					break;
				case SoundType.SOUND_TYPE_LEVEL:
				default:
					break;
				}
			}
		} else {
			if(unCountAnimator != null && !hideCounter ) {
				hideCounter = true;
				unCountAnimator.SetTrigger ("Hide");
			}
		}
		if (textUnCount) {
			int remainingCount = toValue - fromValue;
			textUnCount.text = (remainingCount > 0 ? "+" : string.Empty) + remainingCount;
		}
		text.text = fromValue.ToString ();
	}
}
