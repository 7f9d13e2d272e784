/*
 * Keeps references to the UI Text fields for a finish screen's souls, gems, kills, deaths and
 * level time.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharFinishInfoPanel : MonoBehaviour {
	public Text soulsText;
	public Text gemsText;
	public Text killsText;
	public Text deathsText;
	public Text levelTime;

	public void SetFinishData(int souls, int gems, int death, int kills, float levelTime) {
	}
}
