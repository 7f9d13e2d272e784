using System;
using System.IO;
using System.Linq;
using System.Threading;
using ChartboostSDK;
using Prime31;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;
using PartType = SkinController.SkinPartType;

namespace Game.Tests
{
    /// <summary>Store, ads and the outside services: J4, J8, J21, J22, J23, J25, J27, J28.</summary>
    public class StoreTests : Scene
    {
        static PlayerInfo Player => PlayerInfo.Instance;

        // On top of the start's catalogue: Fox (outfit "Fox": a hat and a body), the paid outfit "Gold" with its
        // store listing, and the starter pack bringing Fox.
        static void FoxAndGold()
        {
            AvatarController avatars = Resources.Load<AvatarController>("Avatar/AvatarController");
            // Keeps the first character and puts Fox at index 1, the index the tests check with
            // IsCharacterOpened(1) and charAvatars[1].
            avatars.charAvatars = new[] { avatars.charAvatars[0], Scenes.Character("Fox", "Fox", false) };
            Scenes.skins.Add(Scenes.Skin(1, "Fox"));
            Scenes.skins.Add(Scenes.Skin(2, "Gold"));
            Scenes.parts.Add(Scenes.Part(4, "Fox Hat", "Fox", PartType.HAT, 0, 0, "Fox"));
            Scenes.parts.Add(Scenes.Part(5, "Fox Body", "Fox", PartType.BODY, 0, 0, "Fox"));
            Scenes.parts.Add(Scenes.Part(6, "Gold Hat", "Gold", PartType.HAT, 0, 0, "Runner"));
            Scenes.parts.Add(Scenes.Part(7, "Gold Legs", "Gold", PartType.FOOT, 0, 0, "Runner"));
            // The comma in "4,99" is read as the decimal mark: the outfit's money becomes 499, in
            // cents.
            IAP.AddProduct("srmo.skin.gold", "Gold", "4,99", "Gold outfit");
            IAP.AddProduct("srmo.starter.1", "Starter pack", "2.99", "1000 souls 20 gems Fox");
            // Only the Gold id goes into the product list; the starter pack is added to the store
            // alone.
            Scenes.productIds.Add("srmo.skin.gold");
        }

        // The store tab (screen +2) from the gems counter's button.
        static PurchaseHolder OpenStore()
        {
            AbstractMenu.GetMainMenu().baseMenu.OnGemsPress();
            // Lets the screen change play out before the store rows are looked up.
            Engine.Run(1f);
            return AbstractMenu.GetMainMenu().GetComponentInChildren<PurchaseHolder>();
        }

        static inappPanel Row(PurchaseHolder store, string productId)
        {
            // Single throws if no row, or more than one row, has the id.
            return store.GetComponentsInChildren<inappPanel>().Single(p => p.inappProduct.productId == productId);
        }

        // ---- one test a job ----

        [Fact]
        public void J4_settings_toggle_music_and_sounds_kept_after_Cancel_saved_after_OK_and_restored_on_the_next_start()
        {
            StartGame();
            SoundController sound = SoundController.Instance;
            PopUpSettings settings = (PopUpSettings)PopUpController.Instance.ShowPopUp("Settings");
            settings.SetMusic();
            Assert.False(sound.isMusic());
            settings.onCancell();
            Assert.True(sound.isMusic());

            // ShowPopUp is expected to bring back the same Settings instance, so the old reference
            // is reused.
            PopUpController.Instance.ShowPopUp("Settings");
            settings.SetMusic();
            settings.SetSound();
            settings.onOk();
            Assert.False(settings.IsShowed);
            Assert.False(sound.isMusic());
            Assert.False(sound.isSounds());
            Assert.Equal(-1, PlayerPrefs.GetInt("volume_m"));

            // A fresh start must read the sound settings from the saved prefs written by OK.
            Engine.Reset();
            StartGame();
            Assert.False(SoundController.Instance.isMusic());
            Assert.False(SoundController.Instance.isSounds());
        }

