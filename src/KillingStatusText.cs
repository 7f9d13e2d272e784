/*
 * Represents one kill-feed line. Set lays out shooter, icon, arrow and victim right to left from
 * the victim text's measured width, then Update fades the line in and eases it toward the
 * anchoredY target the panel assigns. After 4 seconds, or earlier if the panel sets wasRemove, it
 * fades out and drifts 12 units below its target. Once lifeTime passes 5.55 s, it asks kPanel to
 * remove it.
 */
using UnityEngine;
using UnityEngine.UI;

public class KillingStatusText : MonoBehaviour
{
	public KillingStatusPanel kPanel;
	public float anchoredY;
	[HideInInspector]
	public RectTransform myRectTransform;
	public Text shooter;
	public Text who;
	public Image killIco;
	public Image arrowIco;
	public Image plane;
	public Color[] statusColors;
	private CanvasGroup canvasGroup;
	private float lifeTime = 0;
	public bool wasRemove;

	void Awake()
	{
		myRectTransform = GetComponent<RectTransform>();
		canvasGroup = GetComponent<CanvasGroup>();
	}

	public void Set(Sprite ico, string shooterStr, string whoStr, int killStatus, float startAt)
	{
		killIco.sprite = ico;
		killIco.gameObject.SetActive(ico != null);
		shooter.text = shooterStr;
		who.text = whoStr;
		// killStatus is offset by one, so -1 selects the first colour, and statusColors needs
		// killStatus + 2 entries.
		plane.color = statusColors[killStatus + 1];

		float arrowIcoWidth = arrowIco.rectTransform.sizeDelta.x;
		who.rectTransform.anchoredPosition = new Vector2(-15, who.rectTransform.anchoredPosition.y);
		bool measured = false;
		// Lays out right to left with 5-unit gaps: victim text at x -15, the arrow left of its
		// measured width, the kill icon left of the arrow, and the shooter left of the scaled
		// icon. Example: a victim width of 100 gives whoW 115 and puts the arrow at -120.
		float whoW = Utils.GetWidth(who, out measured) - who.rectTransform.anchoredPosition.x;
		float killIcoW = killIco.rectTransform.sizeDelta.x * killIco.rectTransform.localScale.x;
		arrowIco.rectTransform.anchoredPosition = new Vector2(-whoW - 5, arrowIco.rectTransform.anchoredPosition.y);
		killIco.rectTransform.anchoredPosition = new Vector2(arrowIco.rectTransform.anchoredPosition.x - arrowIcoWidth - 5, killIco.rectTransform.anchoredPosition.y);
		shooter.rectTransform.anchoredPosition = new Vector2(killIco.rectTransform.anchoredPosition.x - killIcoW - 5, shooter.rectTransform.anchoredPosition.y);

		// Resetting alpha, lifeTime and wasRemove lets a pooled line be reused. It starts
		// invisible at startAt.
		canvasGroup.alpha = 0;
		myRectTransform.anchoredPosition = new Vector2(myRectTransform.anchoredPosition.x, startAt);
		lifeTime = 0;
		wasRemove = false;
	}

	void Update()
	{
		lifeTime += Time.deltaTime;
		if (wasRemove)
		{
			if (lifeTime > 5.55f)
			{
				// The panel returns this line to the pool and restacks the others.
				kPanel.Remove(this);
				wasRemove = true;

			}
			canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 0, 0.225f);
			myRectTransform.anchoredPosition = Vector2.Lerp(myRectTransform.anchoredPosition, new Vector2(0, anchoredY - 12), 0.1f);
		}
		else
		{
			if (lifeTime > 4f)
			{
				wasRemove = true;

			}
			canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 1, 0.15f);
			myRectTransform.anchoredPosition = Vector2.Lerp(myRectTransform.anchoredPosition, new Vector2(0, anchoredY), 0.1f);
		}
	}
}
