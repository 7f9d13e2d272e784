using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Legs variant of HatPanel: same card grid and buying, listing legs with sub type 3.
/// </summary>
public class LegsPanel : HatPanel {

    public override void BuildPanel(float width, OnCardSellected onCardSellected)
    {
        this.onCardSellected = onCardSellected;
        // Same layout as hats but sized by the legs count.
        BuildMenu(width, Singleton<SkinController>.Instance.FullLegsCount(), 9.5f);
        shopBack.anchoredPosition = new Vector2(shopBack.anchoredPosition.x, 0);
    }

    public override float CreateShopCards(int cardsW, int cardsH, int maxCard, Vector2 cardSize, Vector2 shift)
    {
        this.cardsW = cardsW;
        this.cardSize = cardSize;
        this.shift = shift;

        int iterVirtual = 0;
        for (int i = 0; i < cardsH; i++)
        {
            for (int j = 0; j < cardsW; j++)
            {
                iterVirtual++;
                if (iterVirtual <= maxCard)
                {
                    ShopCard temp = Instantiate(shopCard);

                    shopCards[j][i] = temp;

                    temp.cardType = ShopCard.CardType.TYPE_PART;
                    temp.subType = 3;

                    // Cards are filled in order of leg index, then re-sorted by price.
                    temp.skinID = Singleton<SkinController>.Instance.GetLegs(iterVirtual - 1).skinID;
                    temp.index = new Vector2(j, i);

                    temp.onPressCallback = onPressCallback;

                    temp.transform.SetParent(shopBack);

                    temp.transform.localScale = Vector3.one;
                    temp.transform.localPosition = new Vector3(j * cardSize.x + shift.x + shopCard.size.x / 2, -i * cardSize.y - shift.y, 0);

                    temp.SetButtonView(true);

                    SkinController.SkinPartInfo curInfo = Singleton<SkinController>.Instance.GetSkinPart(temp.skinID);

                    // Same price key as hats: money weighted by 35000, plus gems as souls, plus
                    // souls.
                    temp.fixedPrice = (int)(curInfo.shopInfo.money * (35000) + curInfo.shopInfo.gemsBoost * PlayerInfo.gemsToSoul + curInfo.shopInfo.souls);

                    // Duplicate skinIDs make Dictionary.Add throw.
                    cardsBySkinID.Add(temp.skinID, temp);
                }
            }
        }
        SellectCard(new int[] { -1 });
        return SortByPrice();
    }
}
