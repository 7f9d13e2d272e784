/*
 * Shop screen's right-hand side: tabbed card panels for whole skins (panel 0) and for hat, body
 * and foot parts (panels 1 to 3), a buy/equip button, and the character preview that follows the
 * selected card. SellectMenu picks a panel and builds it with onCardSellected as its callback, so
 * each card selection dresses mainMenu.charMesh with a preview outfit and sets up paidButton.
 * OnSellectPress then buys or equips through the active panel, opens a "MoreGems" popup when that
 * fails, and saves PlayerInfo. The preview may show another character or parts the player has not
 * equipped; Hide puts back the player's current character and its equipped parts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShopRightMenu : SlideMainMenu
{
    /// <summary>
    /// Panel whose cards are shown; onCardSellected and OnSellectPress read panelID and
    /// sellectedCard from it.
    /// </summary>
    [SerializeField] private CardPanel activePanel;
    [SerializeField] public CardPanel[] charPanels;
    [SerializeField] private ShopLeftMenu shopLeftMenu;
    [SerializeField] private Image[] tabsBtn;
    [SerializeField] private Text[] tabsHints;
    [SerializeField] private PaidButton paidButton;
    [SerializeField] private Color sellecTapColor;

    public override void OnAwake()
    {
        base.OnAwake();
        // panelID is set to the array index here, so SellectMenu can match panels by id and use
        // the same index for tabsBtn.
        for (int i = 0; i < charPanels.Length; i++) charPanels[i].panelID = i;
        // Starts on the first panel but hidden; a panel is only shown once SellectMenu or Show
        // picks a tab.
        activePanel = charPanels[0];
        activePanel.gameObject.SetActive(false);
    }

    public CardPanel ActivePanel { get { return activePanel; } }

    public override void OnScreenPosChange()
    {
        base.OnScreenPosChange();
        // Each screen position change resets the shop to the first tab.
        SellectMenu(0);
    }

    void buildActivePanel()
    {
        RectTransform canvasRect = this.canvas.GetComponent<RectTransform>();
        // Cards are laid out across half the canvas width, e.g. a 1920-wide canvas gives 960.
        float width = canvasRect.sizeDelta.x / 2;
        if (activePanel != null)
        {
            activePanel.BuildPanel(width, onCardSellected);
        }
    }

    /// <summary>
    /// Callback passed to each panel's BuildPanel; it sets up paidButton and redresses charMesh for
    /// the chosen card, and it does not change the player's saved parts.
    /// </summary>
    void onCardSellected(int cardID, bool ignoreWindow)
    {
        // Ignored while mainMenu.screenID is anything but -1, unless the caller forces it with
        // ignoreWindow.
        if (mainMenu.screenID != -1 && !ignoreWindow) return;
        if (cardID < 0)
        {
            paidButton.Hide();
            return;
        }
        ShopCard card = activePanel.GetCard(cardID);

        int avatarID = Singleton<PlayerInfo>.Instance.currentCharacter;
        bool isActive = false;
        AvatarController.ShopInfo shopInfo = null;

        bool ignoreChar = false;
        bool needPreview = false;

        Dictionary<SkinController.SkinPartType, IntEnc> prevParts = null;

        PaidButton.StatusType buttonStatus = PaidButton.StatusType.STATUS_NONE;
        // Panel 0 holds whole skins: isActive means the skin is on the current character, and the
        // price comes from GetFixShop, which adds up the skin's parts.
        if (activePanel.panelID == 0)
        {
            SkinController.SkinInfo skin = Singleton<SkinController>.Instance.GetSkin(cardID);
            isActive = skin.IsOnMe(avatarID);
            shopInfo = activePanel.GetFixShop(skin.skinID);
            buttonStatus = PaidButton.StatusType.STATUS_SKIN;
        }
        else if (activePanel.panelID >= 1)
        {
            SkinController.SkinPartInfo skinPart = Singleton<SkinController>.Instance.GetSkinPart(cardID);
            // Part panels map to slots as 1 to HAT, 2 to BODY and 3 to FOOT; HAT is also the
            // fallback for any other id.
            SkinController.SkinPartType skinPartType = SkinController.SkinPartType.HAT;
            switch (activePanel.panelID)
            {
                case 2: skinPartType = SkinController.SkinPartType.BODY; break;
                case 3: skinPartType = SkinController.SkinPartType.FOOT; break;
            }
            // Ids below 10000 are real parts; ids of 10000 and up are the slot's empty card, which
            // counts as active when nothing is worn in that slot (for HAT, neither hat nor hair).
            if (cardID < 10000)
            {
                skinPart.shopInfo.SetSkinPart(skinPartType);
                isActive = Singleton<PlayerInfo>.Instance.IsSkinPartOnMe(skinPart.skinPartType, cardID);
                shopInfo = skinPart.shopInfo;
                shopInfo.FixPrice(shopInfo);
            }
            else
            {
                switch(skinPartType)
                {
                    case SkinController.SkinPartType.HAT:
                    case SkinController.SkinPartType.HAIR:
                        isActive = !Singleton<PlayerInfo>.Instance.skinParts.ContainsKey(SkinController.SkinPartType.HAIR) && 
                        !Singleton<PlayerInfo>.Instance.skinParts.ContainsKey(SkinController.SkinPartType.HAT);
                        break;
                    case SkinController.SkinPartType.BODY: 
                        isActive = !Singleton<PlayerInfo>.Instance.skinParts.ContainsKey(SkinController.SkinPartType.BODY); 
                        break;
                    case SkinController.SkinPartType.FOOT: 
                        isActive = !Singleton<PlayerInfo>.Instance.skinParts.ContainsKey(SkinController.SkinPartType.FOOT); 
                        break;
                    case SkinController.SkinPartType.SKIN: 
                        isActive = !Singleton<PlayerInfo>.Instance.skinParts.ContainsKey(SkinController.SkinPartType.HAT)
                        && !Singleton<PlayerInfo>.Instance.skinParts.ContainsKey(SkinController.SkinPartType.BODY)  
                        && !Singleton<PlayerInfo>.Instance.skinParts.ContainsKey(SkinController.SkinPartType.HAIR) 
                        && !Singleton<PlayerInfo>.Instance.skinParts.ContainsKey(SkinController.SkinPartType.FOOT);
                        break;
                }
                shopInfo = skinPart.shopInfo;
            }
        }

        // A locked card still updates paidButton with the reason, and when the item is tied to a
        // character, the preview switches to that character.
        if (card.unavailable != MainMenu.Unavailability.AVAILABLE)
        {
            paidButton.Set(isActive, PaidButton.StatusType.STATUS_NONE, shopInfo, card.unavailable, card.unavailableData);
            switch (card.unavailable)
            {
                case MainMenu.Unavailability.UNAVAILABLE_CHARACTER:
                    // A negative unavailableData means no single required character: the preview
                    // uses shopInfo.defaultViewCharacter when it has one and keeps the current
                    // avatar otherwise.
                    if (card.unavailableData < 0) 
                    {
                        if (shopInfo != null && shopInfo.defaultViewCharacter != null && shopInfo.defaultViewCharacter.Length > 0)
                        {
                            avatarID = Singleton<GameController>.Instance.avatarController.GenAvatarID(shopInfo.defaultViewCharacter);
                        }
                        needPreview = true;
                        shopLeftMenu.onCardSellected(avatarID, true);

                        // The snapshot is taken after shopLeftMenu has switched the preview
                        // character, so it records what the mesh wears at that point; the merge
                        // below uses it to fill empty slots.
                        prevParts = new Dictionary<SkinController.SkinPartType, IntEnc>(mainMenu.charMesh.skinIdParts);
                        activePanel.previewCharacterID = avatarID;
                    }
                    else if (avatarID != card.unavailableData)
                    {
                        needPreview = true;
                        shopLeftMenu.onCardSellected(card.unavailableData, true);

                        prevParts = new Dictionary<SkinController.SkinPartType, IntEnc>(mainMenu.charMesh.skinIdParts);
                        activePanel.previewCharacterID = avatarID = card.unavailableData;
                    }
                    break;
            }
        }
        else
        {
            paidButton.Set(isActive, buttonStatus, shopInfo, MainMenu.Unavailability.AVAILABLE, 0);
            // On a free card, a preview left showing another character is reset to the player's
            // character, dressed in the player's equipped parts.
            if (activePanel.previewCharacterID != Singleton<PlayerInfo>.Instance.currentCharacter ||
                mainMenu.charMesh.skinCharacterID != Singleton<PlayerInfo>.Instance.currentCharacter)
            {
                AbstractMenu.GetMainMenu().SetCharMesh(Singleton<PlayerInfo>.Instance.currentCharacter);
                foreach (KeyValuePair<SkinController.SkinPartType, IntEnc> pair in Singleton<PlayerInfo>.Instance.skinParts)
                {
                    Singleton<SkinController>.Instance.LoadSkinPartOnCharacter(
                        Singleton<PlayerInfo>.Instance.currentCharacter, mainMenu.charMesh, pair.Value, null, SkinQuality.Bone4);
                }

                activePanel.previewCharacterID = avatarID = Singleton<PlayerInfo>.Instance.currentCharacter;
            }
        }

        // Compose skins to show
        SkinController.SkinPartInfo defHair = null;
        Dictionary<SkinController.SkinPartType, IntEnc> nextParts = null;
        // nextParts is the outfit to show: for a skin, the previewed character's default hair plus
        // the skin's parts; for a part, a copy of the equipped parts plus the chosen part, so
        // PlayerInfo.skinParts itself is left unchanged.
        if (activePanel.panelID == 0)
        {
            defHair = Singleton<SkinController>.Instance.GetDefaultHair(avatarID); // For all skins, default hair
            nextParts = new Dictionary<SkinController.SkinPartType, IntEnc>();
            SkinController.SkinInfo skin = Singleton<SkinController>.Instance.GetSkin(cardID);

            if (defHair != null) nextParts[defHair.skinPartType] = defHair.skinID;
            foreach (SkinController.SkinPartInfo newPart in skin.skinParts)
            {
                Utils.RemoveDissalowedSkinPart(newPart, nextParts);
            }
        }
        else if (activePanel.panelID >= 1)
        {
            defHair = Singleton<SkinController>.Instance.GetSkinPart(cardID); // For parts, equipped cloth
            nextParts = new Dictionary<SkinController.SkinPartType, IntEnc>(Singleton<PlayerInfo>.Instance.skinParts);

            if (defHair != null)
            {
                Utils.RemoveDissalowedSkinPart(defHair, nextParts);
            }
        }

        if (prevParts != null)
        {
            // Parts the previewed avatar cannot wear are collected first and removed afterwards,
            // because removing from a Dictionary while enumerating it throws.
            List<SkinController.SkinPartType> removedParts = new List<SkinController.SkinPartType>();
            foreach (KeyValuePair<SkinController.SkinPartType, IntEnc> pair in nextParts)
            {
                if (!Singleton<SkinController>.Instance.GetSkinPart(pair.Value).isCanPutOn(
                    Singleton<GameController>.Instance.avatarController.GenAvatarName(avatarID)))
                {
                    removedParts.Add(pair.Key);
                }
            }
            foreach (SkinController.SkinPartType pt in removedParts) nextParts.Remove(pt);

            // Slots missing from nextParts are filled from the snapshot, and slots already set
            // keep their value: next {BODY:a} with prev {BODY:b, FOOT:c} gives {BODY:a, FOOT:c}.
            foreach (KeyValuePair<SkinController.SkinPartType, IntEnc> prevPair in prevParts)
            {
                IntEnc nextval = -1; 
                if (!nextParts.TryGetValue(prevPair.Key, out nextval)) nextParts[prevPair.Key] = prevPair.Value;
            }
        }

        // When the preview shows another character, the hair slot is replaced by that character's
        // default hair, or left empty if it has none.
        if (needPreview)
        {
            nextParts.Remove(SkinController.SkinPartType.HAIR);
            SkinController.SkinPartInfo defHairPreview = Singleton<SkinController>.Instance.GetDefaultHair(avatarID); // Default hair of the previewed character
            if (defHairPreview != null)
            {
                nextParts[SkinController.SkinPartType.HAIR] = defHairPreview.skinID;
            }
        }


        // The mesh is fully undressed first so parts from the last preview do not stay on; only
        // nextParts is then loaded.
        Singleton<SkinController>.Instance.UndressAllFromCharacter(mainMenu.charMesh);

        if (ignoreChar)
        {
            nextParts.Remove(SkinController.SkinPartType.HAIR);
        }

        // Wear new skins
        foreach (KeyValuePair<SkinController.SkinPartType, IntEnc> pair in nextParts)
        {
            Singleton<SkinController>.Instance.LoadSkinPartOnCharacter(avatarID, mainMenu.charMesh, pair.Value, null, SkinQuality.Bone4);
        }
        // Moved after loading so the freshly loaded parts also get the UI character layer.
        mainMenu.charMesh.MovePartsOnLayer("UICharacter");
        mainMenu.charMesh.skinedMeshRenderer.enabled = !ignoreChar;
        nextParts.Clear();
    }

    public void OnSellectPress()
    {
        switch (paidButton.unavailable)
        {
            case MainMenu.Unavailability.AVAILABLE:
                // Ids above 10000 are the empty card of a part tab: pressing it takes that slot
                // off both the mesh and PlayerInfo.skinParts, and the hat tab clears HAIR as well
                // as HAT.
                if (activePanel.sellectedCard > 10000)
                {
                    switch (activePanel.panelID)
                    {
                        
                        case 1: 
                            Singleton<SkinController>.Instance.UndressSkinPartFromCharacter(
                                mainMenu.charMesh.skinCharacterID, mainMenu.charMesh, SkinController.SkinPartType.HAT);
                            Singleton<SkinController>.Instance.UndressSkinPartFromCharacter(
                                mainMenu.charMesh.skinCharacterID, mainMenu.charMesh, SkinController.SkinPartType.HAIR);
                            Singleton<PlayerInfo>.Instance.skinParts.Remove(SkinController.SkinPartType.HAIR);
                            Singleton<PlayerInfo>.Instance.skinParts.Remove(SkinController.SkinPartType.HAT);
                            paidButton.Set(true, PaidButton.StatusType.STATUS_NONE, null, MainMenu.Unavailability.AVAILABLE, 0);
                            activePanel.SellectCard(true, activePanel.sellectedCard);
                            break;
                        case 2: 
                            Singleton<SkinController>.Instance.UndressSkinPartFromCharacter(
                                mainMenu.charMesh.skinCharacterID, mainMenu.charMesh, SkinController.SkinPartType.BODY);
                                Singleton<PlayerInfo>.Instance.skinParts.Remove(SkinController.SkinPartType.BODY);
                            paidButton.Set(true, PaidButton.StatusType.STATUS_NONE, null, MainMenu.Unavailability.AVAILABLE, 0);
                            activePanel.SellectCard(true, activePanel.sellectedCard);
                            break;
                        case 3: 
                            Singleton<SkinController>.Instance.UndressSkinPartFromCharacter(
                                mainMenu.charMesh.skinCharacterID, mainMenu.charMesh, SkinController.SkinPartType.FOOT);
                                Singleton<PlayerInfo>.Instance.skinParts.Remove(SkinController.SkinPartType.FOOT);
                            paidButton.Set(true, PaidButton.StatusType.STATUS_NONE, null, MainMenu.Unavailability.AVAILABLE, 0);
                            activePanel.SellectCard(true, activePanel.sellectedCard);
                            break;
                        default:
                            break;
                    }
                }
                else if (!activePanel.OnSellectPress(activePanel.sellectedCard))
                {
                    // The panel returned false, so the item could not be bought; a "MoreGems"
                    // popup is filled with the shortfall and offers in the item's currency.
                    AvatarController.ShopInfo shopInfo = null;
                    if (activePanel.panelID == 0)
                    {
                        shopInfo = activePanel.GetFixShop(activePanel.sellectedCard);
                    }
                    else
                    {
                        shopInfo = Singleton<SkinController>.Instance.GetSkinPart(activePanel.sellectedCard).shopInfo;
                    }

                    // Skins are priced through GetFixShop, as on their cards; parts use their own
                    // shopInfo. gemsBoost is checked before souls, so an item with both is handled
                    // as a gem price.
                    int value = (int)shopInfo.salePrice;
                    MReward.Type type = MReward.Type.SOUL;
                    int needed = 0;
                    if (shopInfo.gemsBoost > 0)
                    {
                        type = MReward.Type.GEMS;
                        needed = value - Singleton<PlayerInfo>.Instance.gems;
                        PopUpMoreGems popUp = Singleton<PopUpController>.Instance.ShowPopUp("MoreGems") as PopUpMoreGems;

                        string offer = Singleton<InApp>.Instance.CloseOffer(needed, inappPanel.PurchaseType.GEMS);
                        // Offer slots are filled from the highest index down: SetAny takes the
                        // last slot and a found store offer takes the one below it.
                        int index = popUp.offerCount - 1;
                        popUp.SetAny(needed, index--, MReward.Type.GEMS, offer);
                        if (offer != null)
                            popUp.SetOffers(index--, MReward.Type.GEMS, QuickOffer.OfferType.MONEY, offer, 0);

                        popUp.SetNotEnaf(MReward.Type.GEMS, needed);
                    }
                    else if (shopInfo.souls > 0)
                    {
                        type = MReward.Type.SOUL;
                        needed = value - Singleton<PlayerInfo>.Instance.souls;
                        PopUpMoreGems popUp = Singleton<PopUpController>.Instance.ShowPopUp("MoreGems") as PopUpMoreGems;

                        // The soul shortfall is turned into a gem count rounded up, e.g. needed
                        // 700 gives 2 and needed 701 gives 3.
                        int gems = (int)Mathf.Ceil(needed / (float)350);
                        string offer = Singleton<InApp>.Instance.CloseOffer(gems, inappPanel.PurchaseType.GEMS);
                        // Slots from the top: a gems-for-souls offer, then SetAny, and slot 0 is
                        // always the video offer.
                        int index = popUp.offerCount - 1;
                        popUp.SetOffers(index--, type, QuickOffer.OfferType.GEMS, string.Empty, gems);
                        popUp.SetAny(needed, index--, MReward.Type.GEMS, offer, true);
                        popUp.SetOffers(0, type, QuickOffer.OfferType.VIDEO, string.Empty, 0);
                        popUp.SetCloseOnPurchase(1, false);
                        popUp.SetNotEnaf(MReward.Type.SOUL, needed);
                    }
                }
                break;
            case MainMenu.Unavailability.UNAVAILABLE_CHARACTER:
                // A card locked to a character jumps to screen 1 and, when a specific character is
                // required, selects it in the left menu.
                mainMenu.SellectScreen(1);
                if (paidButton.unavailableData >= 0)
                {
                    shopLeftMenu.charPanel.SellectCard(paidButton.unavailableData);
                }
                break;
        }
        // Runs after every branch, including presses that change nothing.
        Singleton<PlayerInfo>.Instance.Serrialize(true);
    }

    /// <summary>
    /// Refreshes a tab's badge only when HintController marks the mask dirty, and clears the mask
    /// so later frames skip the work until it is marked again; a count of 0 hides the badge's
    /// parent object.
    /// </summary>
    void hint(HintController.UpdateMask mask, int hints, int btnID)
    {
        if (Singleton<HintController>.Instance.IsDirty(mask))
        {
            Singleton<HintController>.Instance.Clear(mask);
            if (hints > 0)
            {
                tabsHints[btnID].transform.parent.gameObject.SetActive(true);
                tabsHints[btnID].text = hints.ToString();
            }
            else
            {
                tabsHints[btnID].transform.parent.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Badge indices 0 to 3 follow the same tab order as the panel ids.
    /// </summary>
    void Update()
    {
        hint(HintController.UpdateMask.SKIN_SUBTAB, Singleton<HintController>.Instance.skinsCount, 0);
        hint(HintController.UpdateMask.HAT_SUBTAB, Singleton<HintController>.Instance.hatCount, 1);
        hint(HintController.UpdateMask.BODY_SUBTAB, Singleton<HintController>.Instance.bodyCount, 2);
        hint(HintController.UpdateMask.LEGS_SUBTAB, Singleton<HintController>.Instance.legsCount, 3);
    }

    void _hide()
    {
        gameObject.SetActive(false);
    }

    public override void Show()
    {
        isShow = true;
        // Cancels a _hide still pending from a recent Hide, which would otherwise deactivate the
        // menu just after it was shown.
        CancelInvoke("_hide");
        gameObject.SetActive(true);

        // The current character's defaultShopTab can pick the opening tab; a negative value keeps
        // the current tab, and the same tab is not rebuilt.
        int skinTabID = Singleton<GameController>.Instance.avatarController.charAvatars[
            Singleton<PlayerInfo>.Instance.currentCharacter].defaultShopTab;
            if (skinTabID >= 0)
            {
                if (activePanel == null || activePanel.panelID != skinTabID)
                {
                    SellectMenu(skinTabID);
                }
            }

        // The paid button stays hidden until a card is selected.
        paidButton.gameObject.SetActive(false);
        if (activePanel != null)
            activePanel.Show();
    }

    public override void Hide()
    {
        isShow = false;
        paidButton.paidName.text = string.Empty;
        CancelInvoke("_hide");
        // The object is deactivated 0.575 s later instead of at once, and Show cancels this if it
        // runs first.
        Invoke("_hide", .575f);
        // Any preview is undone: the mesh returns to the player's current character and gets back
        // the player's equipped parts.
        if (Singleton<PlayerInfo>.Instance.currentCharacter != mainMenu.charMesh.skinCharacterID)
        {
            AbstractMenu.GetMainMenu().SetCharMesh(Singleton<PlayerInfo>.Instance.currentCharacter);
        }
        else
        {
            Singleton<SkinController>.Instance.UndressAllFromCharacter(mainMenu.charMesh);
        }
        foreach (KeyValuePair<SkinController.SkinPartType, IntEnc> pair in Singleton<PlayerInfo>.Instance.skinParts)
        {
            Singleton<SkinController>.Instance.LoadSkinPartOnCharacter(
                Singleton<PlayerInfo>.Instance.currentCharacter, mainMenu.charMesh, pair.Value, null, SkinQuality.Bone4);
        }
        mainMenu.charMesh.MovePartsOnLayer("UICharacter");
    }


    /// <summary>
    /// Shows the panel whose panelID equals sellectID and its tab marker, and hides the others. If
    /// no id matches, every panel is hidden and the previous activePanel is rebuilt anyway.
    /// </summary>
    public void SellectMenu(int sellectID)
    {
        // Index i is used for both charPanels and tabsBtn, so the two arrays must have the same
        // order and length.
        for (int i = 0; i < charPanels.Length; i++)
        {
            if (charPanels[i].panelID == sellectID)
            {
                tabsBtn[i].gameObject.SetActive(true);
                activePanel = charPanels[i];
                charPanels[i].Show();
            }
            else
            {
                tabsBtn[i].gameObject.SetActive(false);
                charPanels[i].Hide();
            }
        }
        buildActivePanel();
    }

}
