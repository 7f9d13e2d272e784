/*
 * Shows a player's name, trophy count and local-player arrow, then hides the trophy display once
 * the panel's x passes 1, polling every 0.1 s. At finish it shows the trophies again with the
 * gained amount and spawns a copy of the game menu's StatFinPanel under this panel. The copy's
 * height depends on the finishing place. FixPosByParentScale stores a shift that SetFinishData
 * also subtracts, so it should run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharPanel : MonoBehaviour {

    public Vector3 baseRotation;

	[SerializeField]
	protected Text avatarNameText;
    [SerializeField]
    protected Text trophyText;

    private CanvasGroup canvasGroup;

    [SerializeField]
    protected GameObject greenArrow;
    private StatFinPanel resultsPanel;
    [SerializeField]
    private RectTransform arrowHolder;
    [SerializeField]
    protected Text trophyAdditional;
    [SerializeField]
    private Animator tropyholder;
    private float shiftByScale;
    /// <summary>
    /// Vertical offsets indexed by place; places beyond index 3 reuse the last value.
    /// </summary>
    private float[] posByPlace = new float[] { -4f, -3.5f, -3.25f, -2f };

    private void Awake()
    {
        canvasGroup = this.GetComponent<CanvasGroup>();
        
    }

    public void FixPosByParentScale(float scale)
    {
        float shiftPerScale = 0.59999996f;
        // Example: scale 1.5 gives a shift of about 0.3; scale 1 gives none.
        shiftByScale = shiftPerScale * (scale - 1f);
        RectTransform rect = this.GetComponent<RectTransform>();
        // Adds to the current position, so repeated calls accumulate.
        rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, rect.anchoredPosition.y + shiftByScale);
    }
    
	public void SetInfo(ref PhotonLobbyData lobbyData, bool isLocalPlayer)
	{
        greenArrow.SetActive(isLocalPlayer);
        SetStartData( lobbyData.trophy);
		avatarNameText.text = lobbyData.userNameText;
    }

    public void SetAlpha(float alpha)
    {
        canvasGroup.alpha = alpha;
    }


    public void SetStartData(int trophy)
    {
        arrowHolder.anchoredPosition = new Vector2(0f, 0.518f);
        tropyholder.gameObject.SetActive(true);
        tropyholder.SetTrigger("Show");
        trophyText.text = trophy.ToString();
        trophyAdditional.transform.parent.gameObject.SetActive(false);

        // CancelInvoke by name in SetRunData stops every repetition scheduled here.
        this.InvokeRepeating("SetRunData", 0.1F, 0.1F);

    }

    public void SetRunData()
    {
        // World x, checked at each 0.1 s poll.
        if (this.transform.position.x > 1)
        {
            this.CancelInvoke("SetRunData");
            tropyholder.SetTrigger("Hide");
            // Deactivation follows the Hide trigger by 0.8 s.
            this.Invoke("disableAnim", 0.8F);
        }
    }

    private void disableAnim()
    {
        arrowHolder.anchoredPosition = new Vector2(0f, 0.1f);
        tropyholder.gameObject.SetActive(false);
    }

    public void SetFinishData(int trophy, int add, int souls, int gems, int death, int kills, float timeMilis, bool isLocal, int place)
    {
        // Keeps at most one results panel when called again.
        if (resultsPanel != null)
        {
            Destroy(resultsPanel.gameObject);
        }
        tropyholder.gameObject.SetActive(true);
        tropyholder.SetTrigger("Show");

        trophyText.text = trophy.ToString();
        // Positive values get "+"; negative ones already carry "-"; zero shows "0".
        trophyAdditional.text = (add > 0 ? "+" : string.Empty) + add.ToString();
        trophyAdditional.transform.parent.gameObject.SetActive(true);
        arrowHolder.anchoredPosition = new Vector2(0f, 0.518f);

        GameMenu gameMenu = (GameMenu)Singleton<GUIController>.Instance.GetMenu(AbstractMenu.MenuListID.GAME);
        resultsPanel = Instantiate<StatFinPanel>(gameMenu.statFinPanel);
        resultsPanel.gameObject.SetActive(true);
        resultsPanel.transform.SetParent(this.transform);
        resultsPanel.transform.localScale = gameMenu.statFinPanel.transform.localScale;
        RectTransform resultsRect = resultsPanel.GetComponent<RectTransform>();
        // Example: place 1 gives -3.5 minus the scale shift; place 7 clamps to -2.
        resultsRect.anchoredPosition = new Vector2(0f, posByPlace[Mathf.Clamp(place, 0, posByPlace.Length - 1)] - shiftByScale);
        // Place is zero-based here and passed on one-based.
        resultsPanel.SetFinishData(souls, gems, death, kills, timeMilis, isLocal, place + 1);
    }
}
