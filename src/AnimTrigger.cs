/*
 * Plays an Animator trigger, plus an optional sound, when a collider with the configured tag
 * enters this object's 2D trigger. It fires only while layer 0 of the animator is in the state
 * whose short-name hash is taken in Start. The AudioSource is created on the first sound and
 * reused after that.
 */
using UnityEngine;

public class AnimTrigger : MonoBehaviour
{
    [SerializeField]
    private Animator trigerAnimator;
    [SerializeField]
    public AudioClip triggerSound;
    private AudioSource audioSource;
    [SerializeField]
    private string triggerOnTrigger = string.Empty;
    [SerializeField]
    private string triggerTag = string.Empty;

    private int triggerHash = -1;

	private void Start()
	{
        // The hash is computed once, so each contact compares integers instead of strings.
        triggerHash = Animator.StringToHash("Idle");
	}

	private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag(triggerTag))
        {
            // While layer 0 is in any other state, contacts are ignored, so the trigger cannot
            // fire again until the animator is back in that state.
            if (trigerAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash == triggerHash)
            {
                trigerAnimator.SetTrigger(triggerOnTrigger);
                if (triggerSound)
                {
                    if (audioSource == null)
                    {
                        audioSource = Singleton<SoundController>.Instance.CreateSceneAudio(gameObject);
                        audioSource.outputAudioMixerGroup = Singleton<SoundController>.Instance.GetObstacleSoundMixer();
                    }
                    Singleton<SoundController>.Instance.SetAudio(audioSource, triggerSound, true);
                }
            }
        }
    }
}
