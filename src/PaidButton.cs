/*
 * Drives a shop item's buy or equip button. Set reads an AvatarController.ShopInfo and an
 * availability value, then fills in the label, price icons, sale label, warning panel and per-part
 * status bars. Set finishes with FitPaidIco, which lays out each price icon to the left of its
 * label using measured text widths. When a width cannot be measured yet, icoSetted is cleared and
 * Update re-places the icon every frame; the sale strikeout is retried the same way. Every frame,
 * FixPaidName also keeps the item name above the main menu's preview character, easing its height
 * toward a point above the mesh or hat.
 */
using UnityEngine;
using UnityEngine.UI;

public class PaidButton : MonoBehaviour
{

    [SerializeField]
    Text paidBtnText;

    [SerializeField]
    public Text paidName;

    [SerializeField]
    Image paidType;

    [SerializeField]
    Text paidBtnText2;

    [SerializeField]
    Image paidType2;

    [SerializeField]
    private Button paidBtn;

    [SerializeField]
    private Color gemsColor;

    [SerializeField]
    private Color soulColor;

    [SerializeField]
    private Color normalColor;

    [SerializeField]
    private Color lockColor;

    [SerializeField]
    private GameObject warningPanel;

    [SerializeField]
    private Text warningText;

    [SerializeField]
    private Image warningImage;

    [SerializeField]
    private Sprite awailable;

    [SerializeField]
    private Sprite locked;

    [SerializeField]
    private PaidStatusBar[] statuses;

    [SerializeField]
    GameObject statusHolder;

    [SerializeField]
    private Text salePrice;

    [SerializeField]
    private Image saleStrikeout;

	/// <summary>
	/// These three properties hold the last arguments passed to Set. Anyone can read them, but only
	/// this class or a subclass writes them.
	/// </summary>
	public MainMenu.Unavailability unavailable { get; protected set; }
	public int unavailableData { get; protected set; }
	public AvatarController.ShopInfo shopInfo { get; protected set; }

    /// <summary>
    /// Label x read from the scene layout in Awake. Set restores it for priced items after the
    /// EQUIP path has moved the label to x = 0.
    /// </summary>
    float defaultPos;

    [SerializeField]
    float paidNameShift = 1;
    #region Unity_methods

    private void Awake()
    {
        defaultPos = paidBtnText.rectTransform.anchoredPosition.x;
    }

    /// <summary>
    /// Starts true so Update places no icon until FitPaidIco reports that a text width could not be
    /// measured yet.
    /// </summary>
    bool icoSetted = true;
    /// <summary>
    /// Works the same way as icoSetted, for the sale strikeout. Set clears it when the old price's
    /// width is not ready, and Update retries until GetWidth sets it back.
    /// </summary>
    bool strikeoutSetted = true;
    private void Update()
    {
        // Re-places the icon from the label's current position, and the out argument stops the
        // retry once the width is known. Example: label x = 20, text 60 wide, icon 40 wide gives
        // icon x = 20 - 50 - 5 = -35.
        if (!icoSetted)
        {
            float buttonTextX = Utils.GetWidth(paidBtnText, out icoSetted);
            paidType.rectTransform.anchoredPosition = new Vector2(paidBtnText.rectTransform.anchoredPosition.x - (buttonTextX + paidType.rectTransform.sizeDelta.x) / 2f - 5f, paidType.rectTransform.anchoredPosition.y);
        }
        // Likewise the strikeout is sized again until the old price's width is measured.
        if (!strikeoutSetted)
        {
            saleStrikeout.rectTransform.sizeDelta = new Vector2(Utils.GetWidth(salePrice, out strikeoutSetted), saleStrikeout.rectTransform.sizeDelta.y);
        }
        // With a target of 0.001, the follow weight shrinks about 20% per frame after FitPaidIco
        // resets it to 1. The name therefore snaps into place first and then barely drifts.
        FixPaidName(0.001f);
    }

