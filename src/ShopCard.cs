/*
 * Drives one shop card in the main menu: it renders a character, skin or skin part with its icon,
 * name, price, lock and equipped state, and reports taps. The owner sets cardType, skinID and
 * index, then calls Sellect or DeSellect; these set the highlight and go through SetButtonView,
 * which picks one of the Set…View methods. Each view reads the shared singletons (PlayerInfo,
 * SkinController, GameController), assembles a ShopInfo and hands it to SetPaidStatus, which
 * writes texts and lockers before FitPaidIco lays out the price row. HintUpdate, run at the end of
 * each view, sets hintEnable, which OnPress reads to clear the hint after a tap.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class ShopCard : MonoBehaviour 
{
    public Vector2 size = new Vector2(100, 150);
    /// <summary>
    /// Identifies the card to its owner; OnPress passes it unchanged to onPressCallback.
    /// </summary>
    public Vector2 index;
    /// <summary>
    /// Meaning depends on cardType: an index into avatarController.charAvatars for characters, a
    /// skin ID for skins and a part ID for parts.
    /// </summary>
    public int skinID;
    public CardType cardType;
    public int subType;

    public GameObject additionalView;

    /// <summary>
    /// Invoked at the end of OnPress, after hints are cleared and analytics sent; may be null.
    /// </summary>
    public OnPressCallback onPressCallback;

    public int fixedPrice;

    /// <summary>
    /// isOpened, isEquiped, unavailable and unavailableData are rewritten by SetPaidStatus on every
    /// view refresh and can be read by the owner.
    /// </summary>
    public bool isOpened { get; protected set; }
    public bool isEquiped { get; protected set; }
    public MainMenu.Unavailability unavailable { get; protected set; }
    public int unavailableData { get; protected set; }

    // view (text)
    [SerializeField]
    CardLocker cardLocker;

    [SerializeField]
    Text _text;
    // view (before or equiped)
    [SerializeField]
    Text _price;
    [SerializeField]
    Image _priceHint2;
    [SerializeField]
    Text _price2;
    [SerializeField]
    Image _image;
    [SerializeField]
    Image _imageBack;
    [SerializeField]
    Image _priceHint;
    [SerializeField]
    Image sellectGlow;
    [SerializeField]
    Text hintText;

    [SerializeField]
    Image downPlane;

    /// <summary>
    /// Set by HintUpdate when a hint is pending for this card; OnPress only clears hints while it
    /// is true.
    /// </summary>
    bool hintEnable = false;

    /// <summary>
    /// While true, SetButtonView refreshes even without a forced update.
    /// </summary>
    bool isSellected = false;

    /// <summary>
    /// Character ID the icon and availability were last computed for; -1 means no icon has been set
    /// yet.
    /// </summary>
    private int charMeshID = -1;

    /// <summary>
    /// Loaded lazily by SetSkinPartView and SetSkinView; OnPress and HintUpdate read them, so a
    /// part or skin card needs its view built before it is pressed.
    /// </summary>
    private SkinController.SkinPartInfo skinPart;
    private SkinController.SkinInfo skin;

    /// <summary>
    /// Starts available with no extra data, matching the defaults the views reset to.
    /// </summary>
    private void Awake()
    {
        unavailable = MainMenu.Unavailability.AVAILABLE;
        unavailableData = -1;
    }

    public void OnPress()
    {
        // Analytics category: the part's own type name for parts, otherwise the card type name.
        string cardtype = String.Empty;
        if (cardType == CardType.TYPE_PART)
        {
            cardtype = skinPart.skinPartType.ToString();
        }
        else
        {
            cardtype = cardType.ToString();
        }
        string itemname = String.Empty;

        switch (cardType)
        {
            case CardType.TYPE_CHARACTER:
                itemname = Singleton<GameController>.Instance.avatarController.charAvatars[skinID].name;

                // HintController is only called when HintUpdate last reported a hint for this
                // card.
                if (hintEnable)
                {
                    Singleton<HintController>.Instance.DeleteCharactersHint(skinID);
                }
                break;

            case CardType.TYPE_SKIN:
                itemname = skin.skinName;

                if (hintEnable)
                {
                    Singleton<HintController>.Instance.DeleteSkinHint(skinID);
                }
                break;

            case CardType.TYPE_PART:
                itemname = skinPart.name;

                //hint
                if (hintEnable)
                {
                    switch (skinPart.skinPartType)
                    {
                        // Hair and hat share one hint list; other part types have nothing to
                        // clear.
                        case SkinController.SkinPartType.HAIR:
                        case SkinController.SkinPartType.HAT:
                            Singleton<HintController>.Instance.DeleteHatHint(skinPart.skinID);
                            break;

                        case SkinController.SkinPartType.BODY:
                            Singleton<HintController>.Instance.DeleteBodyHint(skinPart.skinID);
                            break;

                        case SkinController.SkinPartType.FOOT:
                            Singleton<HintController>.Instance.DeleteLegsHint(skinPart.skinID);
                            break;

                        default:
                            break;
                    }
                }
                break;
        }

        AnaliticsProxy.SendCardTap(cardtype, itemname);

        if (onPressCallback != null)
        {
            onPressCallback(index);
        }
    }

    public enum CardType
    {
        TYPE_NONE,
        TYPE_CHARACTER,
        TYPE_SKIN,
        TYPE_PART,
        TYPE_SKILL,
        TYPE_STORE_OFFER
    }

    public delegate void OnPressCallback(Vector2 index);

    /// <summary>
    /// Refreshes only a selected card unless forced; none, skill and store offer cards have no view
    /// to build.
    /// </summary>
    public void SetButtonView(bool forceToUpd)
    {
        if (!isSellected && !forceToUpd)
        {
            return;
        }

        switch (cardType)
        {
            case CardType.TYPE_NONE:
                break;
            case CardType.TYPE_CHARACTER:
                SetCharacterView();
                break;
            case CardType.TYPE_SKIN:
                SetSkinView();
                break;
            case CardType.TYPE_PART:
                SetSkinPartView();
                break;
            case CardType.TYPE_SKILL:
                break;
            case CardType.TYPE_STORE_OFFER:
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Shows a character as a bundle: the character plus its attached skin, that skin's parts and
    /// its default hair, priced as one pack.
    /// </summary>
    private void SetCharacterView()
    {
        AvatarController.CharShopInfo charShopInfo = Singleton<GameController>.Instance.avatarController.charAvatars[skinID];

        int charId = charShopInfo.itemID;

        SkinController.SkinInfo skin = Singleton<SkinController>.Instance.GetSkin(charShopInfo.skinAttached);
        SkinController.SkinPartInfo mydefHair = Singleton<SkinController>.Instance.GetDefaultHair(charShopInfo.itemID);

        // change icon if need
        if (charMeshID != charId)
        {
            charMeshID = charId;
            _image.sprite = charShopInfo.shopIcon;
        }

        // -1 when the character has no default hair, so the check below then only matches a stored
        // hair of -1.
        int defHairID = mydefHair == null ? -1 : mydefHair.skinID;

        // The character counts as wearing its own look when its attached skin is absent or worn,
        // and the player has either no hair entry or the default hair. Example: default hair 7
        // with player hair 7 gives true; player hair 9 gives false.
        bool isCurrentSkin = (skin == null || skin.IsOnMe(charShopInfo.itemID)) &&
           (!Singleton<PlayerInfo>.Instance.skinParts.ContainsKey(SkinController.SkinPartType.HAIR) ||
             defHairID == Singleton<PlayerInfo>.Instance.skinParts[SkinController.SkinPartType.HAIR]
           );

        SkinController.SkinPartInfo defHair = Singleton<SkinController>.Instance.GetDefaultHair(charShopInfo.itemID);

        // From here on the pack replaces charShopInfo, so the name, price and level shown are the
        // pack's.
        AvatarController.CharShopInfo packInfo = new AvatarController.CharShopInfo(true);

        // pack body
        if (skin != null)
        {
            foreach (SkinController.SkinPartInfo part in skin.skinParts)
            {
                SkinController.SkinPartType type =
                    Singleton<SkinController>.Instance.GetSkinPart(part.skinID).skinPartType;

                // Unopened items enter the pack with Add, already opened ones with AddChainPart;
                // the default hair below uses the same split.
                if (!part.shopInfo.isOpened)
                {
                    packInfo.Add(part.shopInfo, type);
                }
                else
                {
                    packInfo.AddChainPart(part.shopInfo, type);
                }
            }
            packInfo.Add(skin.shopInfo, SkinController.SkinPartType.NONE);
        }
        // pack defhair
        if (defHair != null)
        {
            if (!defHair.shopInfo.isOpened)
            {
                packInfo.Add(defHair.shopInfo, SkinController.SkinPartType.HAIR);
            }
            else
            {
                packInfo.AddChainPart(defHair.shopInfo, SkinController.SkinPartType.HAIR);
            }
        }
        packInfo.Add(charShopInfo, SkinController.SkinPartType.CHARACTER);

        // The price is fixed against the bare character entry after every item has been added.
        packInfo.FixPrice(charShopInfo);

        packInfo.skinAttached = charShopInfo.skinAttached;

        charShopInfo = packInfo;

        // Equipped needs both the look check above and the character being the current one;
        // unlockable compares the player's level with the pack's level.
        SetPaidStatus(
            charShopInfo,
            Singleton<PlayerInfo>.Instance.IsCharacterOpened(charShopInfo.itemID),
            isCurrentSkin && charShopInfo.itemID == Singleton<PlayerInfo>.Instance.currentCharacter,
            Singleton<PlayerInfo>.Instance.level >= charShopInfo.level
            );

        HintUpdate();
    }

    /// <summary>
    /// Shows a single part; it is marked unavailable when the current character cannot wear it.
    /// </summary>
    private void SetSkinPartView()
    {
        if (skinPart == null)
        {
            skinPart = Singleton<SkinController>.Instance.GetSkinPart(skinID);
        }

        int currentCharMesh = (int)Singleton<PlayerInfo>.Instance.currentCharacter;

        unavailable = MainMenu.Unavailability.AVAILABLE;
        unavailableData = -1;

        string localCurrnt = Singleton<GameController>.Instance.avatarController.GenAvatarName((int)Singleton<PlayerInfo>.Instance.currentCharacter);
        // Hair parts are not marked unavailable here. Otherwise, if the current character's name
        // has no entry in partsByCharacter, the first enumerated entry becomes the character to
        // show, and unavailableData names it only when it is the sole entry, else -1.
        if (charMeshID != currentCharMesh
            && skinPart.skinPartType != SkinController.SkinPartType.HAIR
            && !skinPart.partsByCharacter.ContainsKey(localCurrnt))
        {
            foreach (KeyValuePair<string, SkinController.SkinPartInfo.CharParts> chr in skinPart.partsByCharacter)
            {
                localCurrnt = chr.Key;
                currentCharMesh = Singleton<GameController>.Instance.avatarController.GenAvatarID(localCurrnt);
                unavailable = MainMenu.Unavailability.UNAVAILABLE_CHARACTER;
                unavailableData = skinPart.partsByCharacter.Count > 1 ? -1 : currentCharMesh;
                break;
            }
        }

        // The icon is set once per card, on its first refresh.
        if (charMeshID == -1)
        {
            charMeshID = currentCharMesh;

            _image.sprite = skinPart.shopInfo.shopIcon;
        }

        bool isOnMe =
            Singleton<PlayerInfo>.Instance.IsSkinPartOnMe(skinPart.skinPartType, skinPart.skinID);

        // IDs above 10000 are handled by their offset: offsets 1 to 3 count as worn when the
        // player has none of the matching part types stored; other offsets keep the lookup above.
        if (skinID > 10000)
        {
            switch (skinID - 10000)
            {
                case 1:
                    isOnMe = !Singleton<PlayerInfo>.Instance.skinParts.ContainsKey(SkinController.SkinPartType.HAIR)
                             && !Singleton<PlayerInfo>.Instance.skinParts.ContainsKey(SkinController.SkinPartType.HAT);
                    break;

                case 2:
                    isOnMe = !Singleton<PlayerInfo>.Instance.skinParts.ContainsKey(SkinController.SkinPartType.BODY);
                    break;

                case 3:
                    isOnMe = !Singleton<PlayerInfo>.Instance.skinParts.ContainsKey(SkinController.SkinPartType.FOOT);
                    break;

                case 4:
                    break;

                default:
                    break;
            }
        }

        AvatarController.ShopInfo info = skinPart.shopInfo;
        // FixPrice is run with the info as its own reference, unlike the packs, which pass a
        // separate entry.
        info.FixPrice(info);

        SetPaidStatus(info, skinPart.shopInfo.isOpened, isOnMe, Singleton<PlayerInfo>.Instance.level >= info.level, unavailable, unavailableData);

        HintUpdate();
    }

    /// <summary>
    /// Shows a skin as a pack of its parts and the skin itself, like the character bundle but
    /// without hair or character.
    /// </summary>
    private void SetSkinView()
    {
        if (skin == null)
        {
            skin = Singleton<SkinController>.Instance.GetSkin(skinID);
        }

        int currentCharMesh = (int)Singleton<PlayerInfo>.Instance.currentCharacter;

        unavailable = MainMenu.Unavailability.AVAILABLE;
        unavailableData = -1;

        // Only the first part's partsByCharacter decides which characters can wear the skin; when
        // the current one is missing, the first listed character is used instead and charMeshID
        // stores it, so this block runs again on the next refresh.
        if (charMeshID != currentCharMesh)
        {
            string localCurrnt = Singleton<GameController>.Instance.avatarController.GenAvatarName((int)Singleton<PlayerInfo>.Instance.currentCharacter);
            SkinController.SkinPartInfo.CharParts cparts = null;
            if (skin.skinParts.Count > 0
                && !skin.skinParts[0].partsByCharacter.TryGetValue(localCurrnt, out cparts))
            {
                foreach (KeyValuePair<string, SkinController.SkinPartInfo.CharParts> chr in skin.skinParts[0].partsByCharacter)
                {
                    localCurrnt = chr.Key;
                    currentCharMesh = Singleton<GameController>.Instance.avatarController.GenAvatarID(localCurrnt);
                    unavailable = MainMenu.Unavailability.UNAVAILABLE_CHARACTER;
                    unavailableData = skin.skinParts[0].partsByCharacter.Count > 1 ? -1 : currentCharMesh;
                    break;
                }
            }

            charMeshID = currentCharMesh;

            _image.sprite = skin.shopInfo.shopIcon;
        }

        AvatarController.ShopInfo packInfo = new AvatarController.ShopInfo(true);
        foreach (SkinController.SkinPartInfo part in skin.skinParts)
        {
            SkinController.SkinPartType type =
                Singleton<SkinController>.Instance.GetSkinPart(part.skinID).skinPartType;

            if (!part.shopInfo.isOpened)
            {
                packInfo.Add(part.shopInfo, type);
            }
            else
            {
                packInfo.AddChainPart(part.shopInfo, type);
            }
        }
        packInfo.Add(skin.shopInfo, SkinController.SkinPartType.NONE);

        packInfo.FixPrice(skin.shopInfo);

        // Equipped is checked against charMeshID, which may be the fallback character chosen
        // above.
        SetPaidStatus(packInfo, skin.shopInfo.isOpened,
            skin.IsOnMe(charMeshID),
            Singleton<PlayerInfo>.Instance.level >= packInfo.level, unavailable, unavailableData);

        HintUpdate();
    }

    private void SetOfferView()
    {
    }

    /// <summary>
    /// Writes the card state and view from one ShopInfo. Order matters: the level locker is shown
    /// first, hidden again for opened items, and the unavailable locker is applied last so it sits
    /// over both.
    /// </summary>
    private void SetPaidStatus(AvatarController.ShopInfo charShopInfo, bool isOpened, bool isEquiped, bool canUnlock, MainMenu.Unavailability unavailable = MainMenu.Unavailability.AVAILABLE, int unavailableData = 1)
    {
        _text.text = charShopInfo.name;

        this.isOpened = isOpened;
        this.isEquiped = isEquiped;
        this.unavailable = unavailable;
        this.unavailableData = unavailableData;

        _priceHint2.enabled = false;

        // Default text is the raw sale price; the branches below replace it for real-money and
        // free items.
        _price.text = charShopInfo.salePrice.ToString();

        cardLocker.HideLocker();
        if (charShopInfo.level > Singleton<PlayerInfo>.Instance.level && unavailable == MainMenu.Unavailability.AVAILABLE)
        {
            cardLocker.ShowLocker(MainMenu.PriceType.PRICE_LEVEL, charShopInfo.level);
        }

        // Real-money prices are held in hundredths: salePrice 199 shows as "1.99" plus the store
        // suffix, or "1.99 USD" when InApp has no suffix.
        if (charShopInfo.money > 0)
        {
            _priceHint.enabled = false;
            _price.text = (charShopInfo.salePrice / 100f).ToString();
            if (Singleton<InApp>.Instance.priceSufix != null)
            {
                _price.text = _price.text + " " + Singleton<InApp>.Instance.priceSufix;
            }
            else
            {
                _price.text += " USD";
            }
        }
        else
        {
            _priceHint.enabled = true;
            // Currency icon priority: gems, then souls; with neither the item is shown as free.
            if (charShopInfo.gemsBoost > 0)
            {
                _priceHint.sprite = AbstractMenu.GetMainMenu().GetPriceSprite(MainMenu.PriceType.PRICE_GEMS);
            }
            else if (charShopInfo.souls > 0)
            {
                _priceHint.sprite = AbstractMenu.GetMainMenu().GetPriceSprite(MainMenu.PriceType.PRICE_SOUL);
            }
            else
            {
                _priceHint.sprite = AbstractMenu.GetMainMenu().GetPriceSprite(MainMenu.PriceType.PRICE_FREE);
                _price.text = Singleton<LocalizationController>.Instance.GetStr("FREE");
            }
        }

        // equseped
        if (isOpened)
        {
            // An opened item shows no price: when equipped the plane shows the "equipped" text,
            // otherwise the plane is hidden and the price text cleared.
            cardLocker.HideLocker(); 
            _priceHint.enabled = false;
            if (isEquiped)
            {
                downPlane.gameObject.SetActive(true);

                Color color = Utils.ToColor(0xFFE000);
                // 180/255 gives about 0.71 opacity for the equipped plane.
                color.a = 180.0f / 255.0f;
                downPlane.color = color;

                _price.text = Singleton<LocalizationController>.Instance.GetStr("equipped");
            }
            else
            {
                downPlane.gameObject.SetActive(false);
                _price.text = string.Empty;
            }
        }
        else
        {
            // view price
            downPlane.gameObject.SetActive(true);
            _price.gameObject.SetActive(true);
        }

        if (unavailable != MainMenu.Unavailability.AVAILABLE)
        {
            cardLocker.ShowUnavalable(unavailable, unavailableData);
        }

        FitPaidIco();
    }

    /// <summary>
    /// Centres the price row (icon, price text and, when _priceHint2 is enabled, a second icon and
    /// text) using each element's width times its x scale.
    /// </summary>
    private void FitPaidIco()
    {
        float p1w = (_priceHint.rectTransform.localScale.x * _priceHint.rectTransform.sizeDelta.x);
        float p2w = (_priceHint2.rectTransform.localScale.x * _priceHint2.rectTransform.sizeDelta.x);

        float hp1 = p1w / 2f;
        float hp2 = p2w / 2f;

        if (_priceHint2.enabled)
        {
            hp1 += -30.3f;
            hp2 += 46.5f;

            _price2.gameObject.SetActive(true);
        }
        else
        {
            _price2.gameObject.SetActive(false);
        }

        bool res = true;

        // fix thousand
        if (_priceHint2.enabled && _price.text.Length >= 4 && _price.text.EndsWith("00"))
        {
            // Only in two-price rows: text of four or more characters ending in "00" is shortened
            // to thousands, so "1500" becomes "1.5K" and "2000" becomes "2K".
            float newLen = (int.Parse(_price.text));
            newLen /= 1000.0f;
            _price.text = newLen.ToString(".#") + "K";
        }

        float tw = Utils.GetWidth(_price, out res) * _price.rectTransform.localScale.x;

        if (_priceHint2.enabled)
        {

            var t2w = Utils.GetWidth(_price2, out res) * _price2.rectTransform.localScale.x;

            // Total row width with 10 units between the two groups; left is where a row of that
            // width starts when centred on 0.
            float total = hp1 + tw + 10f + hp2 + t2w;
            float left = -total / 2f;

            // Each x is an element's centre, stepping right by half the widths of neighbouring
            // elements plus the fixed gaps.
            float p1 = left + p1w / 2f - 3.5f;
            float t1 = p1 + p1w / 2f + tw / 2f;
            float p2 = t1 + tw / 2f + 5f + p2w / 2f + 9.5f;
            float t2 = p2 + p2w / 2f + t2w / 2f;

            _priceHint2.rectTransform.anchoredPosition = new Vector2(p2 - 4f, 17f);
            _price2.rectTransform.anchoredPosition = new Vector2(t2, 11f);

            _priceHint.rectTransform.anchoredPosition = new Vector2(p1 - 4f, 17f);
            _price.rectTransform.anchoredPosition = new Vector2(t1, 11f);
        }
        else
        {
            if (_priceHint.enabled)
            {
                // Single-icon row: the price sits at half the icon width and the icon to its left.
                // Example: icon 40 wide and text 60 wide put the price at 20 and the icon at 20 -
                // 50 - 3.5 = -33.5.
                _priceHint.rectTransform.anchoredPosition = new Vector2(hp1 - (tw + p1w) / 2f - 3.5f, 17f);
                _price.rectTransform.anchoredPosition = new Vector2(hp1, 11f);
            }
            else
            {
                // Without an icon the price text is centred.
                _price.rectTransform.anchoredPosition = new Vector2(0, 11f);
            }
        }
    }

    /// <summary>
    /// Asks HintController whether this card has a pending hint, split by card and part type as in
    /// OnPress, and shows or hides the "!" badge, which is hintText's parent.
    /// </summary>
    public void HintUpdate()
    {
        bool res = false;
        switch (cardType)
        {
            case CardType.TYPE_CHARACTER:
                //character hint
                res = Singleton<HintController>.Instance.GetCharactersHint(skinID);
                break;
            case CardType.TYPE_SKIN:
                //skin hint
                res = Singleton<HintController>.Instance.GetPartsSkinHint(skin.skinID);
                break;
            case CardType.TYPE_PART:
                switch (skinPart.skinPartType)
                {
                    case SkinController.SkinPartType.HAIR:
                    case SkinController.SkinPartType.HAT:
                        //detail hat hint
                        res = Singleton<HintController>.Instance.GetPartsHatHint(skinID);
                        break;
                    case SkinController.SkinPartType.BODY:
                        //detail body hint
                        res = Singleton<HintController>.Instance.GetPartsBodyHint(skinID);
                        break;
                    case SkinController.SkinPartType.FOOT:
                        //detail legs hint
                        res = Singleton<HintController>.Instance.GetPartsLegsHint(skinID);
                        break;
                    default:
                        break;
                }
                break;
            default:
                break;
        }
        if (res)
        {
            //hint exist
            hintEnable = true;
            hintText.text = "!";
            hintText.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            //hint none
            hintEnable = false;
            hintText.transform.parent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// isSellected is set before SetButtonView runs, so selecting refreshes the view even without
    /// force.
    /// </summary>
    public void Sellect()
    {
        Sellect(false);
    }

    /// <summary>
    /// Passes the previous selection state as force: isSellected is cleared first, so only a card
    /// that was selected gets refreshed.
    /// </summary>
    public void DeSellect()
    {
        DeSellect(isSellected);
    }

    public void Sellect(bool forceUpdate)
    {
        isSellected = true;
        sellectGlow.gameObject.SetActive(true);
        // Enlarged by 10% and moved last among its siblings so it draws over neighbouring cards.
        this.transform.localScale = new Vector3(1.1f, 1.1f, 1);
        this.transform.SetAsLastSibling();

        SetButtonView(forceUpdate);
        Singleton<GUIController>.Instance.OnClickPlay();
    }

    public void DeSellect(bool forceUpdate)
    {
        isSellected = false;
        sellectGlow.gameObject.SetActive(false);
        this.transform.localScale = Vector3.one;

        SetButtonView(forceUpdate);
    }
}
