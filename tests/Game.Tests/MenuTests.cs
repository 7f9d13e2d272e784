/*
 * Drives the main menu and its shops through the Scene harness and checks balances, screens, saved
 * keys and pop-ups after each action. Each fact calls Start first, which sets main; the Screen and
 * Tap helpers read that field, so they only work after it. With shop set, Shop is handed to
 * StartGame to widen the catalogue, so the Ninja, Ghost, Crown and Sport items exist. Actions are
 * taps, swipes and button presses, followed by Engine.Step or Engine.Run so frame-driven effects
 * land before the asserts. Hidden members such as texts and the paid button are read by name
 * through Get.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using PartType = SkinController.SkinPartType;

namespace Game.Tests
{
    /// <summary>The main menu and its shops (J2, J3, J5, J6, J7) in the Player's "0_InitMenu".</summary>
    public class MenuTests : Scene
    {
        /// <summary>
        /// Assigned only in Start, from AbstractMenu.GetMainMenu after the game has started.
        /// </summary>
        MainMenu main;
        /// <summary>
        /// A property rather than a stored field, so it reads the PlayerInfo.Instance of the
        /// current start.
        /// </summary>
        static PlayerInfo Player => PlayerInfo.Instance;

        // Starts the game with the start's catalogue (Runner in Dress00: Shirt 1, Trousers 2; Cap 3 for 300
        // souls). The shop adds Ninja (500 souls) with his NinjaSuit (Mask 4 for 200, Gi 5 for 300), Ghost
        // (1.99 real money), a Crown (0.99) and the Sport outfit (Jersey 7 for 2 gems). The player starts with 1000 souls, 5 gems.
        void Start(bool shop = false)
        {
            // Without the shop flag null is passed, so the start's catalogue from the comment
            // above stays as it is.
            StartGame(shop ? Shop : null);
            main = AbstractMenu.GetMainMenu();
        }

        static void Shop()
        {
            // The edits below go to the AvatarController loaded from Resources, so the game reads
            // the widened list from there.
            AvatarController avatars = Resources.Load<AvatarController>("Avatar/AvatarController");
            AvatarController.CharShopInfo ninja = Scenes.Character("Ninja", "NinjaSuit", false), ghost = Scenes.Character("Ghost", "", false);
            ninja.souls = 500;
            ghost.money = 199;
            // Entry 0, the Runner, is kept first, so the ids become 0 Runner, 1 Ninja and 2 Ghost.
            // The facts rely on these ids for their card and character numbers.
            avatars.charAvatars = new[] { avatars.charAvatars[0], ninja, ghost };
            Scenes.skins.Add(Scenes.Skin(1, "NinjaSuit"));
            // The two numbers after the part type are the soul price and the gem price, as the
            // Jersey's 0 and 2 show. The last argument names the character the part is made for.
            Scenes.parts.Add(Scenes.Part(4, "Mask", "NinjaSuit", PartType.HAT, 200, 0, "Ninja"));
            Scenes.parts.Add(Scenes.Part(5, "Gi", "NinjaSuit", PartType.BODY, 300, 0, "Ninja"));
            // Both Part prices are zero here; the real-money price is set on shopInfo just after.
            SkinController.SkinPartInfo crown = Scenes.Part(6, "Crown", "", PartType.HAT, 0, 0, "Runner");
            crown.shopInfo.money = 99;
            Scenes.parts.Add(crown);
            Scenes.skins.Add(Scenes.Skin(2, "Sport"));
            Scenes.parts.Add(Scenes.Part(7, "Jersey", "Sport", PartType.BODY, 0, 2, "Runner"));
        }

        /// <summary>
        /// Passing true includes inactive children, so a screen can be found even when it is not
        /// shown; the first match is used.
        /// </summary>
        T Screen<T>() where T : SlideMainMenu => main.GetComponentsInChildren<T>(true)[0];

        static T Popup<T>() where T : PopUp => PopUpController.Instance.GetComponentInChildren<T>();

        /// <summary>
        /// The price a shop screen shows is the shopInfo held by its paidButton, so the facts read
        /// prices from there.
        /// </summary>
        static AvatarController.ShopInfo Shown(SlideMainMenu shop) => ((PaidButton)Get(shop, "paidButton")).shopInfo;

        static SkinController.SkinPartInfo Part(int id) => SkinController.Instance.GetSkinPart(id);

        // Taps a card of the screen's panel, as CustomScroller hands a tap to ShopCard.OnPress.
        void Tap(int screen, CardPanel panel, int card)
        {
            // The screen is selected and stepped once before the card is looked up and pressed.
            main.SellectScreen(screen);
            Engine.Step();
            panel.GetCard(card).OnPress();
        }

        static void Swipe(float dx)
        {
            // A press begins at (640, 360) and ends dx to the side one step later. A positive dx
            // moved the strip toward the lower screen ids and a negative one toward the higher
            // ones.
            Input.touches = new[] { new Touch { phase = TouchPhase.Began, position = new Vector2(640, 360) } };
            Engine.Step();
            Input.touches = new[] { new Touch { phase = TouchPhase.Ended, position = new Vector2(640 + dx, 360) } };
            Engine.Step();
            // The touches are cleared so later steps see no finger down.
            Input.touches = new Touch[0];
        }

        [Fact]
        public void J2_main_menu_moves_between_screens_counts_the_currencies_and_shows_badges()
        {
            Start();
            Assert.Equal(0, main.screenID);
            Assert.True(Screen<CharacterMenu>().gameObject.activeSelf);
            Assert.False(Screen<ShopLeftMenu>().gameObject.activeSelf);

            // Gems goes to screen 2, and 500 souls are added so the coin text must change, giving
            // 1000 + 500 = 1500.
            main.baseMenu.OnGemsPress();
            Player.souls += 500;
            Engine.Run(2f);

            Assert.Equal(2, main.screenID);
            Assert.Equal(0, main.prevScreenID);
            Assert.True(Screen<BonusesMenu>().gameObject.activeSelf);
            Assert.False(Screen<CharacterMenu>().gameObject.activeSelf);
            Assert.Equal("1500", ((Text)Get(main.baseMenu, "coinText")).text);
            Assert.Equal("5", ((Text)Get(main.baseMenu, "gemsText")).text);
            // The Cap is affordable and not owned: one "new" part on the outfit shop's tab.
            Text partsHint = (Text)Get(main.baseMenu.buttons[-1], "hintText");
            // buttons is indexed by screen id, and -1 is the outfit shop (ShopRightMenu). Of the
            // start's parts only the Cap is for sale, at 300 souls out of 1000, hence the count of
            // 1.
            Assert.Equal("1", partsHint.text);
            Assert.True(partsHint.transform.parent.gameObject.activeSelf);
        }

        [Fact]
        public void Screen_moves_stop_at_the_ends_of_the_strip()
        {
            Start();
            main.baseMenu.OnLevelPress();
            Assert.Equal(-2, main.screenID);

            // A swipe toward the lower ids and a request for -3 both leave the strip at -2, its
            // left end, and prevScreenID keeps the 0 from before.
            Swipe(400);
            main.SellectScreen(-3);
            Assert.Equal(-2, main.screenID);
            Assert.Equal(0, main.prevScreenID);

            // A swipe the other way moves one step, to the outfit shop at -1.
            Swipe(-400);
            Assert.Equal(-1, main.screenID);
            Assert.True(Screen<ShopRightMenu>().isShow);

            main.baseMenu.OnSoulPress();
            main.baseMenu.OnGemsPress();
            // 7 is past the right end, so the strip stops at 2, the bonuses screen.
            main.SellectScreen(7);
            Assert.Equal(2, main.screenID);
            Assert.Equal(-1, main.prevScreenID);
        }

        [Fact]
        public void J3_player_settings_change_the_name_and_colour_and_cycle_the_room_size()
        {
            Start();
            PhotonLobbyData lobby = PhotonController.Instance.photonLobbyData;
            string oldName = lobby.userNameText;
            CharacterMenu character = Screen<CharacterMenu>();
            character.ShowPlayerPopUp();
            PopUpPlayerSetting settings = Popup<PopUpPlayerSetting>();

            ((InputField)Get(settings, "iname")).text = "Neo";
            // The name is typed into the iname field first, because OnNameEndEdit saves what that
            // field holds.
            settings.OnNameEndEdit();
            settings.OnColorChange();
            Engine.Step();

            Assert.Equal("Neo", PhotonNetwork.playerName);
            Assert.Equal("Neo", PlayerPrefs.GetString("u_name"));
            Assert.Contains(lobby.color, GameController.Instance.lobbyColors);
            // u_color stores the colour packed by Utils.createRGB from its r, g and b.
            Assert.Equal(Utils.createRGB(lobby.color.r, lobby.color.g, lobby.color.b), PlayerPrefs.GetInt("u_color"));
            Assert.Equal("Neo", ((Text)Get(character, "playerNameText")).text);

            settings.CancelBtnPress();
            Assert.Equal(oldName, lobby.userNameText);
            // Cancel takes the edit back from the network name and the saved data too.
            Assert.Equal((oldName, oldName), (PhotonNetwork.playerName, PlayerPrefs.GetString("u_name")));
            // The colour chosen before Cancel stays saved; only the name is taken back.
            Assert.Equal(Utils.createRGB(lobby.color.r, lobby.color.g, lobby.color.b), PlayerPrefs.GetInt("u_color"));
            Assert.False(PopUpController.Instance.IsPopUpActive("PlayerSetting"));

            character.SetRoomSize();
            // From the start's room size one press shows 2.
            Assert.Equal("Players\n2", ((Text)Get(character, "roomSizeText")).text);
            Player.roomSize = Player.maxRoomSize;
            character.SetRoomSize();
            // A press at maxRoomSize wraps the size round to 0.
            Assert.Equal(0, Player.roomSize);
        }

        [Fact]
        public void J5_character_shop_previews_the_bundle_then_buys_and_equips_it()
        {
            Start(shop: true);
            ShopLeftMenu shop = main.shopLeftMenu;
            // Card 1 on screen 1 is Ninja, and the preview switches the menu's character mesh to
            // him.
            Tap(1, shop.charPanel, 1);

            Assert.Equal(1, main.charMesh.skinCharacterID);
            // Ninja 500 + Mask 200 + Gi 300 = 1000, and the 10% bundle discount gives 900.
            Assert.Equal(900f, Shown(shop).salePrice);

            shop.OnSellectPress();

            // Buying the bundle costs 1000 - 900 = 100 souls left. It unlocks the character and
            // the whole NinjaSuit and puts on the Gi (5) as body.
            Assert.Equal(100, (int)Player.souls);
            Assert.Equal(1, (int)Player.currentCharacter);
            Assert.True(Player.IsCharacterOpened(1));
            Assert.True(SkinController.Instance.GetSkin("NinjaSuit").shopInfo.isOpened);
            Assert.Equal(5, (int)Player.skinParts[PartType.BODY]);
            // The new character and balance are already saved through IntEnc when the purchase
            // returns.
            Assert.Equal(1, (int)IntEnc.DeSerializeFromStr("currentCharacter", 0));
            Assert.Equal(100, (int)IntEnc.DeSerializeFromStr("souls", 0));
        }

        [Fact]
        public void J6_outfit_shop_buys_a_whole_outfit_and_a_part_and_the_none_card_takes_it_off()
        {
            Start(shop: true);
            ShopRightMenu shop = main.shopRightMenu;
            // Card 2 of the outfit tab is the Sport outfit, priced at 2 gems with no souls.
            Tap(-1, shop.charPanels[0], 2);
            Assert.Equal((2, 2f), (Shown(shop).gemsBoost, Shown(shop).salePrice));
            shop.OnSellectPress();

            // 5 - 2 = 3 gems. The outfit's only part, the Jersey (7), is worn, and no foot part is
            // set because the outfit has none.
            Assert.Equal(3, (int)Player.gems);
            Assert.True(SkinController.Instance.GetSkin("Sport").shopInfo.isOpened);
            Assert.Equal(2, (int)Player.currentSkin);
            Assert.Equal(7, (int)Player.skinParts[PartType.BODY]);
            Assert.False(Player.skinParts.ContainsKey(PartType.FOOT));

            // Tab 1 lists single parts, and card 3 there is the Cap at 300 souls.
            shop.SellectMenu(1);
            shop.charPanels[1].GetCard(3).OnPress();
            Assert.Equal(300f, Shown(shop).salePrice);
            shop.OnSellectPress();

            // 1000 - 300 = 700 souls. The Cap goes on as hat both in the player's data and on the
            // menu's mesh.
            Assert.Equal(700, (int)Player.souls);
            Assert.True(Part(3).shopInfo.isOpened);
            Assert.Equal(3, (int)Player.skinParts[PartType.HAT]);
            Assert.Equal(3, (int)main.charMesh.skinIdParts[PartType.HAT]);
            Assert.Equal((5, 2), (SPlayerPrefs.GetInt("spid_c", 0), SPlayerPrefs.GetInt("sfid_c", 0)));

            // Card 10001 is the none card of the parts tab.
            shop.charPanels[1].GetCard(10001).OnPress();
            shop.OnSellectPress();

            Assert.False(Player.skinParts.ContainsKey(PartType.HAT));
            Assert.False(main.charMesh.skinIdParts.ContainsKey(PartType.HAT));
            // Taking the hat off costs nothing and leaves the body part as it was.
            Assert.Equal((700, 7), ((int)Player.souls, (int)Player.skinParts[PartType.BODY]));
        }

        [Fact]
        public void J7_not_enough_souls_opens_quick_offers_that_cover_the_shortfall()
        {
            Start(shop: true);
            // With 500 souls the 900 bundle falls 400 short, which the pop-up text shows.
            Player.souls = 500;
            Tap(1, main.shopLeftMenu.charPanel, 1);
            main.shopLeftMenu.OnSellectPress();

            PopUpMoreGems offer = Popup<PopUpMoreGems>();
            var offers = (List<QuickOffer>)Get(offer, "quickOffers");
            Assert.Equal(QuickOffer.OfferType.VIDEO, offers[0].OfferTipe);
            Assert.Equal(QuickOffer.OfferType.RATE, offers[1].OfferTipe);
            Assert.Equal(QuickOffer.OfferType.GEMS, offers[2].OfferTipe);
            Assert.Contains("400", ((Text)Get(offer, "notEnafText")).text);
            Assert.False(Player.IsCharacterOpened(1));

            // No ad is ready: the video pays nothing. Rating opens the store page and pays 5 gems a moment later.
            offers[0].OnClickVideo();
            // The rate offer's gems arrive only after Engine.Run, so they are checked then. 5 + 5
            // = 10, and the pop-up stays open because souls are still short.
            offers[1].OnClickRate();
            Engine.Run(0.2f);
            Assert.Contains("com.unity3d.player.UnityPlayer.currentActivity.startActivity", AndroidJavaObject.calls);
            Assert.Equal(10, (int)Player.gems);
            Assert.True(PopUpController.Instance.IsPopUpActive("MoreGems"));

            // 2 gems buy 700 souls, which covers the 400 missing: the pop-up closes and the purchase goes through.
            offers[2].OnClickGems();
            Engine.Step();
            // 500 + 700 = 1200 souls and 10 - 2 = 8 gems. The second press then pays 900, leaving
            // 300, and opens Ninja.
            Assert.Equal(1200, (int)Player.souls);
            Assert.Equal(8, (int)Player.gems);
            Assert.False(PopUpController.Instance.IsPopUpActive("MoreGems"));
            main.shopLeftMenu.OnSellectPress();
            Assert.Equal(300, (int)Player.souls);
            Assert.Equal(1, (int)Player.currentCharacter);
        }

        [Fact]
        public void A_video_watched_in_a_soul_offer_pays_the_souls_it_shows()
        {
            Start(shop: true);
            // With these test-ad settings a video is ready, unlike in the fact above.
            ChartboostSDK.Chartboost.SetTestAds(false, true);
            Player.souls = 500;
            Tap(1, main.shopLeftMenu.charPanel, 1);
            main.shopLeftMenu.OnSellectPress();
            QuickOffer video = ((List<QuickOffer>)Get(Popup<PopUpMoreGems>(), "quickOffers"))[0];
            // The video offer shows 700 souls, and watching it gives 500 + 700 = 1200 with no gems
            // spent.
            Assert.Equal("700", ((Text)Get(video, "leftText")).text);

            video.OnClickVideo();
            Engine.Step();
            Assert.Equal((1200, 5), ((int)Player.souls, (int)Player.gems));
            Assert.False(PopUpController.Instance.IsPopUpActive("MoreGems"));
        }

        [Fact]
        public void Bundle_price_counts_unowned_linked_parts_with_discounts_gems_and_money()
        {
            Start(shop: true);
            CardPanel panel = main.shopLeftMenu.charPanel;
            // Ninja 500 + Mask 200 + Gi 300: three linked unowned parts give 10% off.
            AvatarController.ShopInfo ninja = panel.GetFixShop(1);
            // basePrice and souls are the full 1000, and only salePrice carries the 10% off.
            Assert.Equal((1000f, 900f, 1000), (ninja.basePrice, ninja.salePrice, ninja.souls));
            // An owned part is only chained: neither paid for nor counted.
            Part(4).shopInfo.isOpened = true;
            ninja = panel.GetFixShop(1);
            // Without the Mask only Ninja 500 + Gi 300 = 800 is paid. Two paid parts get no
            // discount, so the sale price stays 800.
            Assert.Equal((800f, 800f), (ninja.basePrice, ninja.salePrice));

            // Four linked parts give 20% off; a gem price takes the souls in at 350 a gem; money replaces both.
            var bundle = new AvatarController.ShopInfo(true);
            bundle.Add(new AvatarController.ShopInfo { souls = 700 }, PartType.HAT);
            bundle.Add(new AvatarController.ShopInfo { souls = 700 }, PartType.BODY);
            bundle.Add(new AvatarController.ShopInfo { gemsBoost = 2 }, PartType.FOOT);
            bundle.Add(new AvatarController.ShopInfo { souls = 350 }, PartType.CHARACTER);
            bundle.FixPrice(new AvatarController.ShopInfo());
            // The souls 700 + 700 + 350 = 1750 become 5 gems at 350 each, plus the 2 gems, making
            // 7. Four parts give 20% off: 7 × 0.8 = 5.6, which comes out as 5.
            Assert.Equal((0, 7, 7f, 5f), (bundle.souls, bundle.gemsBoost, bundle.basePrice, bundle.salePrice));
            bundle.Add(new AvatarController.ShopInfo { money = 199 }, PartType.SKIN);
            bundle.FixPrice(new AvatarController.ShopInfo());
            // Once a part has a money price, souls and gems drop to 0 and the 199 is charged with
            // no discount.
            Assert.Equal((0, 0, 199f, 199f), (bundle.souls, bundle.gemsBoost, bundle.basePrice, bundle.salePrice));
        }

        [Fact]
        public void CheckPrice_needs_the_level_and_the_price_and_pays_in_souls_then_gems()
        {
            Start(shop: true);
            CardPanel panel = main.shopLeftMenu.charPanel;

            // A result of 0 means refused with nothing spent. Here that is a level above the
            // player's 1, 2000 souls against 1000, and a money price.
            Assert.Equal(0, panel.CheckPrice(new AvatarController.ShopInfo { souls = 100, salePrice = 100, level = 2 }));
            Assert.Equal(0, panel.CheckPrice(new AvatarController.ShopInfo { souls = 2000, salePrice = 2000 }));
            Assert.Equal(0, panel.CheckPrice(new AvatarController.ShopInfo { money = 199, salePrice = 199 }));
            Assert.Equal((1000, 5, 0), ((int)Player.souls, (int)Player.gems, (int)Player.spendsouls));

            // A result of 1 means paid in souls (1000 - 300 = 700). A result of 2 means paid in
            // gems (5 - 2 = 3).
            Assert.Equal(1, panel.CheckPrice(new AvatarController.ShopInfo { souls = 300, salePrice = 300, level = 1 }));
            Assert.Equal(2, panel.CheckPrice(new AvatarController.ShopInfo { gemsBoost = 2, salePrice = 2 }));
            // The gem purchase also counts in spendsouls at 350 a gem: 300 + 2 × 350 = 1000.
            Assert.Equal((700, 3, 300 + 700), ((int)Player.souls, (int)Player.gems, (int)Player.spendsouls));

            // The card of a character above the player's level shows the level lock.
            GameController.Instance.avatarController.charAvatars[1].level = 2;
            // The panel is shown after the level change so Ninja's card picks up the lock.
            main.SellectScreen(1);
            Assert.True(((CardLocker)Get(panel.GetCard(1), "cardLocker")).isActive);
            Assert.False(((CardLocker)Get(panel.GetCard(0), "cardLocker")).isActive);
        }

        [Fact]
        public void Unlocking_the_last_part_of_a_skin_completes_the_skin()
        {
            Start(shop: true);
            SkinController.SkinInfo suit = SkinController.Instance.GetSkin("NinjaSuit");

            // The Mask alone leaves the suit incomplete, because its Gi is still locked.
            GameController.Instance.UnlockSkinPart(Part(4));
            Assert.True(Part(4).shopInfo.isOpened);
            Assert.False(suit.shopInfo.isOpened);

            GameController.Instance.UnlockSkinPart(Part(5));
            Assert.True(suit.shopInfo.isOpened);

            // The Cap is a Runner part outside the suit and unlocks on its own.
            GameController.Instance.UnlockSkinPart(Part(3));
            Assert.True(Part(3).shopInfo.isOpened);
        }

        [Fact]
        public void A_part_made_for_another_character_sends_the_buyer_to_that_character()
        {
            Start(shop: true);
            ShopRightMenu shop = main.shopRightMenu;
            main.SellectScreen(-1);
            shop.SellectMenu(1);
            ShopCard mask = shop.charPanels[1].GetCard(4);
            // The Mask is made for Ninja, so its card is marked unavailable with his id, 1, as
            // data.
            Assert.Equal((MainMenu.Unavailability.UNAVAILABLE_CHARACTER, 1), (mask.unavailable, mask.unavailableData));

            mask.OnPress();
            Assert.Equal(1, main.charMesh.skinCharacterID);
            // Selecting it does not buy the part; it moves to the character shop with Ninja's card
            // selected, and souls and the current character are unchanged.
            shop.OnSellectPress();

            Assert.Equal(1, main.screenID);
            Assert.Equal(1, main.shopLeftMenu.charPanel.sellectedCard);
            Assert.Equal((1000, 0), ((int)Player.souls, (int)Player.currentCharacter));
            Assert.False(Part(4).shopInfo.isOpened);
        }

        [Fact]
        public void Real_money_items_start_a_purchase_that_billing_answers_unpaid()
        {
            Start(shop: true);
            // Card 2 on the character screen is Ghost, at 199 in real money.
            Tap(1, main.shopLeftMenu.charPanel, 2);
            main.shopLeftMenu.OnSellectPress();
            main.SellectScreen(-1);
            main.shopRightMenu.SellectMenu(1);
            // Card 6 on the parts tab is the Crown, at 99 in real money.
            main.shopRightMenu.charPanels[1].GetCard(6).OnPress();
            main.shopRightMenu.OnSellectPress();
            // After one step billing has answered unpaid for both products, which the log records.
            Engine.Step();

            Assert.Contains("purchasing product srmo.character.ghost result: False", log.ToString());
            Assert.Contains("purchasing product srmo.skinpart1.crown result: False", log.ToString());
            Assert.DoesNotContain("Exception", log.ToString());
            Assert.False(Player.IsCharacterOpened(2));
            Assert.False(Part(6).shopInfo.isOpened);
            // An unpaid answer opens no pop-up, unlocks nothing and leaves the 1000 souls, 5 gems
            // and the Runner as they were.
            Assert.Equal(0, PopUpController.Instance.Count);
            Assert.Equal((1000, 5, 0), ((int)Player.souls, (int)Player.gems, (int)Player.currentCharacter));
        }
    }
}
