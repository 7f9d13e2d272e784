/*
 * Fills one row of the end-of-match table with place, kills, deaths and time, and styles the local
 * player's row differently from the others.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatFinPanel : MonoBehaviour
{
    [SerializeField] private Text placeNumber;
    [SerializeField] private Text placeSufix;
    [SerializeField] private Text kills;
    [SerializeField] private Text death;
    [SerializeField] private Text time;
    [SerializeField] private Image glow;
    [SerializeField] private Image plane;
    [SerializeField] private Color globalColor;
    [SerializeField] private Color localColor;
    [SerializeField] private Color globalTextColor;
    [SerializeField] private Color localTextColor;
    [SerializeField] private Text[] texts;

    public void SetFinishData(int souls, int gems, int death, int kills, float timeMilis, bool isLocal, int place)
    {
        this.kills.text = kills.ToString();
        this.death.text = death.ToString();
        placeNumber.text = place.ToString();
        // Only places 1 to 4 get a suffix; any other place, e.g. 5, shows the number with no
        // suffix.
        switch (place)
        {
            case 1: placeSufix.text = "st"; break;
            case 2: placeSufix.text = "nd"; break;
            case 3: placeSufix.text = "rd"; break;
            case 4: placeSufix.text = "th"; break;
            default: placeSufix.text = string.Empty; break;
        }
        // Shown with two decimals, e.g. 3.5 gives "3.50".
        time.text = string.Format("{0:0.00}", timeMilis);
        if (isLocal)
        {
            // Multiplies the current scale, so each local call grows the row by a further 1.2
            // (twice gives 1.44); the other branch leaves scale as it is.
            transform.localScale *= 1.2f;

            plane.color = localColor;
            glow.gameObject.SetActive(true);
            foreach (Text text in texts)
            {
                text.color = localTextColor;
            }
        }
        else
        {
            plane.color = globalColor;
            glow.gameObject.SetActive(false);
            foreach (Text text in texts)
            {
                text.color = globalTextColor;
            }
        }
    }
}
