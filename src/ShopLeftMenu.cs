/*
 * Character shop slide menu. It fills a CardPanel with one card per character avatar; picking a
 * card dresses the menu's preview mesh as that character and sets the PaidButton to equip or buy
 * it. OnSellectPress passes the press to the panel, and when the panel returns false it opens the
 * MoreGems popup with offers sized to the missing gems or souls. Hide deactivates the object after
 * a delay and re-dresses the preview as the player's current character.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class ShopLeftMenu : SlideMainMenu
{


	[SerializeField]
	public CardPanel charPanel;

	[SerializeField]
	PaidButton paidButton;

	public override void OnAwake()
	{
		base.OnAwake();
		charPanel.onCardSellected = new CardPanel.OnCardSellected(onCardSellected);
		charPanel.gameObject.SetActive(false);
	}
	public override void OnScreenPosChange()
	{
		base.OnScreenPosChange();

		// Cards are laid out from half the canvas width, with one slot per entry in charAvatars;
		// every non-null card is then marked as a character card.
		RectTransform canRect = canvas.GetComponent<RectTransform>();
		float cameraX = canRect.sizeDelta.x / 2f;
		charPanel.BuildMenu(cameraX, Singleton<GameController>.Instance.avatarController.charAvatars.Length, -9.5f);
		for (int i = 0; i < charPanel.shopCards.Length; i++)
		{
			for (int j = 0; j < charPanel.shopCards[i].Length; j++)
			{
				if (charPanel.shopCards[i][j] != null)
				{
					charPanel.shopCards[i][j].cardType = ShopCard.CardType.TYPE_CHARACTER;
					charPanel.shopCards[i][j].SetButtonView(true);
				}
			}
		}
		charPanel.SellectCard(new int[] { -1 });
	}

	public void onCardSellected(int skinID, bool ignoreActiveWindow)
	{
		// Negative ids are ignored, and so are calls while screen 1 is not active, unless the
		// caller passes ignoreActiveWindow.
		if (skinID < 0 || (mainMenu.screenID != 1 && !ignoreActiveWindow))
		{
			return;
		}
		AvatarController.CharShopInfo shop = Singleton<GameController>.Instance.avatarController.charAvatars[skinID];

		SkinController.SkinInfo skinInfo = Singleton<SkinController>.Instance.GetSkin(shop.skinAttached);

		// A character with no attached skin counts as wearing it. The button shows as equipped
		// only if this is also the player's current character.
		bool isEquiped = skinInfo == null ? true : skinInfo.IsOnMe(shop.itemID);

		// The panel's fixed shop entry gets the avatar's attached skin copied in before it is
		// shown.
		AvatarController.CharShopInfo liveShop = (AvatarController.CharShopInfo)charPanel.GetFixShop(skinID, true);

        liveShop.skinAttached = shop.skinAttached;

        SkinController.SkinPartInfo defaultHair = Singleton<SkinController>.Instance.GetDefaultHair(shop.itemID);
        // Unowned characters show the character status bars; owned ones show none.
        PaidButton.StatusType type = liveShop.isOpened ? PaidButton.StatusType.STATUS_NONE : PaidButton.StatusType.STATUS_CHARACTER;
        paidButton.Set(isEquiped && Singleton<PlayerInfo>.Instance.currentCharacter == skinID, type, liveShop);

		mainMenu.SetCharMesh(skinID);

		// With an attached skin, the preview is stripped and dressed with that skin, then with the
		// character's default hair if there is one.
		if (liveShop.skinAttached.Length > 0)
		{
			SkinController.SkinInfo live = Singleton<SkinController>.Instance.GetSkin(liveShop.skinAttached);
            Singleton<SkinController>.Instance.UndressAllFromCharacter(mainMenu.charMesh);
            Singleton<SkinController>.Instance.LoadSkinOnCharacter(skinID, mainMenu.charMesh, live.skinID, null, SkinQuality.Bone4);
            if (defaultHair != null)
            {
                Singleton<SkinController>.Instance.LoadSkinPartOnCharacter(skinID, mainMenu.charMesh, defaultHair.skinID, null, SkinQuality.Bone4, true);
            }
		}

        mainMenu.charMesh.MovePartsOnLayer("UICharacter");
    }

    public void OnSellectPress()
	{

        if (!charPanel.OnSellectPress(charPanel.sellectedCard))
        {

            AvatarController.ShopInfo shop = charPanel.GetFixShop(charPanel.sellectedCard, true);
            // The shortfall is the price minus the player's balance; for example, a price of 500
            // with 320 gems gives 180.
            int price = (int)shop.salePrice;

            MReward.Type type = MReward.Type.SOUL;
            int discount = 0;
            if (shop.gemsBoost > 0)
            {
                type = MReward.Type.GEMS;
                discount = (int)((IntEnc)price - Singleton<PlayerInfo>.Instance.gems);


                PopUpMoreGems popUpMoreGems = (PopUpMoreGems)Singleton<PopUpController>.Instance.ShowPopUp("MoreGems");
                string productID = Singleton<InApp>.Instance.CloseOffer(discount, inappPanel.PurchaseType.GEMS);
                // Offer slots are filled from the last one down, because off-- hands out
                // offerCount - 1 first and then offerCount - 2.
                int off = popUpMoreGems.offerCount - 1;

                popUpMoreGems.SetAny(discount, off--, MReward.Type.GEMS, productID);
                if (productID != null)
                {
                    popUpMoreGems.SetOffers(off--, MReward.Type.GEMS, QuickOffer.OfferType.MONEY, productID);
                }
                popUpMoreGems.SetNotEnaf(MReward.Type.GEMS, discount);
            }
            else if (shop.souls > 0)
            {
                type = MReward.Type.SOUL;
                discount = (int)((IntEnc)price - Singleton<PlayerInfo>.Instance.souls);

                PopUpMoreGems popUpMoreGems = (PopUpMoreGems)Singleton<PopUpController>.Instance.ShowPopUp("MoreGems");
                // The soul shortfall becomes a count at 350 souls each, rounded up, for the gems
                // offer: 700 gives 2 and 701 gives 3.
                int close = (int)Mathf.Ceil(discount / 350f);
                string productID = Singleton<InApp>.Instance.CloseOffer(close, inappPanel.PurchaseType.GEMS);
                int off = popUpMoreGems.offerCount - 1;

                popUpMoreGems.SetOffers(off--, type, QuickOffer.OfferType.GEMS, string.Empty, close);
                popUpMoreGems.SetAny(discount, off--, MReward.Type.GEMS, productID, true);
                popUpMoreGems.SetOffers(0, type, QuickOffer.OfferType.VIDEO, string.Empty);
                popUpMoreGems.SetCloseOnPurchase(1, false);
                popUpMoreGems.SetNotEnaf(MReward.Type.SOUL, discount);
            }
        }
		// Player data is saved after every press, whether or not a popup opened.
		Singleton<PlayerInfo>.Instance.Serrialize(true);
	}

	public void OnCharacterMenuShow()
	{
		charPanel.shopBack.anchoredPosition = new Vector2(charPanel.shopBack.anchoredPosition.x, 0);
	}

	#region animation

	void _hide()
	{
		gameObject.SetActive(false);
	}

	public override void Show()
	{
		isShow = true;
		// Cancels any pending delayed _hide, so reopening within 0.575 s does not deactivate the
		// menu.
		CancelInvoke("_hide");
		gameObject.SetActive(true);
		charPanel.gameObject.SetActive(true);
		paidButton.gameObject.SetActive(false);
		charPanel.SellectCard(true, new int[] { -1 });
	}

	public override void Hide()
	{
		isShow = false;
        // The name is cleared at once; the object itself deactivates 0.575 s later through _hide.
        paidButton.paidName.text = string.Empty;
		CancelInvoke("_hide");
		Invoke("_hide", 0.575f);
		mainMenu.SetCharMesh((int)Singleton<PlayerInfo>.Instance.currentCharacter);
		Singleton<SkinController>.Instance.UndressAllFromCharacter(mainMenu.charMesh);
		// The preview returns to the current character, with every saved skin part loaded, and is
		// then moved to the UICharacter layer.
		foreach (var part in Singleton<PlayerInfo>.Instance.skinParts)
		{
			Singleton<SkinController>.Instance.LoadSkinPartOnCharacter((int)Singleton<PlayerInfo>.Instance.currentCharacter, mainMenu.charMesh, (int)part.Value, null, SkinQuality.Bone4, true);
		}
        mainMenu.charMesh.MovePartsOnLayer("UICharacter");
    }
	#endregion

}
