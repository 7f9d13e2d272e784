/*
 * Shop panel of whole skins. CreateShopCards makes one card per skin id, leaving out some ids,
 * gives each card a comparable price, and sorts the cards by it. GetFixShop works out a skin's
 * price as one ShopInfo built from its parts and the skin's own entry. OnSellectPress either pays
 * and equips the whole skin, replacing the player's equipped parts, or starts a store purchase for
 * items priced in money; its return value tells ShopRightMenu whether to open the "MoreGems"
 * popup.
 */
using UnityEngine;

public class SkinPanel : CardPanel
{
    /// <summary>
    /// Skin ids with no card; a skin id is the running card count minus one.
    /// </summary>
    int[] skipedSkins = new int[] { 0, 22 };

    public override void BuildPanel(float width, OnCardSellected onCardSellected)
    {
        this.onCardSellected = onCardSellected;
        BuildMenu(width, Singleton<SkinController>.Instance.FullSkinCount(), 9.5f);
        // Sets the card container's vertical anchored position back to 0.
        shopBack.anchoredPosition = new Vector2(shopBack.anchoredPosition.x, 0);
    }

    public override float CreateShopCards(int cardsW, int cardsH, int maxCard, Vector2 cardSize, Vector2 shift)
    {

        this.cardsW = cardsW;
        this.cardSize = cardSize;
        this.shift = shift;
        // cardCount goes up before it is used, so the first grid cell gets skin id 1 and ids run
        // up to maxCard - 1; id 22 is skipped and its grid cell gets no card.
        int cardCount = 1;
        for (int j = 0; j < cardsH; j++)
        {
            for (int i = 0; i < cardsW; i++)
            {
                cardCount++;
                if (cardCount <= maxCard)
                {
                    bool skip = false;
                    foreach (int skipCardId in skipedSkins)
                    {
                        if (skipCardId + 1 == cardCount)
                        {
                            skip = true;
                            break;
                        }
                    }
                    if (skip) continue;

                    ShopCard newCard = Instantiate(shopCard);
                    shopCards[i][j] = newCard;
                    shopCards[i][j].cardType = ShopCard.CardType.TYPE_SKIN;
                    newCard.skinID = cardCount - 1;
                    newCard.index = new Vector2(i, j);
                    newCard.onPressCallback = onPressCallback;
                    newCard.transform.SetParent(shopBack);
                    newCard.transform.localScale = Vector3.one;
                    newCard.transform.localPosition = new Vector3(
                        i * cardSize.x + shift.x + shopCard.size.x / 2, -j * cardSize.y - shift.y, 0);
                    newCard.SetButtonView(true);

                    AvatarController.ShopInfo shopInfo = GetFixShop(newCard.skinID, false);

                    // Single number used to compare cards, made from money, gems and souls, e.g. a
                    // skin costing only 500 souls gets 500.
                    newCard.fixedPrice = (int)(shopInfo.money * 35000 + shopInfo.gemsBoost * PlayerInfo.gemsToSoul + shopInfo.souls);

                    cardsBySkinID.Add(newCard.skinID, newCard);
                }
            }
        }

        return SortByPrice();
    }

    /// <summary>
    /// Looks up the skin's ShopInfo by skin id and prices it with the overload below.
    /// </summary>
    public override AvatarController.ShopInfo GetFixShop(int sellectedCard, bool ignoreOpened = true)
    {
        // Fix price for actual skin
        return GetFixShop(Singleton<SkinController>.Instance.GetSkin(sellectedCard).shopInfo, ignoreOpened);
    }

    /// <summary>
    /// With ignoreOpened true, parts the player already opened go through AddChainPart instead of
    /// Add; with false, every part is added in full. Card prices use false, while buying uses the
    /// default true.
    /// </summary>
    public override AvatarController.ShopInfo GetFixShop(AvatarController.ShopInfo shopInfo, bool ignoreOpened = true)
    {
        SkinController.SkinInfo skin = Singleton<SkinController>.Instance.GetSkin(shopInfo.itemID);
        AvatarController.ShopInfo newShopInfo = new AvatarController.ShopInfo(true);
        foreach (SkinController.SkinPartInfo skinPart in skin.skinParts)
        {
            SkinController.SkinPartType partType = Singleton<SkinController>.Instance.GetSkinPart(skinPart.skinID).skinPartType;
            if (!skinPart.shopInfo.isOpened || !ignoreOpened)
            {
                newShopInfo.Add(skinPart.shopInfo, partType);
            }
            else
            {
                newShopInfo.AddChainPart(skinPart.shopInfo, partType);
            }
        }
        // The skin's own ShopInfo is added last, with type NONE, after its parts.
        newShopInfo.Add(skin.shopInfo, SkinController.SkinPartType.NONE);

        newShopInfo.FixPrice(skin.shopInfo);

        return newShopInfo;
    }

    public override bool OnSellectPress(int sellectedCard)
    {
        this.sellectedCard = sellectedCard;
        int skinID = sellectedCard;

        SkinController.SkinInfo skin = Singleton<SkinController>.Instance.GetSkin(skinID);
        AvatarController.ShopInfo shopInfo = GetFixShop(skinID);

        int price = 0;
        // A fully opened skin gets the fixed price 5 and skips CheckPrice, so reselecting it
        // equips it again.
        if (shopInfo.isOpened)
        {
            price = 5;
        }
        else
        {
            price = CheckPrice(shopInfo);
        }

        if (price > 0)
        {
            // The buy effect plays only on the first purchase, before the skin is marked opened.
            if (!skin.shopInfo.isOpened)
            {
                AbstractMenu.GetMainMenu().charMesh.BuyPlay(price);
            }

            skin.shopInfo.isOpened = true;
            // Equipping a skin replaces every equipped part with the character's default hair plus
            // the skin's parts, and opens each part.
            Singleton<PlayerInfo>.Instance.skinParts.Clear();
            SkinController.SkinPartInfo defHair = Singleton<SkinController>.Instance.GetDefaultHair(Singleton<PlayerInfo>.Instance.currentCharacter);
            if (defHair != null)
            {
                Singleton<PlayerInfo>.Instance.skinParts[defHair.skinPartType] = defHair.skinID;
            }
            foreach (SkinController.SkinPartInfo skinPart in skin.skinParts)
            {
                skinPart.shopInfo.isOpened = true;
                Utils.RemoveDissalowedSkinPart(skinPart, Singleton<PlayerInfo>.Instance.skinParts);
            }
            Singleton<PlayerInfo>.Instance.currentSkin = skin.skinID;
            SellectCard(true, skinID);
        }
        else
        {
            // Items priced in real money start a store purchase and return true so no popup opens;
            // the product id is the name in lower case with spaces turned into dots, e.g. "Red
            // Knight" gives "srmo.skin.red.knight".
            if (shopInfo.money > 0)
            {
                Singleton<PopUpController>.Instance.ShowPopUp("Purchasing");
                Singleton<InApp>.Instance.PurchaceNonConsumable("srmo.skin."+shopInfo.name.ToLower().Replace(' ', '.'));
                return true;
            }
        }
        return price > 0;
    }

    public override void Show()
    {
        base.Show();
        // Opening the panel selects card id -1, a negative id, so no skin starts selected.
        SellectCard(true, -1);
    }
    public override void Hide()
    {
        base.Hide();
    }
}
