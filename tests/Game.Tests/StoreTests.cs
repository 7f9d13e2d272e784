using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ChartboostSDK;
using Prime31;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;
using Part = SkinController.SkinPartType;

namespace Game.Tests
{
    /// <summary>Store, ads and the outside services: J4, J8, J21, J22, J23, J25, J27, J28.</summary>
    public class StoreTests : Scene
    {
        static readonly string[] Tasks = { "MakeJumpsTask", "UseAbilityTask", "CollectSoulTask", "FinishWithTask", "FinishRounds",
            "MakeDoubleJumpsTask", "RunWithAnotherHaircut", "DoKillsTask", "CollectAbilityTask", "CollectGemsTask", "JumpAboveObstacleTask",
            "CollectEnemySoulTask", "CollectTrophy", "JumpAboveEnemyTask", "WinRounds", "DoDiesTask", "MRunWithSkinPartTask", "WinRoundsinRow",
            "TotalTrophy", "DoKillsTaskWith", "CollectBigBoostTask" };

        static readonly string[] Store = { "srmo.souls.1", "srmo.gems.1", "srmo.gems.2", "srmo.gems.3", "srmo.starter.1", "srmo.character.fox", "srmo.skin.gold" };

        public StoreTests()
        {
            IAP.ResetTest();
            Advertisement.SetTestAdReady(false);
            Chartboost.SetTestAds(false, false);
            AdMob.SetTestAds(false, false, false);
            AndroidJavaObject.calls.Clear();
            Statics();
            IAP.AddTestProduct("srmo.souls.1", "Souls", "0.99", "5000 souls");
            IAP.AddTestProduct("srmo.gems.1", "Gems", "0.99", "10 gems");
            IAP.AddTestProduct("srmo.gems.2", "Gems", "3.99", "50 gems");
            IAP.AddTestProduct("srmo.gems.3", "Gems", "6.99", "100 gems");
            IAP.AddTestProduct("srmo.starter.1", "Starter pack", "2.99", "1000 souls 20 gems Fox");
            IAP.AddTestProduct("srmo.character.fox", "Fox", "1.99", "Fox");
            IAP.AddTestProduct("srmo.skin.gold", "Gold", "4,99", "Gold outfit");
        }

        public override void Dispose()
        {
            base.Dispose();
            Statics();
            IAP.ResetTest();
            Application.systemLanguage = SystemLanguage.English;
        }

