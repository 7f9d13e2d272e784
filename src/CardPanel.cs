/*
 * Builds and runs a scrollable grid of shop cards, one card per index into the avatar list. Cards
 * are created in grid order, then laid out again cheapest first by a combined price score. A press
 * goes through onPressCallback to SellectCard, which highlights the card, updates the opened
 * counter and notifies onCardSellected. OnSellectPress then either pays for the character with its
 * attached skin, hair and parts through CheckPrice, or starts a store purchase. BuildMenu must run
 * once before selection works, because it fills shopCards and cardsBySkinID. Show records the
 * current character, and Hide puts the saved character and skin parts back on the main menu mesh.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class CardPanel : MonoBehaviour {

    /// <summary>
    /// Raised by SellectCard with the selected card id; SellectCard always passes false for
    /// ignoreWindow.
    /// </summary>
    public delegate void OnCardSellected(int cardID, bool ignoreWindow);
    public OnCardSellected onCardSellected;

    /// <summary>
    /// Cards indexed [column][row] by the slot they were created in, not by their sorted position;
    /// onPressCallback resolves a card's stored index through this array.
    /// </summary>
    public ShopCard[][] shopCards;
    [SerializeField]
    protected ShopCard shopCard;
    [SerializeField]
    protected Text collectCounter;
    [SerializeField]
    private RectTransform cardPanelMask;
    [SerializeField]
    public RectTransform shopBack;
    protected bool isShow = false;
    public int panelID = -1;
    public int previewCharacterID = -1;
    /// <summary>
    /// Every created card, keyed by its skinID. CreateShopCards fills it once, and a second fill
    /// with the same ids would throw on Add.
    /// </summary>
    protected Dictionary<int, ShopCard> cardsBySkinID = new Dictionary<int, ShopCard>();

    /// <summary>
    /// Column count, card size and origin offset, cached by CreateShopCards so that SortByPrice can
    /// lay the cards out again.
    /// </summary>
    protected int cardsW;
    protected Vector2 cardSize;
    protected Vector2 shift;

    [SerializeField]
    private Image glowImage;

    /// <summary>
    /// A value of -1 selects the smaller horizontal offset in BuildMenu; any other value adds
    /// another 30 units to the shift.
    /// </summary>
    [SerializeField]
    private int slideLockSide;

    public bool isBuilded {
        get;
        protected set;
    }

    /// <summary>
    /// Index into the avatar list of the last chosen card, set by presses, OnSellectPress and
    /// SellectCard.
    /// </summary>
    public int sellectedCard {
        get; protected set;
    }

    private CustomScroller customScroller;
    void Start() {
        customScroller = shopBack.GetComponent<CustomScroller>();
    }

    /// <summary>
    /// True while the scroller disallows screen sliding. customScroller is assigned in Start, so
    /// reading this earlier fails.
    /// </summary>
    public bool scrolling {
        get {
            return !customScroller.allowScreenSlide;
        }
    }

    /// <summary>
    /// Fades the glow in as content remains below the visible area. Remaining content is shopBack
    /// height minus scroll position, and alpha rises from 0 to 1 over 150 units past the panel
    /// height. With an 800 panel, remaining 1025 gives 75/150 = 0.5, and remaining 1100 or more
    /// gives 1.
    /// </summary>
    void CheckShopGlow() {
        float fadeDistance = 150;
        float overflow = Mathf.Clamp((shopBack.sizeDelta.y - shopBack.anchoredPosition.y) - (GetComponent<RectTransform>().sizeDelta.y + fadeDistance), -fadeDistance, fadeDistance);
        if ((shopBack.sizeDelta.y - shopBack.anchoredPosition.y) < GetComponent<RectTransform>().sizeDelta.y + fadeDistance) {
            glowImage.color = new Color(glowImage.color.r, glowImage.color.g, glowImage.color.b, 0);
        } else {
            glowImage.color = new Color(glowImage.color.r, glowImage.color.g, glowImage.color.b, overflow / fadeDistance);
        }
    }

    void LateUpdate() {
        CheckShopGlow();
    }

    public virtual void BuildPanel(float width, OnCardSellected onCardSellected) {

    }

    /// <summary>
    /// Looks up the card index in the avatar list and builds the combined shop info for that
    /// character.
    /// </summary>
    public virtual AvatarController.ShopInfo GetFixShop(int sellectedCard, bool ignoreOpened = true) {
        return this.GetFixShop(Singleton<GameController>.Instance.avatarController.charAvatars[sellectedCard], ignoreOpened);
    }

    /// <summary>
    /// Gathers the attached skin's parts, the skin itself, the character's default hair and the
    /// character into one new CharShopInfo, then calls FixPrice with the original info. With
    /// ignoreOpened true, parts that are already opened go through AddChainPart instead of Add.
    /// Passing false, as CreateShopCards does, sends every part through Add. The cast throws if
    /// shopInfo is not a CharShopInfo.
    /// </summary>
    public virtual AvatarController.ShopInfo GetFixShop(AvatarController.ShopInfo shopInfo, bool ignoreOpened = true) {
        AvatarController.CharShopInfo avShopInfo = (AvatarController.CharShopInfo)shopInfo;
        SkinController.SkinInfo skin = Singleton<SkinController>.Instance.GetSkin(avShopInfo.skinAttached);
        SkinController.SkinPartInfo hair = Singleton<SkinController>.Instance.GetDefaultHair(avShopInfo.itemID);
        AvatarController.CharShopInfo fixedShopInfo = new AvatarController.CharShopInfo(true);
        if (skin != null) {

            foreach (var skinPart in skin.skinParts) {
                SkinController.SkinPartType skinPartType = Singleton<SkinController>.Instance.GetSkinPart(skinPart.skinID).skinPartType;
                if (!skinPart.shopInfo.isOpened || !ignoreOpened) {
                    fixedShopInfo.Add(skinPart.shopInfo, skinPartType);
                } else {
                    fixedShopInfo.AddChainPart(skinPart.shopInfo, skinPartType);
                }

            }
            fixedShopInfo.Add(skin.shopInfo, SkinController.SkinPartType.NONE);
        }
        if (hair != null) {
            if (!hair.shopInfo.isOpened || !ignoreOpened) {
                fixedShopInfo.Add(hair.shopInfo, SkinController.SkinPartType.HAIR);
            } else {
                fixedShopInfo.AddChainPart(hair.shopInfo, SkinController.SkinPartType.HAIR);
            }
        }
        fixedShopInfo.Add(avShopInfo, SkinController.SkinPartType.CHARACTER);
        fixedShopInfo.FixPrice(avShopInfo);
        fixedShopInfo.skinAttached = avShopInfo.skinAttached;
        return fixedShopInfo;
    }

    /// <summary>
    /// Returns true when the character was unlocked or a store purchase began, and false when
    /// nothing could be paid.
    /// </summary>
    public virtual bool OnSellectPress(int sellectedCard) {
        this.sellectedCard = sellectedCard;
        int sellCharID = sellectedCard;
        AvatarController.CharShopInfo avShopInfo = Singleton<GameController>.Instance.avatarController.charAvatars[sellCharID];
        AvatarController.CharShopInfo fixedShopInfo = (AvatarController.CharShopInfo)GetFixShop(sellCharID);
        fixedShopInfo.skinAttached = avShopInfo.skinAttached;
        int price = 0;
        // An already opened combination gets the nonzero marker 5, so it takes the unlock branch
        // with nothing charged and no buy animation. Otherwise CheckPrice charges the player and
        // returns 1, 2 or 3 for souls, gems or money, or 0.
        if (fixedShopInfo.isOpened) {
            price = 5;
        } else {
            price = CheckPrice(fixedShopInfo);
        }
        if (price > 0) {
            if (!fixedShopInfo.isOpened) {
                AbstractMenu.GetMainMenu().charMesh.BuyPlay(price);
            }
            avShopInfo.isOpened  = true;
            AvatarController.CharShopInfo charToSave = Singleton<GameController>.Instance.avatarController.charAvatars[sellCharID];
            Singleton<PlayerInfo>.Instance.UnlockCharacter(charToSave.itemID);
            Singleton<PlayerInfo>.Instance.currentCharacter = charToSave.itemID;
            SkinController.SkinInfo skin = Singleton<SkinController>.Instance.GetSkin(charToSave.skinAttached);
            charToSave.isOpened = true;
            // The equipped parts are rebuilt from scratch. Only parts of this skin that have an
            // entry for the character's name, or that are hair, are kept.
            Singleton<PlayerInfo>.Instance.skinParts.Clear();
            if (skin != null) {
                skin.shopInfo.isOpened = true;
                foreach (var skinPart in skin.skinParts) {
                    skinPart.shopInfo.isOpened = true;
                    if (skinPart.partsByCharacter.ContainsKey(charToSave.name) || skinPart.skinPartType == SkinController.SkinPartType.HAIR) {
                        Singleton<PlayerInfo>.Instance.skinParts[skinPart.skinPartType] = skinPart.skinID;
                    }
                }
                Singleton<PlayerInfo>.Instance.currentSkin = skin.skinID;
            } else {
                Singleton<PlayerInfo>.Instance.currentSkin = -1;
            }

            // This is written after the skin parts, so the default hair replaces any skin entry of
            // the same part type.
            var hair = Singleton<SkinController>.Instance.GetDefaultHair(charToSave.itemID);
            if (hair != null) {
                hair.shopInfo.isOpened = true;
                Singleton<PlayerInfo>.Instance.skinParts[hair.skinPartType] = hair.skinID;
            }

            SellectCard(true, sellCharID);
        } else if (fixedShopInfo.money > 0) {
            Singleton<PopUpController>.Instance.ShowPopUp("Purchasing");
            Singleton<InApp>.Instance.PurchaceNonConsumable("srmo.character." + fixedShopInfo.name.ToLower().Replace(' ', '.'));
            return true;
        }

        return price > 0;
    }

    /// <summary>
    /// Lays out count cards once; later calls, or a count of zero, do nothing. Columns are width
    /// over card width, rounded up only when the fraction exceeds 0.6. Width 740 with 200-wide
    /// cards gives 3.7, so 4 columns, while 700 gives 3.5, so 3. Rows are count over columns
    /// rounded up, so 10 cards in 3 columns take 4 rows.
    /// </summary>
    public void BuildMenu(float width, int count, float angle) {
        if (isBuilded || count == 0)
            return;
        float cardWidth = shopCard.size.x;
        float cardHeight = shopCard.size.y;
        float columnsFit = width / cardWidth;
        int cardsW = (int)columnsFit;//Скок умещается по ширине меню
        if (columnsFit % 1 > 0.6f)
            cardsW = (int)Math.Ceiling(columnsFit);
        int cardsH = (int)Mathf.Ceil(count / (float)cardsW);
        shopCards = new ShopCard[cardsW][];
        for (int w = 0; w < shopCards.Length; w++) { shopCards[w] = new ShopCard[cardsH]; }
        float y = 15 + 11; //Y в позиции верхнего магазина
        float x = shopBack.rect.width / 2 - (cardsW * cardWidth) / 2;//Опять же для обертывания на случай меньшего экрана и для раположения в самом центре высоким I
        // CreateShopCards returns the lowest card's y. Negated, it gives the content depth, and
        // shopBack's height is that depth plus one card and 250 units of padding.
        float height = -CreateShopCards(cardsW, cardsH, count, new Vector2(cardWidth, cardHeight), new Vector2(x, y));
        // x is negative when the grid is wider than shopBack. The mask then widens by twice that
        // overflow, and shopBack moves right by it to offset the negative x.
        cardPanelMask.sizeDelta = new Vector2((x < 0 ? -x * 2 : 0), cardPanelMask.sizeDelta.y);
        Vector2 size = shopBack.sizeDelta;
        shopBack.anchoredPosition = new Vector2(x > 0 ? shopBack.anchoredPosition.x : -x, shopBack.anchoredPosition.y);
        shopBack.sizeDelta = new Vector2((size.x), height + shopCard.size.y + 250f);
        isBuilded = true;
        float glowAdd = 5;
        // The glow spans the grid width less 5 units on each side and follows the same horizontal
        // offset.
        glowImage.rectTransform.anchoredPosition = new Vector2(x + glowAdd + (x < 0 ? -x : 0), glowImage.rectTransform.anchoredPosition.y);
        glowImage.rectTransform.sizeDelta = new Vector2(cardsW * cardWidth - glowAdd * 2, glowImage.rectTransform.sizeDelta.y);
        CheckShopGlow();
        // Both branches widen the mask by 60. The -1 branch shifts content and glow right by 15,
        // and any other value shifts them by 45.
        if (slideLockSide == -1) {
            cardPanelMask.sizeDelta = new Vector2(cardPanelMask.sizeDelta.x + 15f * 4, cardPanelMask.sizeDelta.y);
            shopBack.anchoredPosition = new Vector2(shopBack.anchoredPosition.x + 15f, shopBack.anchoredPosition.y);
            glowImage.rectTransform.anchoredPosition = new Vector2(glowImage.rectTransform.anchoredPosition.x + 15f, glowImage.rectTransform.anchoredPosition.y);
        } else {
            cardPanelMask.sizeDelta = new Vector2(cardPanelMask.sizeDelta.x + 30 + 30, cardPanelMask.sizeDelta.y);
            shopBack.anchoredPosition = new Vector2(shopBack.anchoredPosition.x + 15f + 30, shopBack.anchoredPosition.y);
            glowImage.rectTransform.anchoredPosition = new Vector2(glowImage.rectTransform.anchoredPosition.x + 15f + 30, glowImage.rectTransform.anchoredPosition.y);
        }
    }

    
    /// <summary>
    /// Instantiates up to maxCard cards row by row, giving each the next skinID from 0, a grid
    /// index and the press callback, then sorts them. fixedPrice is taken with ignoreOpened false
    /// and puts every currency on one scale: each money unit counts 35000 and each gem counts
    /// gemsToSoul souls. So 1 money, 2 gems at a rate of 10 and 50 souls score 35070.
    /// </summary>
    public virtual float CreateShopCards(int cardsW, int cardsH, int maxCard, Vector2 cardSize, Vector2 shift) {
        this.cardsW = cardsW;
        this.cardSize = cardSize;
        this.shift = shift;
        int counter = 0;
        for (int cardY = 0; cardY < cardsH; cardY++) {
            for (int cardX = 0; cardX < cardsW; cardX++) {
                // Cells past maxCard stay null in shopCards, such as the last two cells of a 3 by
                // 4 grid holding 10 cards.
                if (++counter <= maxCard) {
                    ShopCard card = GameObject.Instantiate(shopCard);
                    shopCards[cardX][cardY] = card;
                    card.skinID = counter - 1;
                    card.index = new Vector2(cardX, cardY);
                    card.onPressCallback = new ShopCard.OnPressCallback(onPressCallback);
                    card.transform.SetParent(shopBack);
                    card.transform.localScale = Vector3.one;
                    card.transform.localPosition = new Vector3(cardX * cardSize.x + shift.x + shopCard.size.x / 2, -cardY * cardSize.y - shift.y, 0);
                    card.SetButtonView(true);
                    AvatarController.ShopInfo fixedShopInfo = this.GetFixShop(card.skinID, false);
                    card.fixedPrice = (int)((IntEnc)(fixedShopInfo.money * 35000) + (IntEnc) fixedShopInfo.gemsBoost * PlayerInfo.gemsToSoul + fixedShopInfo.souls);
                    cardsBySkinID.Add(card.skinID, card);
                }
            }
        }
        return SortByPrice();
    }

    /// <summary>
    /// Sorts the cards by fixedPrice, ascending, and places them row by row with the cached grid
    /// values, so the cheapest sits at top left. Returns the y of the last card, which lies in the
    /// lowest row, or 0 when there are no cards.
    /// </summary>
    public float SortByPrice() {
        List<ShopCard> values = new List<ShopCard>();
        foreach (KeyValuePair<int, ShopCard> entry in cardsBySkinID) {
            values.Add(entry.Value);
        }
        values.Sort((a, b) => {
            return a.fixedPrice - b.fixedPrice;
        });
        int cardX = 0, cardY = 0;
        foreach (ShopCard card in values) {
            card.transform.localPosition = new Vector3(cardX * cardSize.x + shift.x + shopCard.size.x / 2, -cardY * cardSize.y - shift.y, 0);
            if (++cardX >= cardsW) {
                cardX = 0;
                cardY++;
            }
        }
        return values.Count == 0 ? 0 : values[values.Count - 1].GetComponent<RectTransform>().anchoredPosition.y;
    }

    /// <summary>
    /// Maps the pressed card's stored grid index back to its skinID. Pressing the card that is
    /// already selected does nothing.
    /// </summary>
    protected void onPressCallback(Vector2 index) {
        int skinID = shopCards[(int)index.x][(int)index.y].skinID;
        if (sellectedCard != skinID) {
            sellectedCard = skinID;
            SellectCard(sellectedCard);
        }
    }

    /// <summary>
    /// Checks that the player level is high enough, then tries souls, gems and money in that order.
    /// It charges salePrice from the first currency whose price field is positive and whose balance
    /// covers it. It returns 1, 2 or 3 for the currency used, or 0 with nothing charged. A gem
    /// payment also adds salePrice times gemsToSoul to spendsouls.
    /// </summary>
    public int CheckPrice(AvatarController.ShopInfo avShopInfo) {
        if (avShopInfo.level <= Singleton<PlayerInfo>.Instance.level) {
            if (avShopInfo.souls > 0 && avShopInfo.salePrice <= Singleton<PlayerInfo>.Instance.souls) {
                Singleton<PlayerInfo>.Instance.spendsouls += avShopInfo.salePrice;
                Singleton<PlayerInfo>.Instance.souls -= avShopInfo.salePrice;
                return 1;
            } else if (avShopInfo.gemsBoost > 0 && avShopInfo.salePrice <= Singleton<PlayerInfo>.Instance.gems) {
                Singleton<PlayerInfo>.Instance.spendsouls += (IntEnc) avShopInfo.salePrice * PlayerInfo.gemsToSoul;
                Singleton<PlayerInfo>.Instance.gems -= avShopInfo.salePrice;
                return 2;
            } else if (avShopInfo.money > 0 && avShopInfo.salePrice <= Singleton<PlayerInfo>.Instance.money) {
                Singleton<PlayerInfo>.Instance.money -= avShopInfo.salePrice;
                return 3;
            }
        }
        return 0;
    }

    /// <summary>
    /// Makes the same checks and returns the same codes as CheckPrice without charging, and returns
    /// 0 for anything already opened.
    /// </summary>
    public int CheckPriceNoBuy(AvatarController.ShopInfo avShopInfo) {
        if (avShopInfo.isOpened) { return 0; }
        if (avShopInfo.level <= Singleton<PlayerInfo>.Instance.level) {
            if (avShopInfo.souls > 0 && avShopInfo.salePrice <= Singleton<PlayerInfo>.Instance.souls) {
                return 1;
            } else if (avShopInfo.gemsBoost > 0 && avShopInfo.salePrice <= Singleton<PlayerInfo>.Instance.gems) {
                return 2;
            } else if (avShopInfo.money > 0 && avShopInfo.salePrice <= Singleton<PlayerInfo>.Instance.money) {
                return 3;
            }
        }
        return 0;
    }

    public void SellectCard(params int[] skinIDs) {
        SellectCard(false, skinIDs);
    }

    /// <summary>
    /// Each id selects its own card and deselects every other, then fires onCardSellected, so with
    /// several ids only the last stays selected. With no ids, all cards are deselected. The counter
    /// then shows opened over total, such as 3/10.
    /// </summary>
    public void SellectCard(bool forceUpd, params int[] skinIDs) {
        int openedCards = 0;
        if (skinIDs.Length > 0) {
            for (int i = 0; i < skinIDs.Length; i++) {
                int skinID = skinIDs[i];
                foreach (var item in cardsBySkinID) {
                    if (item.Key == skinID) {
                        item.Value.Sellect(forceUpd);
                    } else {
                        item.Value.DeSellect(forceUpd);
                    }
                }
                if (onCardSellected != null)
                    onCardSellected(skinID, false);
                if (sellectedCard != skinID) {
                    sellectedCard = skinID;
                }
            }
            if (collectCounter != null) {
                foreach (var item in cardsBySkinID) {
                    if (item.Value.isOpened) openedCards++;
                }
            }
        } else {
            foreach (var item in cardsBySkinID) {
                item.Value.DeSellect();
                if (item.Value.isOpened) openedCards++;
            }
        }
        if (collectCounter != null)
            collectCounter.text = "" + openedCards + "/" + cardsBySkinID.Count;
    }


    /// <summary>
    /// Returns null when no card has that skinID.
    /// </summary>
    public ShopCard GetCard(int skinID) {
        ShopCard ret = null;
        cardsBySkinID.TryGetValue(skinID, out ret);
        return ret;
    }

    /// <summary>
    /// Stores the current character as the preview baseline that Hide compares against.
    /// </summary>
    public virtual void Show() {
        CheckShopGlow();
        gameObject.SetActive(true);
        isShow = true;
        previewCharacterID = (int)Singleton<PlayerInfo>.Instance.currentCharacter;
        if (collectCounter != null) {
            collectCounter.gameObject.SetActive(true);
        }
    }

    public virtual void Hide() {
        // If previewCharacterID no longer matches the current character, the menu mesh is reset to
        // the current character.
        if (previewCharacterID != (int)Singleton<PlayerInfo>.Instance.currentCharacter) {
            AbstractMenu.GetMainMenu().SetCharMesh((int)Singleton<PlayerInfo>.Instance.currentCharacter);
        }
        previewCharacterID = (int)Singleton<PlayerInfo>.Instance.currentCharacter;
        // Runs only after Show. It strips the mesh, reapplies each saved skin part, then moves the
        // parts onto the UICharacter layer.
        if (isShow) {
            Singleton<SkinController>.Instance.UndressAllFromCharacter(AbstractMenu.GetMainMenu().charMesh);
            foreach (KeyValuePair<SkinController.SkinPartType, IntEnc> skinPart in Singleton<PlayerInfo>.Instance.skinParts) {
                Singleton<SkinController>.Instance.LoadSkinPartOnCharacter((int)Singleton<PlayerInfo>.Instance.currentCharacter,
                    AbstractMenu.GetMainMenu().charMesh, skinPart.Value, null, UnityEngine.SkinQuality.Bone4, true);
            }
            AbstractMenu.GetMainMenu().charMesh.MovePartsOnLayer("UICharacter");
        }
        isShow = false;
        gameObject.SetActive(false);
        if (collectCounter != null) {
            collectCounter.gameObject.SetActive(false);
        }
    }
}