    /// <summary>
    /// Weight for the vertical move of the name; 1 means jump straight to the target height.
    /// </summary>
    float lerpPaidName = 1;
    private void FixPaidName(float lerp)
    {

        // Moves the weight 20% of the way toward the target. Easing from 1 toward 0.001 gives
        // 0.8002, then about 0.6404.
        lerpPaidName = Mathf.Lerp(lerpPaidName, lerp, 0.2f);

        Vector3 namePos = paidName.transform.position;
        CharMesh liveChar = AbstractMenu.GetMainMenu().charMesh;
        Bounds bounds = liveChar.skinedMeshRenderer.bounds;
        // The top of the character's skinned mesh bounds is the default height anchor.
        float up = bounds.max.y;
        // When a hat part exists, the hat's own mesh bounds replace the body bounds; if the hat
        // has no MeshRenderer, the body bounds are grown instead. Bounds.Expand(0.3f) adds 0.3 to
        // the size, so max.y rises by 0.15.
        if (liveChar.skinParts.ContainsKey(SkinController.SkinPartType.HAT) && liveChar.skinParts[SkinController.SkinPartType.HAT].Count > 0)
        {
            if (liveChar.skinParts[SkinController.SkinPartType.HAT][0].GetComponent<MeshRenderer>())
            {
                bounds = liveChar.skinParts[SkinController.SkinPartType.HAT][0].GetComponent<MeshRenderer>().bounds;
            }
            else
            {
                bounds.Expand(0.3f);
            }
            up = bounds.max.y;
        }
		// x follows the character on every call, and only y is eased. The target height is capped
		// at 4.4, so a tall hat cannot push the name higher.
		namePos.x = liveChar.transform.position.x;
		namePos.y = Mathf.Lerp(namePos.y, Mathf.Min(liveChar.transform.position.y + up + paidNameShift, 4.4f), lerpPaidName);
		paidName.transform.position = namePos;
    }

    private void FitPaidIco(float textCenter)
    {
        // Resetting the weight to 1 makes this FixPaidName call put the name exactly on its target
        // after a layout change.
        lerpPaidName = 1;
        FixPaidName(1 / 1);
        float paidType2HolderY = 0;
        // There are two layouts. With the second price icon enabled, both rows move up (label y
        // 20, icon y 22); otherwise the label sits at y -2 and the icon at y 0.
        float btnTextY = -2;
        if (paidType2.enabled)
        {
            paidType2HolderY = 22;
            btnTextY = 20;
            paidBtnText2.gameObject.SetActive(true);
        }
        else
        {
            paidBtnText2.gameObject.SetActive(false);
        }
        // These locals shadow the fields. The field is written only at the end, and is false if
        // either label could not be measured.
        bool icoSetted = true;
        bool ico2Setted = true;

        paidType.SetNativeSize();

        float start = textCenter;
        // Scaled icon width, or 0 when there is no icon. The label moves right by half of it, and
        // the icon sits left of the label. Example: center 0, icon 40, text 60 gives label x = 20
        // and icon x = -(60 + 40) / 2 + 3 = -47.
        float xLeft = paidType.enabled ? paidType.rectTransform.localScale.x * paidType.rectTransform.sizeDelta.x : 0;
        paidBtnText.rectTransform.anchoredPosition = new Vector2(start + xLeft / 2, btnTextY);

        float buttonTextX = Utils.GetWidth(paidBtnText, out icoSetted);
        paidType.rectTransform.anchoredPosition = new Vector2(start - (buttonTextX + xLeft) / 2 + 3, paidType2HolderY);

        // The second row follows the same rule with its own icon and label, keeping the label's
        // current y.
        if (paidType2.enabled)
        {

            paidType2.SetNativeSize();
            float xLeft2 = paidType2.enabled ? paidType2.rectTransform.localScale.x * paidType2.rectTransform.sizeDelta.x : 0;
            paidBtnText2.rectTransform.anchoredPosition = new Vector2(start + xLeft2 / 2, paidBtnText2.rectTransform.anchoredPosition.y);

            float buttonTextX2 = Utils.GetWidth(paidBtnText2, out ico2Setted);
            paidType2.rectTransform.anchoredPosition = new Vector2(start - (buttonTextX2 + xLeft2) / 2 + 3, paidType2.rectTransform.anchoredPosition.y);

        }
        this.icoSetted = icoSetted && ico2Setted;
    }

