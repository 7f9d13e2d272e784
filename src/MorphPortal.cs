/*
 * Portal effect that starts at zero scale. After StartPortal it grows toward maxScale, and after
 * EndPortal it shrinks toward zero, closing 10% and 20% of the remaining gap per frame
 * respectively.
 */
using UnityEngine;

public class MorphPortal : MonoBehaviour {
	private bool isFadeIn;
	private bool isFadeOut;

	[SerializeField]
	private Vector3 maxScale = new Vector3(0.3f, 0.3f, 0.3f);
	
	void Awake() {
		transform.localScale = Vector3.zero;
	}

	public void StartPortal(){
		this.isFadeIn = true;
	}

	public void EndPortal(){
		this.isFadeOut = true;
		this.isFadeIn = false;
	}

	void Update() {
		if (this.isFadeIn) {
			transform.localScale = Vector3.Lerp(transform.localScale, maxScale, 0.1f);
		} else if (this.isFadeOut) {
			transform.localScale = Vector3.Lerp(transform.localScale, Vector3.zero, 0.2f);
		}
	}
}
