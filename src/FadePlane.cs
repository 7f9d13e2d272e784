/*
 * Fades a plane of fadeColor on a SpriteRenderer, or else a UI Image, from clear to opaque (fade
 * in) or from opaque to clear (fade out) over fadeDuration seconds, advanced each frame in Update.
 * Each fade call stores one callback and resets time and fadeState, and Update runs that callback
 * once the blend reaches 1. A fade-in can disable the current EventSystem to block input, and the
 * end of any fade enables it again. A finished fade-out deactivates the object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class FadePlane : MonoBehaviour {
	
	public delegate void FadeCallback ();
	
	[SerializeField] float fadeDuration = 0.3f;
	[SerializeField] Color fadeColor;
	[SerializeField] bool isEventSystemBlocking = true;

	[SerializeField] float fadeAlphaFactor = 1;
	
	FadeCallback fadeCallback;

	float time;
	SpriteRenderer spriteRenderer;
	Image imageRenderer;

	//-1 fading out; 0 fadeout; 1 fadein
	int fadeState;
	bool isFadeInOut = false; 

	EventSystem currentEventSystem;
	
	void Awake() {
		spriteRenderer = GetComponent<SpriteRenderer> ();
		imageRenderer = GetComponent<Image> ();
	}
	
	public void FadeIn(FadeCallback fadeCallback = null) {
		CancelInvoke ();
		if (isEventSystemBlocking) {
			currentEventSystem = EventSystem.current;
			if (currentEventSystem != null)
				currentEventSystem.enabled = false;
		}

		if (this.fadeCallback != null)
			Debug.LogError ("Call FadeIn, but fadeCallback not called yet");

		this.fadeCallback = fadeCallback;

		gameObject.SetActive (true);
		time = 0;
		fadeState = 1;
		isFadeInOut = false;

		UseBlendFactor(0);
		
	}

	public void FadeInInstantly() {
		// Ends a running fade at once: input comes back and its callback is called.
		if (isEventSystemBlocking && currentEventSystem != null)
			currentEventSystem.enabled = true;
		FadeCallback fadeCallbackBuffer = fadeCallback;
		fadeCallback = null;
		
		gameObject.SetActive (true);
		fadeState = 1;
		// fadeState is set to 1 first so UseBlendFactor(1) gives full alpha, then set to 0 so
		// Update stops advancing.
		UseBlendFactor (1);
		
		time = 0;
		fadeState = 0;
		isFadeInOut = false;

		if (fadeCallbackBuffer != null)
			fadeCallbackBuffer();
	}

	public void FadeOut() {
		FadeOut (null);
	}
	
	public void FadeOut(FadeCallback fadeCallback) {
		CancelInvoke ();

		if (this.fadeCallback != null)
			Debug.LogError ("Call FadeIn, but fadeCallback not called yet");

		this.fadeCallback = fadeCallback;
		
		gameObject.SetActive(true);
		time = 0;
		fadeState = -1;
		isFadeInOut = false;

		UseBlendFactor(0);
	}

	public void FadeInOut(FadeCallback fadeCallback = null) {
		FadeIn (fadeCallback);
		isFadeInOut = true;
	}

	/// <summary>
	/// Cancels earlier pending invokes and schedules FadeOut after delay seconds; any later fade
	/// call cancels it through CancelInvoke.
	/// </summary>
	public void FadeOutDelayed(float delay) {
		CancelInvoke ();
		Invoke ("FadeOut", delay);
	}

	void UseBlendFactor(float factor) {
		if (spriteRenderer != null)
		{
			// During a fade-in the factor maps straight to alpha, and in other states it is
			// inverted; with fadeAlphaFactor 0.8 and factor 0.25, a fade-in gives 0.2 and a
			// fade-out gives 0.6.
			spriteRenderer.material.color = new Color(fadeColor.r, fadeColor.g, fadeColor.b, fadeAlphaFactor * (fadeState > 0 ? factor : (1 - factor)));
		}
		else if (imageRenderer != null)
		{
			imageRenderer.color = new Color(fadeColor.r, fadeColor.g, fadeColor.b, fadeAlphaFactor * (fadeState > 0 ? factor : (1 - factor)));
		}
	}

	void Update() {
		if (fadeState == 0) {
			return;
		}
		time += Time.deltaTime;
		
		float blendFactor = time / fadeDuration;
		if (blendFactor >= 1) {
			blendFactor = 1;
		}
		UseBlendFactor(blendFactor);
		
		if (blendFactor == 1) { //time has come
			if (isEventSystemBlocking && currentEventSystem != null)
				currentEventSystem.enabled = true;

			FadeCallback fadeCallbackBuffer = fadeCallback;
			// Cleared before FadeOut runs so its pending-callback check stays quiet; the callback
			// then fires after the chained fade-out has started.
			fadeCallback = null;
			
			if (isFadeInOut) {
				isFadeInOut = false;
				fadeState = 0;
				FadeOut(null);
			}
			else if (fadeState == -1) {
				fadeState = 0;
				gameObject.SetActive(false);
			}


			if (fadeCallbackBuffer != null) {
				fadeCallbackBuffer();
			}
		}


	}
}
