/*
 * Shop panel for full-body skins, built on HatPanel's grid. BuildPanel sizes the menu from the
 * number of bodies. CreateShopCards then fills the grid row by row, sets a price on each card,
 * indexes the cards by skinID and returns the result of sorting them by price.
 */
using UnityEngine;
using UnityEngine.UI;

public class BodyPanel : HatPanel
{
    public override void BuildPanel(float width, CardPanel.OnCardSellected onCardSellected)
    {
        this.onCardSellected = onCardSellected;
        this.BuildMenu(width, Singleton<SkinController>.Instance.FullBodyCount(), 9.5f);
        shopBack.anchoredPosition = new Vector2(shopBack.anchoredPosition.x, 0);
    }

    public override float CreateShopCards(int cardsW, int cardsH, int maxCard, Vector2 cardSize, Vector2 shift)
    {
        this.cardsW = cardsW;
        this.cardSize = cardSize;
        this.shift = shift;

        int globalCardCounter = 0;

        for (int y = 0; y < cardsH; y++)
        {
            for (int x = 0; x < cardsW; x++)
            {
                // Once maxCard cards exist, the loops keep running but fill no more cells. With
                // cardsW 3 and maxCard 7, the third row gets only x = 0.
                if (++globalCardCounter <= maxCard)
                {
                    ShopCard card = Object.Instantiate<ShopCard>(shopCard);

                    shopCards[x][y] = card;

                    card.cardType = ShopCard.CardType.TYPE_PART;
                    card.subType = 2;
                    // Subtracting 1 turns the pre-incremented counter into a 0-based body index.
                    card.skinID = Singleton<SkinController>.Instance.GetBody(globalCardCounter - 1).skinID;
                    card.index = new Vector2(x, y);
                    card.onPressCallback = new ShopCard.OnPressCallback(onPressCallback);

                    card.transform.SetParent(shopBack);
                    card.transform.localScale = Vector3.one;
                    // X adds half a card width to the shift; rows go downward along negative y.
                    card.transform.localPosition = new Vector3(
                        x * cardSize.x + shift.x + shopCard.size.x / 2,
                        -y * cardSize.y - shift.y,
                        0
                    );

                    card.SetButtonView(true);

                    SkinController.SkinPartInfo skinPart = Singleton<SkinController>.Instance.GetSkinPart(card.skinID);
                    // Price is money × 35000 plus gemsBoost × gemsToSoul plus souls, summed as
                    // IntEnc and then cast to int.
                    card.fixedPrice = (int)((IntEnc)(skinPart.shopInfo.money * 35000f) + (IntEnc)skinPart.shopInfo.gemsBoost * PlayerInfo.gemsToSoul + skinPart.shopInfo.souls);

                    // Add throws if two bodies share a skinID.
                    cardsBySkinID.Add(card.skinID, card);
                }
            }
        }

        this.SellectCard(new int[] { -1 });

        return this.SortByPrice();
    }

}