        // What outlives Engine.Reset: the ad SDKs' static events (holding CommercialControllers' handlers)
        // and AbstractMenu's registry (for menus that never woke).
        static void Statics()
        {
            foreach (Type t in new[] { typeof(Chartboost), typeof(AdMob) })
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.NonPublic))
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(null, null);
        }

        static T Add<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent.transform);
            return go.AddComponent<T>();
        }

        static SkinController.SkinInfo Skin(int id, string name)
        {
            return new SkinController.SkinInfo { skinID = id, skinParts = new List<SkinController.SkinPartInfo>(), shopInfo = new AvatarController.ShopInfo { name = name } };
        }

        static SkinController.SkinPartInfo Piece(int id, string skin, string name, Part type)
        {
            return new SkinController.SkinPartInfo { skinID = id, parentSkin = skin, name = name, skinPartType = type };
        }

        static PopUp ScenePopUp<T>(GameObject parent, string name) where T : PopUp
        {
            T p = Add<T>(parent, name);
            if (p is PopUpSettings)
                foreach (string f in new[] { "music", "sound" }) Set(p, f, Add<Image>(p.gameObject, f));
            return p;
        }

        static GUIController Gui(GameObject parent)
        {
            GUIController gui = Add<GUIController>(parent, "GUIController");
            Set(gui, "guiActionSource", Add<AudioSource>(gui.gameObject, "Action"));
            Set(gui, "guiHintSource", Add<AudioSource>(gui.gameObject, "Hint"));
            Set(gui, "magicCircle", new GameObject("MagicCircle"));
            gui.charSceneCamera = Add<Camera>(gui.gameObject, "CharCamera");
            return gui;
        }

        /// <summary>"0_InitMenu" in small: the managers, a catalogue of "Runner" (open, outfit "Dress00") and "Fox"
        /// (outfit "Fox": hat and body), a paid outfit "Gold", the starter challenge tasks, and the pop-ups
        /// "Purchasing" and "Settings". One frame runs, so every Start is done.</summary>
        void World()
        {
            AvatarController avatars = Engine.NewPrefab("AvatarController").AddComponent<AvatarController>();
            avatars.charAvatars = new[] {
                new AvatarController.CharShopInfo(true) { defaultViewCharacter = "Runner", skinAttached = "Dress00" },
                new AvatarController.CharShopInfo(false) { defaultViewCharacter = "Fox", dispayedName = "Fox", skinAttached = "Fox", itemID = 1 } };
            Resources.Register("Avatar/AvatarController", avatars);
            for (int i = 0; i < Tasks.Length; i++)
            {
                MTask task = Engine.NewPrefab(Tasks[i]).AddComponent<MTask>();
                task.loadID = i;
                Resources.Register("Tasks/" + Tasks[i], task);
            }
            GameObject root = new GameObject("InitMenu");
            root.SetActive(false);
            SkinController skins = Add<SkinController>(root, "SkinController");
            Set(skins, "skinsList", new List<SkinController.SkinInfo> { Skin(0, "Dress00"), Skin(1, "Fox"), Skin(2, "Gold") });
            Set(skins, "skinPartInfos", new List<SkinController.SkinPartInfo> { Piece(1, "Dress00", "Dress", Part.BODY),
                Piece(2, "Fox", "Fox Hat", Part.HAT), Piece(3, "Fox", "Fox Body", Part.BODY), Piece(4, "Gold", "Gold Hat", Part.HAT), Piece(5, "Gold", "Gold Legs", Part.FOOT) });
            Gui(root);
            PopUpController popUps = Add<PopUpController>(root, "PopUpController");
            Set(popUps, "scenePopUps", new[] { ScenePopUp<PopUp>(popUps.gameObject, "Purchasing"), ScenePopUp<PopUpSettings>(popUps.gameObject, "Settings") });
            SoundController sound = Add<SoundController>(root, "SoundController");
            AudioMixer mixer = new AudioMixer();
            foreach (string f in new[] { "musicGroup", "soundGroup", "soundNetworkGroup" }) Set(sound, f, new AudioMixerGroup { audioMixer = mixer });
            Set(Add<InApp>(root, "InApp"), "crossProductIds", Store);
            Add<CommercialController>(root, "CommercialController");
            Add<MTaskController>(root, "MTaskController");
            Add<GameController>(root, "GameController");
            root.SetActive(true);
            Engine.Step();
        }

        /// <summary>The main menu's shop tabs that the purchase handlers and the badge count read; registered
        /// hidden, as while the store tab is on screen.</summary>
        static void ShopMenus()
        {
            GameObject go = new GameObject("MainMenu");
            go.SetActive(false);
            MainMenu main = go.AddComponent<MainMenu>();
            main.shopLeftMenu = Add<ShopLeftMenu>(go, "ShopLeftMenu");
            main.shopLeftMenu.charPanel = Add<CardPanel>(go, "Characters");
            main.shopRightMenu = Add<ShopRightMenu>(go, "ShopRightMenu");
            main.shopRightMenu.charPanels = new CardPanel[] { Add<SkinPanel>(go, "Skins"), Add<HatPanel>(go, "Hats"), Add<BodyPanel>(go, "Bodies"), Add<LegsPanel>(go, "Legs") };
            AbstractMenu.RegisterMenu(main);
        }

        /// <summary>The store tab (screen +2): BonusesMenu over a PurchaseHolder whose rows are inappPanel clones.</summary>
        static BonusesMenu StoreTab()
        {
            GameObject row = Engine.NewPrefab("InappRow");
            row.AddComponent<RectTransform>();
            inappPanel panel = row.AddComponent<inappPanel>();
            foreach (string f in new[] { "inappIco", "purchaseIco" }) Set(panel, f, Add<Image>(row, f));
            foreach (string f in new[] { "inappNameText", "inappPriceText", "inappPurchaseText" }) Set(panel, f, Add<Text>(row, f));
            Set(panel, "canvasGroup", row.AddComponent<CanvasGroup>());
            MyPurchaseInfo info = Engine.NewPrefab("Reward").AddComponent<MyPurchaseInfo>();
            foreach (string f in new[] { "valueText", "kindText" }) Set(info, f, Add<Text>(info.gameObject, f));
            Set(panel, "inappGetText", info);
            foreach (string f in new[] { "gemsIcons", "soulsIcons", "additionalIcons", "priceTypeIcons" }) Set(panel, f, new[] { new Sprite(), new Sprite(), new Sprite() });
            Set(panel, "colors", new[] { Color.blue, Color.red, Color.white });

            GameObject tab = new GameObject("BonusesMenu");
            tab.SetActive(false);
            tab.AddComponent<RectTransform>();
            PurchaseHolder holder = Add<PurchaseHolder>(tab, "PurchaseHolder");
            holder.gameObject.AddComponent<RectTransform>();
            Set(holder, "inappField", panel);
            BonusesMenu bonuses = tab.AddComponent<BonusesMenu>();
            bonuses.purchaseHolder = holder;
            tab.SetActive(true);
            return bonuses;
        }

        static inappPanel Row(BonusesMenu store, string productId)
        {
            return store.purchaseHolder.GetComponentsInChildren<inappPanel>().Single(p => p.inappProduct.productId == productId);
        }

        static PlayerInfo Player { get { return Singleton<PlayerInfo>.Instance; } }

        static AvatarController.CharShopInfo Fox { get { return Singleton<GameController>.Instance.avatarController.charAvatars[1]; } }

        // ---- one test a job ----

        [Fact]
        public void J4_SettingsToggleMusicAndSoundsAndTheChoiceSurvivesARestart()
        {
            World();
            SoundController sound = Singleton<SoundController>.Instance;
            PopUpSettings settings = (PopUpSettings)Singleton<PopUpController>.Instance.ShowPopUp("Settings");
            settings.SetMusic();
            settings.onCancell();
            Assert.True(sound.isMusic());

            Singleton<PopUpController>.Instance.ShowPopUp("Settings");
            settings.SetMusic();
            settings.SetSound();
            settings.onOk();
            Assert.False(settings.IsShowed);
            Assert.False(sound.isMusic());
            Assert.False(sound.isSounds());
            Assert.Equal(-1, PlayerPrefs.GetInt("volume_m"));

            Engine.Reset();
            World();
            Assert.False(Singleton<SoundController>.Instance.isMusic());
            Assert.False(Singleton<SoundController>.Instance.isSounds());
        }

        [Fact]
        public void J8_StoreListsBundlesAndAPaidStarterPackGrantsItsContents()
        {
            World();
            ShopMenus();
            BonusesMenu store = StoreTab();
            store.Show();
            string[] listed = store.purchaseHolder.GetComponentsInChildren<inappPanel>().Select(p => p.inappProduct.productId).OrderBy(s => s).ToArray();
            Assert.Equal(new[] { "srmo.gems.1", "srmo.gems.2", "srmo.gems.3", "srmo.starter.1" }, listed);
            Assert.Equal(499f, Singleton<SkinController>.Instance.GetSkin("Gold").shopInfo.money);

            int souls = Player.souls, gems = Player.gems;
            IAP.SetTestPurchaseResult("srmo.starter.1", true);
            Row(store, "srmo.starter.1").OnClick();
            Assert.Equal(souls + 1000, (int)Player.souls);
            Assert.Equal(gems + 20, (int)Player.gems);
            Assert.True(Player.IsCharacterOpened(1));
            Assert.True(Singleton<SkinController>.Instance.GetSkin("Fox").shopInfo.isOpened);
            Assert.Equal("inp", SPlayerPrefs.GetString("purchased"));
            Assert.False(Singleton<PopUpController>.Instance.IsPopUpActive("Purchasing"));
        }

        [Fact]
        public void J21_RewardedVideoGrantsGemsAndMovesTheCooldown()
        {
            Chartboost.SetTestAds(false, true);
            World();
            int gems = Player.gems;
            Add<QuickOffer>(null, "VideoOffer").OnClickVideo();
            Assert.Equal(gems + 2, (int)Player.gems);
            Assert.Equal(gems + 2, (int)IntEnc.DeSerializeFromStr("gems", 0));
            Assert.Equal(1, SPlayerPrefs.GetInt("waitLevel"));
        }

        [Fact]
        public void J21_InterstitialPausesTheGameUntilClosedAndTheBannerComesAndGoes()
        {
            Chartboost.SetTestAds(true, false);
            AdMob.SetTestAds(true, false, false);
            CommercialController ads = Add<CommercialController>(null, "CommercialController");
            float scaleWhileShown = -1f;
            Chartboost.didDisplayInterstitial += l => scaleWhileShown = Time.timeScale;
            ads.ShowUpInterstitial(0.5f);
            Engine.Run(0.3f);
            Assert.Equal(-1f, scaleWhileShown);
            Engine.Run(0.3f);
            Assert.Equal(0f, scaleWhileShown);
            Assert.Equal(1f, Time.timeScale);

            ads.ShowBanner();
            Assert.True(AdMob.isBannerShown);
            ads.EndUpAllCommercial();
            Assert.False(AdMob.isBannerShown);
        }

        [Fact]
        public void J22_StartSchedulesTheComeBackNotificationsAfterClearingOldOnes()
        {
            World();
            const string plugin = "com.torritix.notificationplugin.Notification.";
            Assert.Equal(new[] { plugin + "ClearNotification", plugin + "SheduleOnLockNotification" }, AndroidJavaObject.calls);
        }

        [Fact]
        public void J23_TextsComeFromTheShippedLanguageFile()
        {
            LocalizationController loc = Singleton<LocalizationController>.Instance;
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
            Assert.InRange((int)timing._timer - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), -5, 0);

            NothingAnswers();
            DateTime before = timing.utcDateTime;
            Assert.False(TimeCheck(timing));
            Assert.True(timing.isError);
            Assert.True(timing.utcDateTime > before, "the clock keeps running offline");
        }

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
        public void J27_ShareWritesTheScreenshotAndOpensTheChooser()
        {
            Camera cam = Add<Camera>(null, "MainCamera");
            cam.gameObject.tag = "MainCamera";
            cam.gameObject.AddComponent<DataSender>();
            Engine.Step();
            bool? shared = null;
            cam.GetComponent<DataSender>().ShareToTwitter("I won!", ok => shared = ok);
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "screen.png")));
            Assert.Equal("com.unity3d.player.UnityPlayer.currentActivity.startActivity", AndroidJavaObject.calls.Last());
            Assert.Contains("android.content.Intent.createChooser", AndroidJavaObject.calls);
            Engine.SendMessageToAll("ShareSucseesEvent", "twitter");
            Assert.True(shared);
        }

        [Fact]
        public void J28_PopUpsOpenByNameFromTheRegistryAndTheBackKeyClosesThem()
        {
            Gui(null);
            Resources.Register("PopUps/Warning", Engine.NewPrefab("Warning").AddComponent<PopUp>());
            PopUpController popUps = Add<PopUpController>(null, "PopUpController");
            PopUp warning = popUps.ShowPopUp("Warning");
            Assert.Equal("Warning", warning.name);
            Assert.True(popUps.IsPopUpActive("Warning"));
            Input.SetKey(KeyCode.Escape, true);
            Engine.Step();
            Assert.Equal(0, popUps.Count);
            Assert.True(warning == null);
        }

        // ---- the rules those jobs rest on ----

        [Fact]
        public void UnpaidPurchasesGrantNothing()
        {
            World();
            ShopMenus();
            BonusesMenu store = StoreTab();
            store.Show();
            int souls = Player.souls, gems = Player.gems;
            Row(store, "srmo.gems.2").OnClick();
            Row(store, "srmo.starter.1").OnClick();
            Singleton<InApp>.Instance.PurchaceNonConsumable("srmo.character.fox");
            Assert.Equal(souls, (int)Player.souls);
            Assert.Equal(gems, (int)Player.gems);
            Assert.False(Player.IsCharacterOpened(1));
            Assert.Equal("", SPlayerPrefs.GetString("purchased"));
            Assert.False(Singleton<PopUpController>.Instance.IsPopUpActive("Purchasing"));
        }

        [Fact]
        public void ItemsTheStoreReportsOwnedCountAsBought()
        {
            World();
            ShopMenus();
            IAP.androidPurchasedItems.Add(new GooglePurchase("srmo.character.fox"));
            BonusesMenu store = StoreTab();
            store.Show();
            Assert.True(Player.IsCharacterOpened(1));
            int gems = Player.gems;
            IAP.SetTestPurchaseResult("srmo.gems.2", false, "IabResult: Unable to buy item (response: 7:Item Already Owned)");
            Row(store, "srmo.gems.2").OnClick();
            Assert.Equal(gems + 50, (int)Player.gems);
            Assert.Equal("inp", SPlayerPrefs.GetString("purchased"));
        }

        [Fact]
        public void NonConsumablesAreRoutedByProductIdPrefix()
        {
            World();
            ShopMenus();
            InApp inApp = Singleton<InApp>.Instance;
            SkinController skins = Singleton<SkinController>.Instance;
            foreach (string id in new[] { "srmo.skinpart1.fox.hat", "srmo.skinpart2.fox.body", "srmo.skin.gold", "srmo.character.fox" })
                IAP.SetTestPurchaseResult(id, true);

            inApp.PurchaceNonConsumable("srmo.skinpart1.fox.hat");
            Assert.True(skins.GetSkinPartToLowerCases("fox.hat").shopInfo.isOpened);
            Assert.False(skins.GetSkin("Fox").shopInfo.isOpened);
            inApp.PurchaceNonConsumable("srmo.skinpart2.fox.body");
            Assert.True(skins.GetSkin("Fox").shopInfo.isOpened);

            inApp.PurchaceNonConsumable("srmo.skin.gold");
            Assert.All(skins.GetSkin("Gold").skinParts, p => Assert.True(p.shopInfo.isOpened));
            Assert.True(skins.GetSkin("Gold").shopInfo.isOpened);
            Assert.False(Player.IsCharacterOpened(1));

            inApp.PurchaceNonConsumable("srmo.character.fox");
            Assert.True(Player.IsCharacterOpened(1));
            Assert.True(Fox.isOpened);
        }

        [Fact]
        public void CloseOfferPicksTheNextBiggerGemPackElseTheNearest()
        {
            World();
            InApp inApp = Singleton<InApp>.Instance;
            Assert.Equal("srmo.gems.2", inApp.CloseOffer(30, inappPanel.PurchaseType.GEMS));
            Assert.Equal("srmo.gems.3", inApp.CloseOffer(50, inappPanel.PurchaseType.GEMS));
            Assert.Equal("srmo.gems.3", inApp.CloseOffer(30, inappPanel.PurchaseType.GEMS, "srmo.gems.2"));
            Assert.Equal("srmo.gems.3", inApp.CloseOffer(500, inappPanel.PurchaseType.GEMS));
            Assert.Null(inApp.CloseOffer(30, inappPanel.PurchaseType.SOULS));
        }

        [Fact]
        public void VideoRewardsOnlyAFinishedVideo()
        {
            World();
            QuickOffer offer = Add<QuickOffer>(null, "VideoOffer");
            int gems = Player.gems;
            Advertisement.SetTestAdReady(true, ShowResult.Skipped);
            offer.OnClickVideo();
            Assert.Equal(gems, (int)Player.gems);
            Advertisement.SetTestAdReady(true, ShowResult.Finished);
            offer.OnClickVideo();
            Assert.Equal(gems + 2, (int)Player.gems);

            Chartboost.SetTestAds(false, true, watchedToEnd: false);
            Singleton<CommercialController>.Instance.CacheRewardVideo();
            offer.OnClickVideo();
            Assert.Equal(gems + 2, (int)Player.gems);
            Assert.Equal(1, SPlayerPrefs.GetInt("waitLevel"));
        }

        [Fact]
        public void UnknownTextsAndLanguagesWithoutAFileFallBackToTheKey()
        {
            LocalizationController loc = Singleton<LocalizationController>.Instance;
            Assert.Equal("NO_SUCH_KEY", loc.GetStr("NO_SUCH_KEY"));
            Assert.Equal("Day", loc.GetStr("DA{*}", "Y"));
            Engine.Reset();
            Application.systemLanguage = SystemLanguage.Icelandic;
            Assert.Equal("LVL_SHORT", Singleton<LocalizationController>.Instance.GetStr("LVL_SHORT"));
        }

        [Fact]
        public void BackKeyClosesTheFrontPopUpFirstThenCallsTheBackAction()
        {
            Gui(null);
            DefaultPopUp quit = Engine.NewPrefab("Quit").AddComponent<DefaultPopUp>();
            Set(quit, "contentText", Add<Text>(quit.gameObject, "Text"));
            Resources.Register("PopUps/Quit", quit);
            GameObject parent = new GameObject("PopUpController");
            parent.SetActive(false);
            PopUpController popUps = parent.AddComponent<PopUpController>();
            Set(popUps, "defaultPopUpPrefab", quit);
            PopUp first = ScenePopUp<PopUp>(parent, "First"), second = ScenePopUp<PopUp>(parent, "Second"), badge = ScenePopUp<PopUp>(parent, "Badge");
            badge.neverClose = true;
            Set(popUps, "scenePopUps", new[] { first, second, badge });
            ((UnityEngine.EventSystems.EventTrigger.TriggerEvent)Get(popUps, "backButtonPressCallBack")).AddListener(e => popUps.ShowAppQuitPopUp());
            popUps.gameObject.SetActive(true);

            popUps.ShowPopUp("First");
            popUps.ShowPopUp("Second");
            popUps.ShowPopUp("Badge");
            Input.SetKey(KeyCode.Escape, true);
            Engine.Step();
            Assert.False(second.IsShowed);
            Assert.True(first.IsShowed);
            Input.SetKey(KeyCode.Escape, true);
            Engine.Step();
            Assert.False(first.gameObject.activeSelf);
            Assert.True(badge.IsShowed);
            Input.SetKey(KeyCode.Escape, true);
            Engine.Step();
            Assert.True(popUps.IsPopUpActive("Quit"));
            popUps.GetComponentInChildren<DefaultPopUp>().OkBtnPress();
            Assert.Equal(0, popUps.Count);
            Assert.True(badge.IsShowed);
        }
    }
}
