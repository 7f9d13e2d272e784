/*
 * Shows a bar whose fill width is the clamped progress times the background's width, and hides the
 * whole object when progress is zero.
 */
using UnityEngine;
using UnityEngine.UI;


public class LoadingBar : MonoBehaviour {

	[SerializeField]
	private RectTransform progressBar;
	[SerializeField]
	private RectTransform backGround;

	private float _progress;

	public void SetProgress(float progress)
	{	
		_progress = Mathf.Clamp01(progress);

		// Zero, including negative input after clamping, hides the bar. Example: progress 0.25 on
		// a 400-wide background gives a 100-wide fill.
		if (_progress == 0)
		{
			gameObject.SetActive(false);
		}
		else
		{
			gameObject.SetActive(true);

			float fullWidth = backGround.sizeDelta.x;
			progressBar.sizeDelta = new Vector2(fullWidth * _progress,progressBar.sizeDelta.y);
		}
	}
}