        [Fact]
        public void J8_store_tab_lists_the_bundles_with_their_prices_and_an_unpaid_purchase_grants_nothing()
        {
            StartGame();
            PurchaseHolder store = OpenStore();
            Row(store, "srmo.gems.2").OnClick();
            Row(store, "srmo.starter.1").OnClick();
            // No test purchase result is set, so both purchases fail; the wait lets them finish
            // first.
            Engine.Run(2f);

            inappPanel[] rows = store.GetComponentsInChildren<inappPanel>();
            Assert.Equal(new[] { "srmo.gems.1", "srmo.gems.2", "srmo.gems.3", "srmo.starter.1" }, rows.Select(r => r.inappProduct.productId).OrderBy(s => s));
            Assert.Equal("4.99", ((Text)Get(Row(store, "srmo.gems.2"), "inappPriceText")).text);
            Assert.Equal("70", ((Text)Get(Row(store, "srmo.gems.2"), "inappPurchaseText")).text);
            Assert.Equal("2.99", ((Text)Get(Row(store, "srmo.starter.1"), "inappPriceText")).text);
            Assert.Equal(new[] { "1000", "20", "Runner " }, Row(store, "srmo.starter.1").GetComponentsInChildren<MyPurchaseInfo>().Take(3).Select(i => ((Text)Get(i, "valueText")).text));
            Assert.Contains("purchasing product srmo.gems.2 result: False", log.ToString());
            Assert.DoesNotContain("Exception", log.ToString());
            // These are the start's amounts, so a failed purchase must leave them unchanged.
            Assert.Equal((1000, 5), ((int)Player.souls, (int)Player.gems));
            Assert.Equal("", SPlayerPrefs.GetString("purchased"));
            Assert.False(PopUpController.Instance.IsPopUpActive("Purchasing"));
        }

        [Fact]
        public void J21_rewarded_video_grants_gems_and_moves_the_cooldown()
        {
            // The ads are set in the start hook so that they are ready before the game boots.
            StartGame(() => Chartboost.SetTestAds(false, true));
            PopUpMoreGems offer = (PopUpMoreGems)PopUpController.Instance.ShowPopUp("MoreGems");
            ((System.Collections.Generic.List<QuickOffer>)Get(offer, "quickOffers"))[0].OnClickVideo();
            // The start gives 5 gems, so the video pays 2.
            Assert.Equal(7, (int)Player.gems);
            Assert.Equal(7, (int)IntEnc.DeSerializeFromStr("gems", 0));
            Assert.Equal(1, SPlayerPrefs.GetInt("waitLevel"));
        }

        [Fact]
        public void J21_interstitial_pauses_the_game_until_closed_and_the_banner_comes_and_goes()
        {
            StartGame();
            Chartboost.SetTestAds(true, false);
            AdMob.SetTestAds(true, false, false);
            CommercialController ads = CommercialController.Instance;
            // -1 marks "not displayed yet"; Time.timeScale is never negative.
            float scaleWhileShown = -1f;
            Chartboost.didDisplayInterstitial += l => scaleWhileShown = Time.timeScale;
            ads.ShowUpInterstitial(0.5f);
            Engine.Run(0.3f);
            // After 0.3 s of the 0.5 s delay nothing has shown.
            Assert.Equal(-1f, scaleWhileShown);
            Engine.Run(0.3f);
            Assert.Equal(0f, scaleWhileShown);
            // Time runs again after the test interstitial closes.
            Assert.Equal(1f, Time.timeScale);

            ads.ShowBanner();
            Assert.True(AdMob.isBannerShown);
            ads.EndUpAllCommercial();
            Assert.False(AdMob.isBannerShown);
        }

        [Fact]
        public void J22_start_schedules_the_come_back_notifications_after_clearing_old_ones()
        {
            StartGame();
            const string plugin = "com.torritix.notificationplugin.Notification.";
            // Exact order and count: clear first, then schedule, with no other plugin calls.
            Assert.Equal(new[] { plugin + "ClearNotification", plugin + "SheduleOnLockNotification" }, AndroidJavaObject.calls);
        }

        [Fact]
        public void J23_texts_come_from_the_shipped_language_file()
        {
            StartGame();
            LocalizationController loc = LocalizationController.Instance;
            Assert.Equal("Lvl", loc.GetStr("LVL_SHORT"));
            Assert.Equal("Not enough {0}", loc.GetStr("NOT_ENAF"));
            Assert.Equal("Your challenge:", loc.GetStr("NOTIFY_QUEST"));
        }

        [Fact]
        public void J25_time_check_reads_the_servers_time_and_with_nothing_answering_goes_on_offline()
        {
            StartGame();
            ServerTiming timing = ServerTiming.Instance;
            Assert.True(TimeCheck(timing));
            Assert.False(timing.isError);
            // The server time may trail the local clock by up to 5 seconds.
            Assert.InRange((int)timing._timer - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), -5, 0);

            NothingAnswers();
            DateTime before = timing.utcDateTime;
            Assert.False(TimeCheck(timing));
            Assert.True(timing.isError);
            Assert.True(timing.utcDateTime > before, "the clock keeps running offline");