    #endregion

    #region Gameplay

    public void Hide() {
        paidBtn.gameObject.SetActive(false);
    }
    /// <summary>
    /// statuses needs at least four entries whenever linked body or foot parts are present, because
    /// indexes up to 3 are written. Unavailable values other than UNAVAILABLE_CHARACTER only hide
    /// the statuses and show the warning panel, then continue through the normal path below.
    /// </summary>
    public void Set(bool isEquiped, StatusType statusType, AvatarController.ShopInfo inshopInfo, MainMenu.Unavailability unavailable = MainMenu.Unavailability.AVAILABLE, int unavailableData = 0)
    {
		this.unavailable = unavailable;
		this.unavailableData = unavailableData;

		shopInfo = inshopInfo;
        if (unavailable != MainMenu.Unavailability.AVAILABLE)
        {
            foreach (var s in statuses)
            {
                s.gameObject.SetActive(false);
            }
            paidBtn.gameObject.SetActive(true);

            if (warningPanel != null)
            {
                // Every unavailable value gets the character lock sprite here; a level lock
                // further down may replace it.
                warningImage.sprite = AbstractMenu.GetMainMenu().GetLockSprite(MainMenu.Unavailability.UNAVAILABLE_CHARACTER);
                warningImage.SetNativeSize();
                warningPanel.SetActive(true);
            }
            switch(unavailable)
            {
                case MainMenu.Unavailability.LOCKED: break;
                case MainMenu.Unavailability.AVAILABLE: break;
                case MainMenu.Unavailability.UNAVAILABLE: break;
                case MainMenu.Unavailability.UNAVAILABLE_CHARACTER:
                    isEquiped = false;
                    paidType.enabled = false;
                    paidType2.enabled = false;
                    salePrice.rectTransform.parent.gameObject.SetActive(false);
                    paidBtnText.color = normalColor;
                    paidBtnText.text = Singleton<LocalizationController>.Instance.GetStr("SWITCH");
                    paidBtn.GetComponent<Image>().sprite = awailable;
                    paidName.text = shopInfo.dispayedName != null ? shopInfo.dispayedName : shopInfo.name;

                    // -1 means the player's current character; any other value indexes charAvatars
                    // directly and must be within its range.
                    if (unavailableData == -1)
                    {
                        warningText.text = Singleton<LocalizationController>.Instance.GetStr("NOT_AVAILABLE_FOR") + "\n" + Singleton<GameController>.Instance.avatarController.charAvatars[(int)Singleton<PlayerInfo>.Instance.currentCharacter].dispayedName;
                    }
                    else
                    {
                        warningText.text = Singleton<LocalizationController>.Instance.GetStr("AVAILABLE_ONLY_FOR") + "\n" + Singleton<GameController>.Instance.avatarController.charAvatars[unavailableData].dispayedName;
                    }
                    // This early return skips the equip, price, level and status steps below, so
                    // the statuses stay hidden.
                    FitPaidIco(0);
                    return;
                case MainMenu.Unavailability.UNAVAILABLE_SKIN: break;
                case MainMenu.Unavailability.UNAVAILABLE_HAIR: break;
                case MainMenu.Unavailability.UNAVAILABLE_HEAD: break;
                case MainMenu.Unavailability.UNAVAILABLE_BODY: break;
                case MainMenu.Unavailability.UNAVAILABLE_LEGS: break;
                default: break;
            }
        }
        else if(warningPanel != null)
        {
            warningPanel.SetActive(false);
        }


        // For an equipped item only the button is hidden; the name and status bars keep whatever
        // the previous Set left.
        if (isEquiped)
        {
            paidBtn.gameObject.SetActive(false);
        }
        else
        {
            paidBtn.gameObject.SetActive(true);
            paidName.text = shopInfo.dispayedName != null ? shopInfo.dispayedName : shopInfo.name;

            // Owned items become an EQUIP button centred at x = 0, with no price icons and no sale
            // label.
            if (shopInfo.isOpened)
            {
                paidType.enabled = false;
                paidType2.enabled = false;
                paidBtnText.text = Singleton<LocalizationController>.Instance.GetStr("EQUIP");
                salePrice.transform.parent.gameObject.SetActive(false);
                Vector2 pos = paidBtnText.rectTransform.anchoredPosition;
                pos.x = 0;
                paidBtnText.rectTransform.anchoredPosition = pos;

                paidType.color = normalColor;
                paidBtnText.color = normalColor;

                paidBtn.GetComponent<Image>().sprite = awailable;
            }
            else
            {
                Vector2 pos = paidBtnText.rectTransform.anchoredPosition;
                pos.x = defaultPos;
                paidBtnText.rectTransform.anchoredPosition = pos;

                // The strikeout width is set to the measured width of the old price. If the width
                // is not ready yet, Update measures it again on the next frames.
                if (shopInfo.salePrice < shopInfo.basePrice)
                {
                    salePrice.rectTransform.parent.gameObject.SetActive(true);
                    salePrice.text = shopInfo.basePrice.ToString();
                    float salePriceX = Utils.GetWidth(salePrice, out strikeoutSetted);
                    saleStrikeout.rectTransform.sizeDelta = new Vector2(salePriceX, saleStrikeout.rectTransform.sizeDelta.y);
                }
                else
                {
                    salePrice.rectTransform.parent.gameObject.SetActive(false);
                }

                paidBtn.GetComponent<Image>().sprite = awailable;
                // Gem and soul prices are shown as whole numbers; the real-money branch below
                // rewrites both texts.
                paidBtnText.text = shopInfo.salePrice.ToString();

                // Real-money prices are stored in cents: 499 becomes "4.99". As on the gem and soul
                // path, salePrice goes on the button and basePrice on the struck-out label.
                if (shopInfo.money > 0)
                {
                    salePrice.text = (shopInfo.basePrice / 100f).ToString();
                    paidBtnText.text = (shopInfo.salePrice / 100f).ToString();
                    paidType.enabled = false;

                    // InApp's priceSufix is appended when it is set; otherwise the fixed USD
                    // suffix is used.
                    if (Singleton<InApp>.Instance.priceSufix != null)
                    {
                        paidBtnText.text += " " + Singleton<InApp>.Instance.priceSufix;
                    }
                    else
                    {
                        paidBtnText.text += " USD";
                    }
                }
                else
                {
                    paidType.enabled = true;
                    // Gems take priority over souls when both are set. With neither, the free
                    // sprite is shown and the label reads FREE instead of the number.
                    if (shopInfo.gemsBoost > 0)
                    {
                        paidType.sprite = AbstractMenu.GetMainMenu().GetPriceSprite(MainMenu.PriceType.PRICE_GEMS);
                    }
                    else if (shopInfo.souls > 0)
                    {
                        paidType.sprite = AbstractMenu.GetMainMenu().GetPriceSprite(MainMenu.PriceType.PRICE_SOUL);
                    }
                    else
                    {
                        paidType.sprite = AbstractMenu.GetMainMenu().GetPriceSprite(MainMenu.PriceType.PRICE_FREE);
                        paidBtnText.text = Singleton<LocalizationController>.Instance.GetStr("FREE");
                    }
                }

                // Items within the player's level use soulColor for icon and label whatever the
                // currency; real-money items keep their icon off.
                if (shopInfo.level <= Singleton<PlayerInfo>.Instance.level)
                {
                    if (shopInfo.money == 0)
                    {
                        paidType.enabled = true;
                    }
                    paidType2.enabled = false;
                    paidType.color = soulColor;
                    paidBtnText.color = soulColor;
                }
                else
                {
                    // Level-locked items show the lock sprite and the required level. statusType
                    // is forced to STATUS_NONE so the switch below hides every bar.
                    salePrice.rectTransform.parent.gameObject.SetActive(false);
                    paidType.color = lockColor;
                    paidType2.enabled = false;
                    paidBtnText.color = lockColor;
                    paidBtn.GetComponent<Image>().sprite = locked;
                    if (warningPanel != null)
                    {
                        warningPanel.SetActive(true);
                        warningImage.sprite = AbstractMenu.GetMainMenu().GetLockSprite(MainMenu.Unavailability.LOCKED);
                        warningImage.SetNativeSize();

                        warningText.text = Singleton<LocalizationController>.Instance.GetStr("REACH_LEVEL") + " " + shopInfo.level;
                    }
                    statusType = StatusType.STATUS_NONE;
                }
            }

            // Layout runs after all text and icon changes above, because it measures the final
            // label widths.
            FitPaidIco(0);

            // STATUS_SKIN shows every bar except statuses[0], which is the slot the CHARACTER part
            // writes to below.
            switch (statusType)
            {
                case StatusType.STATUS_NONE:
                    foreach (var s in statuses)
                    {
                        s.gameObject.SetActive(false);
                    }
                    break;
                case StatusType.STATUS_CHARACTER:
                    foreach (var s in statuses)
                    {
                        s.gameObject.SetActive(true);
                    }
                    break;
                case StatusType.STATUS_SKIN:
                    foreach (var s in statuses)
                    {
                        s.gameObject.SetActive(true);
                    }
                    statuses[0].gameObject.SetActive(false);
                    break;
            }
            // Owned items hide all bars whatever statusType asked for. Otherwise every bar starts
            // LOCKED and each linked part overwrites its slot: CHARACTER goes to 0, HAIR or HAT to
            // 1, BODY to 2 and FOOT to 3, while NONE and SKIN change nothing.
            if (shopInfo.isOpened)
            {
                foreach (var s in statuses)
                {
                    s.gameObject.SetActive(false);
                }
            }
            else
            {
                foreach (var s in statuses)
                {
                    s.SetPurchaseStatus(PaidStatusBar.Status.LOCKED);
                }
                if (shopInfo.linkedParts != null)
                {
                    // Hair and hat share statuses[1]. The first unowned part (INAPP) wins and is
                    // never overwritten, so the slot reads OWNED only when every hair or hat
                    // part is owned.
                    var hairShopStatus = PaidStatusBar.Status.LOCKED;
                    foreach (var s in shopInfo.linkedParts)
                    {
                        // A true value maps to OWNED and false to INAPP.
                        var cStatus = s.Value
                            ? PaidStatusBar.Status.OWNED
                            : PaidStatusBar.Status.INAPP;

                        switch (s.Key)
                        {
                            case SkinController.SkinPartType.NONE:

                                break;
                            case SkinController.SkinPartType.HAIR:
                            case SkinController.SkinPartType.HAT:
                                {
                                    if (hairShopStatus != PaidStatusBar.Status.INAPP)
                                    {
                                        hairShopStatus = cStatus;
                                    }
                                }
                                break;
                            case SkinController.SkinPartType.BODY:
                                {
                                    statuses[2].SetPurchaseStatus(cStatus);
                                }
                                break;
                            case SkinController.SkinPartType.FOOT:
                                {
                                    statuses[3].SetPurchaseStatus(cStatus);
                                }
                                break;
                            case SkinController.SkinPartType.SKIN:

                                break;
                            case SkinController.SkinPartType.CHARACTER:
                                {
                                    statuses[0].SetPurchaseStatus(cStatus);
                                }
                                break;
                        }
                    }
                    // Without any hair or hat entry, statuses[1] keeps the LOCKED state set above.
                    if (hairShopStatus != PaidStatusBar.Status.LOCKED)
                    {
                        statuses[1].SetPurchaseStatus(hairShopStatus);
                    }
                }
            }
        }
    }

    #endregion

    /// <summary>
    /// Chooses which status bars Set shows before the linked parts fill in their states.
    /// </summary>
    public enum StatusType
    {
        STATUS_NONE,
        STATUS_CHARACTER,
        STATUS_SKIN
    }
}
