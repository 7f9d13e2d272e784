/*
 * Shop panel for hat skin parts. BuildPanel sizes the grid for all hats, and CreateShopCards lays
 * the cards out row by row with a price used for sorting. OnSellectPress either selects an owned
 * part, buys it with in-game currency, or starts a store purchase when the part has a real-money
 * price. Buying the last missing part of a skin also marks the parent skin as owned.
 */
using UnityEngine;
using UnityEngine.UI;

public class HatPanel : CardPanel {

    public override void BuildPanel(float width, OnCardSellected onCardSellected)
    {
        this.onCardSellected = onCardSellected;
        BuildMenu(width, Singleton<SkinController>.Instance.FullHatsCount(), 9.5f);

        shopBack.anchoredPosition = new Vector2(shopBack.anchoredPosition.x, 0);
    }

    public override float CreateShopCards(int cardsW, int cardsH, int maxCard, Vector2 cardSize, Vector2 shift)
    {
        this.cardsW = cardsW;
        this.cardSize = cardSize;
        this.shift = shift;

        int cardCounter = 0;
        // Fills rows top to bottom and left to right, and cells past maxCard stay empty. For
        // example, with cardsW 3, counter 5 (hat index 4) lands at column 1, row 1.
        for (int i = 0; i < cardsH; i++)
        {
            for (int j = 0; j < cardsW; j++)
            {
                cardCounter++;
                if (cardCounter <= maxCard)
                {
                    ShopCard card = Instantiate(shopCard);

                    shopCards[j][i] = card;

                    card.cardType = ShopCard.CardType.TYPE_PART;
                    card.subType = 1;

                    card.skinID = Singleton<SkinController>.Instance.GetHat(cardCounter - 1).skinID;
                    card.index = new Vector2(j, i);

                    card.onPressCallback = onPressCallback;

                    card.transform.SetParent(shopBack);

                    card.transform.localScale = Vector3.one;
                    // x adds half the template card's width, and rows step downward with negative
                    // y.
                    card.transform.localPosition = new Vector3(j * cardSize.x + shift.x + shopCard.size.x / 2, -i * cardSize.y - shift.y, 0);

                    card.SetButtonView(true);

                    SkinController.SkinPartInfo curInfo = Singleton<SkinController>.Instance.GetSkinPart(card.skinID);

                    // The sort key adds money × 35000, gemsBoost × PlayerInfo.gemsToSoul and
                    // souls.
                    card.fixedPrice = (int)(curInfo.shopInfo.money * (35000) + curInfo.shopInfo.gemsBoost * PlayerInfo.gemsToSoul + curInfo.shopInfo.souls);

                    // Dictionary Add throws if two cards share a skin ID.
                    cardsBySkinID.Add(card.skinID, card);
                }
            }
        }
        SellectCard(new int[] { -1 });
        return SortByPrice();
    }

    public override bool OnSellectPress(int sellectedCard)
    {
        this.sellectedCard = sellectedCard;

        int iSkin = sellectedCard;
        SkinController.SkinPartInfo cI = Singleton<SkinController>.Instance.GetSkinPart(iSkin);
        
        int canBuy = 0;

        // Owned parts get canBuy 5, so they are selected without the buy animation. For parts not
        // owned, a positive CheckPrice result counts as buyable.
        if (cI.shopInfo.isOpened)
        {
            canBuy = 5;
        }
        else
        {
            canBuy = CheckPrice(cI.shopInfo);
        }
        if (canBuy > 0)
        {
            if (!cI.shopInfo.isOpened) {
                AbstractMenu.GetMainMenu().charMesh.BuyPlay(canBuy);
            }
            
            cI.shopInfo.isOpened = true;
            
            SkinController.SkinInfo si = Singleton<SkinController>.Instance.GetSkin(cI.parentSkin);
            if (si != null) {
                if (!si.shopInfo.isOpened) {
                    bool allOpened = true;
                    foreach(var subSkin in si.skinParts) {
                        if (!subSkin.shopInfo.isOpened) {
                            allOpened = false;
                            break;
                        }
                    }
                    if (allOpened) {
                        si.shopInfo.isOpened = true;
                    }
                }
            }
            
            Utils.RemoveDissalowedSkinPart(cI, Singleton<PlayerInfo>.Instance.skinParts);
            SellectCard(true, new int[] { iSkin });
        }
        else if (cI.shopInfo.money > 0)
        {
            Singleton<PopUpController>.Instance.ShowPopUp("Purchasing", true);

            // The product ID is built from panelID and the part name, lowercased with spaces
            // turned into dots. The method returns true while the store purchase runs.
            Singleton<InApp>.Instance.PurchaceNonConsumable("srmo.skinpart" + this.panelID + "." + cI.shopInfo.name.ToLower().Replace(" ", "."), null, true);
            return true;
        }
        return canBuy > 0;
    }

    public override void Show()
    {
        base.Show();

        SellectCard(true, new int[] { -1 });
    }

    public override void Hide()
    {
        base.Hide();
    }
}