            // Pointing requests back at the start's hosts makes the time server answer again.
            WWW.redirectHost = WebHosts.Start();
            Assert.True(TimeCheck(timing), "an answer after an error is a success");
            Assert.False(timing.isError);
            Set(timing, "phpController", "https://time-server.example/");
            Assert.False(TimeCheck(timing), "a page that is not a time still answers, as an error");
        }

        /// <summary>
        /// Polls for up to about 3 s. Each round steps the engine and also sleeps in real time, so
        /// the request can answer. If nothing answers, answer.Value throws and the test fails.
        /// </summary>
        static bool TimeCheck(ServerTiming timing)
        {
            bool? answer = null;
            timing.CheckTime(ok => answer = ok);
            for (int i = 0; i < 300 && answer == null; i++)
            {
                Engine.Step(0.01f);
                Thread.Sleep(10);
            }
            return answer.Value;
        }

        [Fact]
        public void J27_sharing_writes_the_screenshot_and_opens_the_chooser()
        {
            StartGame();
            bool? shared = null;
            Camera.main.GetComponent<DataSender>().ShareToTwitter("I won!", ok => shared = ok);
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "screen.png")));
            Assert.Equal("com.unity3d.player.UnityPlayer.currentActivity.startActivity", AndroidJavaObject.calls.Last());
            Assert.Contains("android.content.Intent.createChooser", AndroidJavaObject.calls);
            // The callback reports true only after the success message arrives.
            Engine.SendMessageToAll("ShareSucseesEvent", "twitter");
            Assert.True(shared);
        }

        [Fact]
        public void J28_back_key_closes_the_front_pop_up_first_then_asks_to_quit_and_OK_quits()
        {
            StartGame();
            PopUpController popUps = PopUpController.Instance;
            PopUp settings = popUps.ShowPopUp("Settings");
            PopUp player = popUps.ShowPopUp("PlayerSetting");
            foreach (int press in new[] { 1, 2, 3 })
            {
                Input.SetKey(KeyCode.Escape, true);
                Engine.Step();
                // Press 1 closes the front PlayerSetting pop-up and leaves Settings shown. Press 2
                // closes Settings. Press 3 opens the quit question.
                Assert.Equal(press == 1, settings.IsShowed);
            }
            // Unity's == reports a destroyed object as null.
            Assert.True(player == null);
            Assert.True(popUps.IsPopUpActive("DefaultPopUp"));
            Assert.Equal("Are You shure you\nwhant to quit?", ((Text)Get(popUps.GetComponentInChildren<DefaultPopUp>(), "contentText")).text);
            popUps.GetComponentInChildren<DefaultPopUp>().OkBtnPress();
            Engine.Step();
            Assert.Contains("Application.Quit()", log.ToString());
            Assert.DoesNotContain("Exception", log.ToString());
            Assert.Equal(0, popUps.Count);
        }

        // ---- the rules those jobs rest on ----

        [Fact]
        public void Paid_and_already_owned_purchases_grant_their_contents()
        {
            StartGame(FoxAndGold);
            Assert.Equal(499f, SkinController.Instance.GetSkin("Gold").shopInfo.money);
            PurchaseHolder store = OpenStore();
            IAP.SetTestPurchaseResult("srmo.starter.1", true);
            // An "Item Already Owned" failure still counts as bought.
            IAP.SetTestPurchaseResult("srmo.gems.2", false, "IabResult: Unable to buy item (response: 7:Item Already Owned)");
            Row(store, "srmo.starter.1").OnClick();
            Row(store, "srmo.gems.2").OnClick();

            // 1000 + 1000 souls from the pack. Gems are 5 + 20 from the pack + 70 from srmo.gems.2
            // = 95.
            Assert.Equal((2000, 95), ((int)Player.souls, (int)Player.gems));
            Assert.True(Player.IsCharacterOpened(1));
            Assert.True(SkinController.Instance.GetSkin("Fox").shopInfo.isOpened);
            Assert.Equal("inp", SPlayerPrefs.GetString("purchased"));
            Assert.False(PopUpController.Instance.IsPopUpActive("Purchasing"));
        }

        [Fact]
        public void Store_prices_without_decimals_or_with_a_thousands_mark_give_the_outfit_and_character_in_cents()
        {
            StartGame(() =>
            {
                FoxAndGold();
                // Re-adding the product replaces its price. "500" has no decimals, so it becomes
                // 500 × 100 = 50000.
                IAP.AddProduct("srmo.skin.gold", "Gold", "500", "Gold outfit");
                // Here the comma is a thousands mark: "1,299.00" becomes 129900.
                IAP.AddProduct("srmo.character.fox", "Fox", "1,299.00", "Fox");
                Scenes.productIds.Add("srmo.character.fox");
            });
            Assert.Equal(50000f, SkinController.Instance.GetSkin("Gold").shopInfo.money);
            Assert.Equal(129900f, GameController.Instance.avatarController.charAvatars[1].money);
        }

        [Fact]
        public void Non_consumables_are_routed_by_product_id_prefix_and_owned_ones_restored_from_the_store()
        {
            // The store reports Gold as owned before the start; opening the store restores it.
            IAP.androidPurchasedItems.Add(new GooglePurchase("srmo.skin.gold"));
            StartGame(FoxAndGold);
            OpenStore();
            SkinController skins = SkinController.Instance;
            Assert.All(skins.GetSkin("Gold").skinParts, p => Assert.True(p.shopInfo.isOpened));
            Assert.True(skins.GetSkin("Gold").shopInfo.isOpened);

            InApp inApp = InApp.Instance;
            foreach (string id in new[] { "srmo.skinpart1.fox.hat", "srmo.skinpart2.fox.body", "srmo.character.fox" })
                IAP.SetTestPurchaseResult(id, true);
            inApp.PurchaceNonConsumable("srmo.skinpart1.fox.hat");
            Assert.True(skins.GetSkinPartToLowerCases("fox.hat").shopInfo.isOpened);
            // An outfit opens only when all of its parts are opened.
            Assert.False(skins.GetSkin("Fox").shopInfo.isOpened);
            inApp.PurchaceNonConsumable("srmo.skinpart2.fox.body");
            Assert.True(skins.GetSkin("Fox").shopInfo.isOpened);
            // Owning all of Fox's parts does not open the character; that takes its own product.
            Assert.False(Player.IsCharacterOpened(1));
            inApp.PurchaceNonConsumable("srmo.character.fox");
            Assert.True(Player.IsCharacterOpened(1));
        }

        [Fact]
        public void CloseOffer_picks_the_next_bigger_gem_pack_else_the_nearest()
        {
            StartGame();
            OpenStore();
            InApp inApp = InApp.Instance;
            // srmo.gems.2 gives 70 gems, the smallest pack above 30.
            Assert.Equal("srmo.gems.2", inApp.CloseOffer(30, inappPanel.PurchaseType.GEMS));
            // A pack of exactly 70 is passed over for the next bigger one.
            Assert.Equal("srmo.gems.3", inApp.CloseOffer(70, inappPanel.PurchaseType.GEMS));
            // The third argument excludes that product from the choice.
            Assert.Equal("srmo.gems.3", inApp.CloseOffer(30, inappPanel.PurchaseType.GEMS, "srmo.gems.2"));
            // No pack reaches 500, so the nearest, the largest, is chosen.
            Assert.Equal("srmo.gems.3", inApp.CloseOffer(500, inappPanel.PurchaseType.GEMS));
            // No soul packs are listed, so there is no offer.
            Assert.Null(inApp.CloseOffer(30, inappPanel.PurchaseType.SOULS));
        }

        [Fact]
        public void A_skipped_or_unfinished_video_pays_nothing()
        {
            StartGame();
            PopUpMoreGems offer = (PopUpMoreGems)PopUpController.Instance.ShowPopUp("MoreGems");
            QuickOffer video = ((System.Collections.Generic.List<QuickOffer>)Get(offer, "quickOffers"))[0];
            Advertisement.SetTestAdReady(true, ShowResult.Skipped);
            video.OnClickVideo();
            Chartboost.SetTestAds(false, true, watchedToEnd: false);
            CommercialController.Instance.CacheRewardVideo();
            video.OnClickVideo();
            // Still the start's 5 gems after both attempts.
            Assert.Equal(5, (int)Player.gems);
            Assert.Equal(0, SPlayerPrefs.GetInt("waitLevel"));
        }

        [Fact]
        public void Unknown_texts_and_languages_without_a_file_fall_back_to_the_key()
        {
            // No StartGame here; the instance is used on its own.
            LocalizationController loc = LocalizationController.Instance;
            Assert.Equal("NO_SUCH_KEY", loc.GetStr("NO_SUCH_KEY"));
            Assert.Equal("Day", loc.GetStr("DA{*}", "Y"));
            Engine.Reset();
            // No language file ships for Icelandic, so every text falls back to its key.
            Application.systemLanguage = SystemLanguage.Icelandic;
            Assert.Equal("LVL_SHORT", LocalizationController.Instance.GetStr("LVL_SHORT"));
        }
    }
}
