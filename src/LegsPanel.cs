/*
 * Legs version of the hat shop panel. It reuses the hat panel's selection, buying, Show and Hide
 * behaviour and changes only what fills the grid: the count comes from FullLegsCount, the skin IDs
 * from GetLegs, and cards get subType 3 instead of 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class LegsPanel : HatPanel {

    public override void BuildPanel(float width, OnCardSellected onCardSellected)
    {
        this.onCardSellected = onCardSellected;
        BuildMenu(width, Singleton<SkinController>.Instance.FullLegsCount(), 9.5f);
        shopBack.anchoredPosition = new Vector2(shopBack.anchoredPosition.x, 0);
    }

    public override float CreateShopCards(int cardsW, int cardsH, int maxCard, Vector2 cardSize, Vector2 shift)
    {
        this.cardsW = cardsW;
        this.cardSize = cardSize;
        this.shift = shift;

        int cardCounter = 0;
        for (int i = 0; i < cardsH; i++)
        {
            for (int j = 0; j < cardsW; j++)
            {
                // Uses the same row-major layout and pricing as the hat panel, with cardCounter −
                // 1 as the index into the legs list.
                cardCounter++;
                if (cardCounter <= maxCard)
                {
                    ShopCard card = Instantiate(shopCard);

                    shopCards[j][i] = card;

                    card.cardType = ShopCard.CardType.TYPE_PART;
                    card.subType = 3;

                    card.skinID = Singleton<SkinController>.Instance.GetLegs(cardCounter - 1).skinID;
                    card.index = new Vector2(j, i);

                    card.onPressCallback = onPressCallback;

                    card.transform.SetParent(shopBack);

                    card.transform.localScale = Vector3.one;
                    card.transform.localPosition = new Vector3(j * cardSize.x + shift.x + shopCard.size.x / 2, -i * cardSize.y - shift.y, 0);

                    card.SetButtonView(true);

                    SkinController.SkinPartInfo curInfo = Singleton<SkinController>.Instance.GetSkinPart(card.skinID);

                    card.fixedPrice = (int)(curInfo.shopInfo.money * (35000) + curInfo.shopInfo.gemsBoost * PlayerInfo.gemsToSoul + curInfo.shopInfo.souls);

                    // Duplicate skin IDs would make Add throw.
                    cardsBySkinID.Add(card.skinID, card);
                }
            }
        }
        SellectCard(new int[] { -1 });
        return SortByPrice();
    }
}
