/*
 * Runs a single-instance game flow. It registers store purchase handlers that unlock characters,
 * skins and skin parts, moves the game between menu, lobby, play and end states, and builds each
 * race level from a serialized array of level prefabs. A race goes ConnectToLvl (picks the level
 * id), then PlayLevel (loads the level synchronously through StartLoadlevel and LoadLevel, which
 * call AfterlevelLoaded), then a countdown, CheckRunAction polling, StartRunAction and StartRace,
 * and finally FinishRace, which awards trophies, souls and gems. Timed steps use Invoke by method
 * name, and several steps call CancelInvoke, so the order in which Invokes are scheduled decides
 * which ones survive. Player totals live in the PlayerInfo singleton; the race count and win
 * streaks live in PlayerPrefs.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameController : Singleton<GameController>
{
    private AsyncOperation async = null;
    /// <summary>
    /// gameState gates behaviour elsewhere: PlayLevel only runs from GAME_LOBBY, ToMainMenu does
    /// nothing in GAME_MAIN_MENU, and LoadBot returns null in GAME_MAIN_MENU.
    /// </summary>
    public enum GameState
    {
        NONE,
        GAME_MAIN_MENU,
        GAME_LOBBY,
        GAME_PLAY,
        GAME_OPTIONS,
        GAME_END
    }

    public GameState gameState { get; private set; }
    [SerializeField] private string MenuSceneName;
    /// <summary>
    /// Index into levels used by PlayLevel. ConnectToLvl sets it, and the room property "C0" can
    /// override it when it holds a valid index.
    /// </summary>
    [SerializeField] private int levelSceneid;
    [SerializeField] private Level[] levels;
    [SerializeField] protected MainCamera mainCamera;
    [SerializeField] protected BackGroundCamera backGroundCamera;
    public Level level { get; protected set; }
    public int LevelSceneID
    {
        get { return levelSceneid; }
    }
    [SerializeField] public Color[] lobbyColors;
    public AvatarController avatarController;

    /// <summary>
    /// Time.time when PlayLevel began loading. AfterlevelLoaded subtracts the elapsed time from
    /// startLevelPeriod, so the countdown ends startLevelPeriod seconds after PlayLevel, however
    /// long loading took.
    /// </summary>
    private float startLevelTime = 3;
    [SerializeField] private float startLevelPeriod = 3;

    public int gameLevel = 0;
    /// <summary>
    /// Counts CheckRunAction polls and is reset in AfterlevelLoaded. With a maximum of 50 and a
    /// poll every 0.05 s, waiting for a full room lasts about 2.5 seconds at most.
    /// </summary>
    private int startRoomSizeCheching = 0;
    private int startRoomSizeMaxCheching = 50;
    /// <summary>
    /// Rotates level ids in debug mode and after levelChain runs out. It is pre-incremented, so
    /// with three levels the rolls go 1, 2, 0, 1 and so on.
    /// </summary>
    private int levelRollID = 0;

    [SerializeField]
    public float scaleCharacterFactor = 1.0f;

    #region PURCHASE

    /// <summary>
    /// Product ids are routed by prefix, and the three skin-part prefixes share one handler that
    /// reads the panel index from the digit in the id. The avatar controller is loaded from
    /// Resources and parented under this object. Saved player data is deserialized here, and the
    /// game starts in GAME_MAIN_MENU at a 60 fps target with screen sleep disabled.
    /// </summary>
    public override void AfterInitInstance()
    {
        Singleton<InApp>.Instance.AddCallbackForPrefix("srmo.character", MakeCharacterPurchase);
        Singleton<InApp>.Instance.AddCallbackForPrefix("srmo.skin", MakeSkinPurchase);
        Singleton<InApp>.Instance.AddCallbackForPrefix("srmo.skinpart1", MakeSkinPartPurchase);
        Singleton<InApp>.Instance.AddCallbackForPrefix("srmo.skinpart2", MakeSkinPartPurchase);
        Singleton<InApp>.Instance.AddCallbackForPrefix("srmo.skinpart3", MakeSkinPartPurchase);

        avatarController = Instantiate<AvatarController>(Resources.Load<AvatarController>("Avatar/AvatarController"));
        avatarController.transform.SetParent(transform);
        Singleton<PlayerInfo>.Instance.DeSerialize();
        gameState = GameState.GAME_MAIN_MENU;
        Application.targetFrameRate = 60;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    public void MakeCharacterPurchase(string productID, bool isOk)
    {
        if (isOk)
        {
            string prefix = "srmo.character.";
            // Strips the prefix and normalizes the rest: a suffix "Ninja Cat" becomes "ninja.cat".
            // Each avatar name is normalized the same way before comparing, so case and spaces do
            // not matter.
            string itemName = productID.Substring(prefix.Length).ToLower().Replace(' ', '.');
            // The loop does not stop at the first match, so every avatar whose normalized name
            // matches is unlocked.
            foreach (AvatarController.CharShopInfo it in Singleton<GameController>.Instance.avatarController.charAvatars)
            {
                string curItem = it.name.ToLower().Replace(' ', '.');
                if (itemName == curItem)
                {
                    UnlockCharacter(it);
                    // Only while the left shop is active and shown does the purchase also play the
                    // buy animation, select the bought card and, if the selected index is
                    // unchanged after SellectCard, call OnSellectPress directly. Otherwise only
                    // the unlock happens.
                    if (AbstractMenu.GetMainMenu().shopLeftMenu.gameObject.activeInHierarchy)
                    {
                        if (AbstractMenu.GetMainMenu().shopLeftMenu.isShow)
                        {
                            AbstractMenu.GetMainMenu().charMesh.BuyPlay(3);
                            AbstractMenu.GetMainMenu().baseMenu.prevMoney = 180;
                            int sellectedCard = AbstractMenu.GetMainMenu().shopLeftMenu.charPanel.sellectedCard;
                            AbstractMenu.GetMainMenu().shopLeftMenu.charPanel.SellectCard(true, new int[] { it.itemID });
                            if (sellectedCard == AbstractMenu.GetMainMenu().shopLeftMenu.charPanel.sellectedCard)
                            {
                                AbstractMenu.GetMainMenu().shopLeftMenu.OnSellectPress();
                            }
                        }
                    }
                }
            }
        }
    }

    public void MakeSkinPurchase(string productID, bool isOk)
    {
        if (isOk)
        {
      
            // Opens the skin and every one of its parts at once. A single part purchase, by
            // contrast, opens the parent skin only after all of its parts are open.
            string prefix = "srmo.skin.";
            string itemName = productID.Substring(prefix.Length).ToLower().Replace(' ', '.');
            SkinController.SkinInfo skin = Singleton<SkinController>.Instance.GetSkinToLowerCases(itemName);
            if (skin != null)
            {
                skin.shopInfo.isOpened = true;
                SkinController.SkinInfo it = skin;
                if (it != null)
                {
                    it.shopInfo.isOpened = true;
                    foreach (SkinController.SkinPartInfo curSkinPart in it.skinParts)
                    {
                        curSkinPart.shopInfo.isOpened = true;
                    }

                }


                // Skins are refreshed on right-shop panel 0. OnSellectPress runs only when that
                // panel is also the active one.
                if (AbstractMenu.GetMainMenu().shopRightMenu.gameObject.activeInHierarchy && AbstractMenu.GetMainMenu().shopRightMenu.charPanels[0].gameObject.activeInHierarchy)
                {
                    if (AbstractMenu.GetMainMenu().shopRightMenu.isShow)
                    {
                        AbstractMenu.GetMainMenu().charMesh.BuyPlay(3);
                        AbstractMenu.GetMainMenu().baseMenu.prevMoney = 180;
                        int sellectedCard = AbstractMenu.GetMainMenu().shopRightMenu.charPanels[0].sellectedCard;
                        AbstractMenu.GetMainMenu().shopRightMenu.charPanels[0].SellectCard(true, new int[] { skin.skinID });
                        if (sellectedCard == AbstractMenu.GetMainMenu().shopRightMenu.charPanels[0].sellectedCard)
                        {
                            if (AbstractMenu.GetMainMenu().shopRightMenu.ActivePanel == AbstractMenu.GetMainMenu().shopRightMenu.charPanels[0])
                            {
                                AbstractMenu.GetMainMenu().shopRightMenu.OnSellectPress();
                            }
                        }
                    }
                }
            }
        }
    }

    public void MakeSkinPartPurchase(string productID, bool isOk)
    {
        if (isOk)
        {
      
            // Only the prefix length is used, and any single digit gives the same length. For
            // example, "srmo.skinpart2.Blue Cap" yields itemName "blue.cap".
            string prefix = "srmo.skinpart0.";
            string itemName = productID.Substring(prefix.Length).ToLower().Replace(' ', '.');
            // The one character after "srmo.skinpart" is parsed as the right-shop panel index; in
            // the example above pref is 2, so charPanels[2] is refreshed. int.Parse throws if that
            // character is not a digit.
            int pref = int.Parse(productID.Substring("srmo.skinpart".Length, 1));
            SkinController.SkinPartInfo skin = Singleton<SkinController>.Instance.GetSkinPartToLowerCases(itemName);
            if (skin != null)
            {
                UnlockSkinPart(skin);


                if (AbstractMenu.GetMainMenu().shopRightMenu.gameObject.activeInHierarchy && AbstractMenu.GetMainMenu().shopRightMenu.charPanels[pref].gameObject.activeInHierarchy)
                {
                    if (AbstractMenu.GetMainMenu().shopRightMenu.isShow)
                    {

                        AbstractMenu.GetMainMenu().charMesh.BuyPlay(3);
                        AbstractMenu.GetMainMenu().baseMenu.prevMoney = 180;
                        int sellectedCard = AbstractMenu.GetMainMenu().shopRightMenu.charPanels[pref].sellectedCard;
                        AbstractMenu.GetMainMenu().shopRightMenu.charPanels[pref].SellectCard(true, new int[] { skin.skinID });
                        if (sellectedCard == AbstractMenu.GetMainMenu().shopRightMenu.charPanels[pref].sellectedCard)
                        {
                            if (AbstractMenu.GetMainMenu().shopRightMenu.ActivePanel == AbstractMenu.GetMainMenu().shopRightMenu.charPanels[pref])
                            {

                                AbstractMenu.GetMainMenu().shopRightMenu.OnSellectPress();
                            }
                        }
                    }
                }
            }

        }
    }
    #endregion

    /// <summary>
    /// Records the unlock persistently through PlayerInfo by itemID, then sets the in-memory shop
    /// flags for the character, its attached skin with all of that skin's parts, and the
    /// character's default hair. A missing skin or hair is skipped.
    /// </summary>
    public void UnlockCharacter(AvatarController.CharShopInfo it)
    {

        Singleton<PlayerInfo>.Instance.UnlockCharacter(it.itemID);
        SkinController.SkinInfo curItemSkin = Singleton<SkinController>.Instance.GetSkin(it.skinAttached);
        it.isOpened = true;
        if (curItemSkin != null)
        {

            curItemSkin.shopInfo.isOpened = true;
            foreach (SkinController.SkinPartInfo curSkinPart in curItemSkin.skinParts)
            {
                curSkinPart.shopInfo.isOpened = true;
            }
        }
        SkinController.SkinPartInfo CharacterHair = Singleton<SkinController>.Instance.GetDefaultHair(it.itemID);
        if (CharacterHair != null)
        {
            CharacterHair.shopInfo.isOpened = true;
        }
    }

    /// <summary>
    /// Opens the part, then opens its parent skin once every part of that skin is open. If a skin
    /// has parts A, B and C with A and B already open, buying C opens the skin; buying only B
    /// leaves it closed. A skin that is already open is left as it is.
    /// </summary>
    public void UnlockSkinPart(SkinController.SkinPartInfo its)
    {
        SkinController.SkinPartInfo it = its;
        its.shopInfo.isOpened = true;
        if (it != null)
        {
            it.shopInfo.isOpened = true;

            its.shopInfo.isOpened = true;
            SkinController.SkinInfo curItemSkin = Singleton<SkinController>.Instance.GetSkin(its.parentSkin);
            if (curItemSkin != null)
            {
                if (!curItemSkin.shopInfo.isOpened)
                {
                    bool checkC = true;
                    foreach (SkinController.SkinPartInfo curSkinPart in curItemSkin.skinParts)
                    {
                        if (!curSkinPart.shopInfo.isOpened)
                        {
                            checkC = false;
                            break;
                        }
                    }
                    if (checkC)
                    {
                        curItemSkin.shopInfo.isOpened = true;
                    }
                }
            }
        }
    }



    private void Awake()
    {
        InitInstance();
    }

    private void Start()
    {
        // The SkinController instance is fetched before the main menu is shown and the challenge
        // menu state is updated.
        SkinController sc =Singleton<SkinController>.Instance; 
        Debug.Log("SkinController preinitialized: " + sc.name);
        Singleton<GUIController>.Instance.ShowMenu(AbstractMenu.MenuListID.MAIN);

        Singleton<MTaskController>.Instance.UpdateChallangeMenuState();
    }

    private void OnDisable()
    {

    }
    /// <summary>
    /// Level ids for the first ten races, indexed by race count. Races 2, 5 and 7 use level 1, race
    /// 9 uses level 2, and the rest use level 0. From race 10 on, ConnectToLvl rotates through
    /// levels using levelRollID.
    /// </summary>
    private int[] levelChain = new int[] { 0, 0, 1, 0, 0, 1, 0, 1, 0, 2 };
    /// <summary>
    /// Count of races started. The value -1 means it has not yet been read from the PlayerPrefs key
    /// "Race"; ConnectToLvl and StartRace load it lazily.
    /// </summary>
    public int race = -1;
    /// <summary>
    /// The trophies StartRace took as the entry stake, which FinishRace gives back.
    /// </summary>
    private int trophyStake;
    /// <summary>
    /// Switches to the lobby, goes online through PhotonController, resets the camera zoom to 2 and
    /// clears the camera. CancelInvoke first drops delayed calls left from earlier steps. With
    /// mapChange false, levelSceneid keeps its old value. For example, race 5 picks levelChain[5] =
    /// 1, while race 12 rolls the next id.
    /// </summary>
    public void ConnectToLvl(bool mapChange)
    {

        CancelInvoke();

        QualitySettings.blendWeights = BlendWeights.FourBones;
        gameState = GameState.GAME_LOBBY;
        Singleton<GUIController>.Instance.ShowMenu(AbstractMenu.MenuListID.LOBBY);

        Singleton<PhotonController>.Instance.offlineMode = false;

        Singleton<PhotonController>.Instance.MakeRandomConnection();

        Singleton<GameController>.Instance.GetMainCamera().cameraZoomFactor = 2f;


        Singleton<GameController>.Instance.GetMainCamera().Clear();

        Singleton<PlayerInfo>.Instance.GAStartLevel();
        if (race == -1)
            race = PlayerPrefs.GetInt("Race", 0);
        if (mapChange)
        {
            if (Singleton<PlayerInfo>.Instance.debugMode)
            {
                levelSceneid = ++levelRollID % levels.Length;
            }
            else
            {
  
                if (race < levelChain.Length)
                {
                    levelSceneid = levelChain[race];
                } else
                {
                    levelSceneid = ++levelRollID % levels.Length;
                }
            }
        }
    }

    /// <summary>
    /// These three lookups index levels directly, so id must be from 0 to levels.Length - 1 or they
    /// throw.
    /// </summary>
    public string GetLevelNameByLevelID(int id)
    {
        return levels[id].SceneName;
    }
    public int GetLevelDifficultByLevelID(int id)
    {
        return levels[id].difficult;
    }
    public Sprite GetLevelPreviewByLevelID(int id)
    {
        return levels[id].mapPreview;
    }

    /// <summary>
    /// The menu is shown 0.01 s later through Invoke, so a CancelInvoke before then drops it.
    /// </summary>
    public void LoadMainMenu()
    {
        Invoke("loadMainMenu", 0.01f);
    }

    private void loadMainMenu()
    {
        Singleton<GUIController>.Instance.ShowMenu(AbstractMenu.MenuListID.MAIN);
    }

    /// <summary>
    /// Does nothing outside GAME_LOBBY. An int "C0" room property within range takes precedence
    /// over the locally chosen levelSceneid; any other value keeps the local choice.
    /// </summary>
    public void PlayLevel()
    {
        if (gameState == GameState.GAME_LOBBY)
        {
            object value = null;

            if (PhotonNetwork.room != null)
            {
                if (PhotonNetwork.room.customProperties.TryGetValue("C0", out value) && value is int)
                {
                    int roomLevelId = (int)value;
                    if (roomLevelId >= 0 && roomLevelId < levels.Length)
                    {
                        levelSceneid = roomLevelId;
                    }
                }
            }

            CancelInvoke();
            startLevelTime = Time.time;

            gameState = GameState.GAME_PLAY;

            Singleton<AbilitiesController>.Instance.ClearAll();

            // LoadLevel runs synchronously, so AfterlevelLoaded has already shown the game menu
            // and scheduled CheckRunAction before the camera clear and SetUpPos below. sendCloth
            // is scheduled after this call, so AfterlevelLoaded's CancelInvoke does not remove it.
            StartLoadlevel(new LoadSceneSata(AfterlevelLoaded, "level", levelSceneid));
            mainCamera.Clear();
			SetUpPos();
			mainCamera.FixPos();
            backGroundCamera.FixPos();

            Singleton<MTaskController>.Instance.BeginRace();
            Singleton<MTaskController>.Instance.UpdateChallangeMenuState();
            Singleton<MTaskController>.Instance.AddMSubFactor("character", Singleton<PlayerInfo>.Instance.currentCharacter);
            Singleton<MTaskController>.Instance.AddMSubFactor("skin", Singleton<PlayerInfo>.Instance.currentSkin);

            Invoke("sendCloth", 1);
			
        }
    }

    /// <summary>
    /// Runs one second after PlayLevel. It records one runWAHC entry if a HAIR part is equipped,
    /// then one runWithSkinPart entry per equipped part, keyed by that part's shop item id.
    /// </summary>
    private void sendCloth() {
        IntEnc hair = null;
        if (Singleton<PlayerInfo>.Instance.skinParts.TryGetValue(SkinController.SkinPartType.HAIR, out hair))
        {
            Singleton<MTaskController>.Instance.AddMData(new MParameter(MTask.MParram.runWAHC, 1));
        }

        foreach (KeyValuePair<SkinController.SkinPartType, IntEnc> it in Singleton<PlayerInfo>.Instance.skinParts)
        {
            Singleton<MTaskController>.Instance.AddMData(new MParameter(MTask.MParram.runWithSkinPart, 1, Singleton<SkinController>.Instance.GetSkinPart(it.Value).shopInfo.itemID));
        }
    }

    private void AfterlevelLoaded()
    {
        Singleton<GUIController>.Instance.ShowMenu(AbstractMenu.MenuListID.GAME);
        // With startLevelPeriod 3 and a load that took 0.4 s, the countdown is 2.6 s. A load
        // longer than 3 s clamps the wait to 0.
        float timeToWait = startLevelPeriod - (Time.time - startLevelTime);
        if (timeToWait < 0)
        {
            timeToWait = 0;
        }
        foreach (KeyValuePair<int, CharAvatar> it in Singleton<PhotonController>.Instance.players)
        {
            it.Value.ShowUpFromPortal();
        }
        // Clears any earlier pending CheckRunAction before the new one is scheduled, and resets
        // the poll counter to match.
        CancelInvoke();
        startRoomSizeCheching = 0;
        Debug.Log("AfterlevelLoaded");
        ((GameMenu)Singleton<GUIController>.Instance.GetMenu(AbstractMenu.MenuListID.GAME)).StartCountdown(timeToWait);
        Invoke("CheckRunAction", timeToWait);
        Singleton<GameController>.Instance.GetMainCamera().Clear();
        Singleton<GameController>.Instance.GetMainCamera().DisableCameraFor(0.25f);
    }

    /// <summary>
    /// The target size is the room's maxPlayers when positive, otherwise PlayerInfo.roomSize. While
    /// fewer players are present, this method reschedules itself every 0.05 s until the counter
    /// reaches 50, then starts the run anyway with whoever is present.
    /// </summary>
    private void CheckRunAction()
    {
        int roomSize = (PhotonNetwork.room != null && PhotonNetwork.room.maxPlayers > 0) ? PhotonNetwork.room.maxPlayers : Singleton<PlayerInfo>.Instance.roomSize;
        if (Singleton<PhotonController>.Instance.players.Count < roomSize)
        {
            if (++startRoomSizeCheching < startRoomSizeMaxCheching)
            {
                Invoke("CheckRunAction", 0.05f);
                return;
            }
        }
        CancelInvoke();
        if (startRoomSizeCheching > startRoomSizeMaxCheching)
        {
            Debug.LogError("ERROR: SOME PLAYERS LOADED LEVEL FOR TO LONG");
        }
        StartRunAction();
    }

    /// <summary>
    /// Stops both countdowns, then removes null entries from players so that only live avatars
    /// begin running, and finally calls StartRace.
    /// </summary>
    public void StartRunAction()
    {
        ((GameMenu)Singleton<GUIController>.Instance.GetMenu(AbstractMenu.MenuListID.GAME)).StopCountdown();
        ((GameMenu)Singleton<GUIController>.Instance.GetMenu(AbstractMenu.MenuListID.GAME)).StopLevelEndCountdown();

        Singleton<PhotonController>.Instance.RemoveNullPlayers();
        foreach (KeyValuePair<int, CharAvatar> it in Singleton<PhotonController>.Instance.players)
        {
            it.Value.BeginRunAction();
        }
        StartRace();
    }

    /// <summary>
    /// The guard makes repeated calls, or a call with no level, do nothing, so the stake is taken
    /// once per race.
    /// </summary>
    public void StartRace()
    {
        if (level == null ||level.isStarted)
        {
            return;
        }
        level.isStarted = true;
        // A 5-trophy entry stake is taken at the start and saved at once. FinishRace gives back what
        // was taken first, so a player who leaves mid-race keeps the loss. The total never goes
        // below 0, so a player with fewer than 5 stakes only what they have.
        trophyStake = Mathf.Min(5, Singleton<PlayerInfo>.Instance.trophy);
        Singleton<PlayerInfo>.Instance.trophy -= 5;
        if (Singleton<PlayerInfo>.Instance.trophy < 0)
        {
            Singleton<PlayerInfo>.Instance.trophy = 0;
        }
        if (race == -1)
            race = PlayerPrefs.GetInt("Race", 0);
        // PlayerPrefs receives race + 1 and the in-memory race is pre-incremented in the analytics
        // call, so both end equal. For example, a stored 4 saves 5 and reports 5.
        PlayerPrefs.SetInt("Race", race + 1);
        Singleton<PlayerInfo>.Instance.trophy.SerializeStr("trophy");
        Singleton<PlayerInfo>.Instance.GAEndSession();
        AnaliticsProxy.StartRace(++race);
    }

    /// <summary>
    /// isStarted is cleared first, so only one finish is counted per started race. "winc" holds
    /// consecutive first places and is reset by any other place; "wintc" counts total wins.
    /// </summary>
    public void FinishRace()
    {
        if (!level.isStarted)
        {
            return;
        }
        level.isStarted = false;
        int finalPlace = Singleton<PhotonController>.Instance.myAvatar.finishPlace;

        IntEnc tmpWinInRow = (IntEnc)PlayerPrefs.GetInt("winc", 0);
        if (finalPlace != 1)
        {
            tmpWinInRow = 0;
            PlayerPrefs.SetInt("winc", 0);
        }
        else
        {
            tmpWinInRow++;
            PlayerPrefs.SetInt("wintc",PlayerPrefs.GetInt("wintc",0) + 1);
            PlayerPrefs.SetInt("winc", tmpWinInRow.GetValue());
        }
        Singleton<MTaskController>.Instance.SetData(new MParameter(MTask.MParram.winInRow, tmpWinInRow));

        // The stake is returned before oldTropy is read, so summTropy counts only GetTropy's
        // award. Example: a player with 12 trophies drops to 7 at the start. Finishing 4th of 6
        // with an unboosted award of -5 gives 7 + 5 = 12, then 12 - 5 = 7, and summTropy is
        // clamped from -5 to 0.
        Singleton<PlayerInfo>.Instance.trophy += trophyStake;

        float oldTropy = Singleton<PlayerInfo>.Instance.trophy;

        float addTrophy = GetTropy(finalPlace);

        Singleton<PlayerInfo>.Instance.trophy += addTrophy;
        if (Singleton<PlayerInfo>.Instance.trophy < 0)
        {
            Singleton<PlayerInfo>.Instance.trophy = 0;
        }

        Singleton<MTaskController>.Instance.SetData(new MParameter(MTask.MParram.totalTrophy, Singleton<PlayerInfo>.Instance.trophy));

        float summTropy = (Singleton<PlayerInfo>.Instance.trophy - oldTropy);
        if (summTropy < 0)
        {
            summTropy = 0;
        }

        // For each of these abilities the avatar holds at the finish, a finishWith entry carrying
        // the clamped trophy gain is added.
        if (Singleton<PhotonController>.Instance.myAvatar.GetAbility<Magnet>())
        {
            Singleton<MTaskController>.Instance.AddMData(new MParameter(MTask.MParram.finishWith, summTropy, (int)MEndWithTask.EndWith.MAGNET));
        }

        if (Singleton<PhotonController>.Instance.myAvatar.GetAbility<Shield>())
        {
            Singleton<MTaskController>.Instance.AddMData(new MParameter(MTask.MParram.finishWith, summTropy, (int)MEndWithTask.EndWith.SHIELD));
        }

        if (Singleton<PhotonController>.Instance.myAvatar.GetAbility<Flying>())
        {
            Singleton<MTaskController>.Instance.AddMData(new MParameter(MTask.MParram.finishWith, summTropy, (int)MEndWithTask.EndWith.FLYING));
        }

        if (Singleton<PhotonController>.Instance.myAvatar.GetAbility<SpeedUp>())
        {
            Singleton<MTaskController>.Instance.AddMData(new MParameter(MTask.MParram.finishWith, summTropy, (int)MEndWithTask.EndWith.SPEED_UP));
        }

        Singleton<MTaskController>.Instance.AddMData(new MParameter(MTask.MParram.trophy, summTropy));

        Singleton<MTaskController>.Instance.AddMData(new MParameter(MTask.MParram.finishRounds, 1));
        if (finalPlace == 1)
        {
            Singleton<MTaskController>.Instance.AddMData(new MParameter(MTask.MParram.winRounds, 1));
        }
        // Race souls and gems are added to the totals now. Saving waits 1.5 s in
        // delayCallFinishRace, which also starts loading an interstitial.
        IntEnc souls = (IntEnc)Singleton<PhotonController>.Instance.myAvatar.Souls;
        IntEnc gems = (IntEnc)Singleton<PhotonController>.Instance.myAvatar.Gemss;


        Singleton<PlayerInfo>.Instance.souls += souls;
        Singleton<PlayerInfo>.Instance.gems += gems;

        Invoke("delayCallFinishRace", 1.5f);
        AnaliticsProxy.EndRace(finalPlace, souls, gems, Singleton<PlayerInfo>.Instance.trophy, Singleton<PlayerInfo>.Instance.level);
    }

    private void delayCallFinishRace()
    {
        Singleton<PlayerInfo>.Instance.Serrialize();
        Singleton<CommercialController>.Instance.StartLoadInterstitial();
    }

    /// <summary>
    /// The base award is 5 * (roomSizeAtStart - place - 1), minus 5 * (roomSizeAtStart - 4) for
    /// places after third. With 6 players this gives 20, 15, 10, -5, -10 and -15 before
    /// BoostTrophyAtPlaceFactor. The cast truncates toward zero, and an exact 0 becomes 2; for
    /// example, 3rd of 4 gives 0, which becomes 2 if the boost leaves it at 0.
    /// </summary>
    public int GetTropy(int finishPlace)
    {
        int skip = finishPlace > 3 ? 5 * (Singleton<PhotonController>.Instance.roomSizeAtStart - 4) : 0;
        float addTrophy = 5 * (Singleton<PhotonController>.Instance.roomSizeAtStart - finishPlace - 1) - skip;
        addTrophy = BoostsForLevel.BoostTrophyAtPlaceFactor(addTrophy, finishPlace);
        int addTrophyInt = (int)addTrophy;
        if (addTrophyInt == 0)
        {
            addTrophyInt = 2;
        }
        return addTrophyInt;
    }

    public void EndLvl()
    {
        gameState = GameState.GAME_END;

        Singleton<PlayerInfo>.Instance.GAEnd();
        Singleton<GUIController>.Instance.ShowMenu(AbstractMenu.MenuListID.END);
    }

    /// <summary>
    /// Does nothing when already in GAME_MAIN_MENU, while ToMainMenuForce always reloads. Both skip
    /// the load while PhotonHandler.AppQuits is set. LoadLevel then destroys the current level
    /// without creating a new one and calls ShowMainMenu.
    /// </summary>
    public void ToMainMenu()
    {
        if (gameState != GameState.GAME_MAIN_MENU)
        {
            gameState = GameState.GAME_MAIN_MENU;
            if (!PhotonHandler.AppQuits)
                StartLoadlevel(new LoadSceneSata(ShowMainMenu, MenuSceneName));
        }
    }

    public void ToMainMenuForce()
    {
        gameState = GameState.GAME_MAIN_MENU;
        if (!PhotonHandler.AppQuits)
            StartLoadlevel(new LoadSceneSata(ShowMainMenu, MenuSceneName));
    }

    protected void ShowMainMenu()
    {
        // Drops every pending Invoke on this object, which includes CheckRunAction, sendCloth and
        // delayCallFinishRace if they are still waiting.
        CancelInvoke();
        Singleton<EnvPoolHolder>.Instance.Clear();
        Singleton<CoinController>.Instance.ClearAllCoin();
        Singleton<GUIController>.Instance.ShowMenu(AbstractMenu.MenuListID.MAIN);
    }

    /// <summary>
    /// Describes one load request: the scene name, a callback to run after loading, and data. data
    /// defaults to a boxed 0 and is read as a level index only when sceneName is "level".
    /// </summary>
    public class LoadSceneSata
    {
        public SceneLoadedDelegate sceneLoadedDelegate;
        public string sceneName;
        public object data = 0;
        public delegate void SceneLoadedDelegate();
        public LoadSceneSata(SceneLoadedDelegate sceneLoadedDelegate, string sceneName)
        {
            this.sceneLoadedDelegate = sceneLoadedDelegate;
            this.sceneName = sceneName;
        }

        public LoadSceneSata(SceneLoadedDelegate sceneLoadedDelegate, string sceneName, object data) : this(sceneLoadedDelegate, sceneName)
        {
            this.data = data;
        }
    }

    /// <summary>
    /// With no pending request, this stores the request, disables UI input and loads synchronously.
    /// With one pending, it runs that pending callback, clears it and drops the new request.
    /// LoadLevel clears sceneData before returning, so the first branch is the usual path.
    /// </summary>
    public void StartLoadlevel(LoadSceneSata nextSceneData)
    {
        if (sceneData == null)
        {
            sceneData = nextSceneData;
            Singleton<GUIController>.Instance.eventSystem.enabled = false;
            LoadLevel();
        }
        else
        {
            if (sceneData.sceneLoadedDelegate != null)
            {
                sceneData.sceneLoadedDelegate();
            }
            sceneData = null;
        }
    }
    private LoadSceneSata sceneData = null;

    /// <summary>
    /// Closes popups and destroys the previous level after calling its Clear. For "level" it
    /// instantiates levels[data] under this object; other scene names load nothing. UI input is
    /// re-enabled and the callback runs before sceneData is cleared.
    /// </summary>
    private void LoadLevel()
    {
        Singleton<PopUpController>.Instance.CloseAll();
        if (level != null)
        {
            level.Clear();
            Destroy(level.gameObject);
        }
        Debug.Log("start loading level : " + sceneData.sceneName);
        if (sceneData.sceneName == "level")
        {
            level = Instantiate(levels[(int)(sceneData.data)]);
            level.transform.SetParent(transform);
        }

        bool isComplete = true;
        Debug.Log((isComplete ? "Complete" : "Failed") + " Level Loading");
        if (Singleton<GUIController>.Instance.eventSystem)
        {
            Singleton<GUIController>.Instance.eventSystem.enabled = true;
        }

        if (sceneData != null && sceneData.sceneLoadedDelegate != null)
        {
            sceneData.sceneLoadedDelegate();
        }
        sceneData = null;
    }
    /// <summary>
    /// Assigns without destroying the level that was held before; the next LoadLevel destroys
    /// whichever level is assigned at that time.
    /// </summary>
    public void SetLevel(Level level)
    {
        this.level = level;
    }

    /// <summary>
    /// Unity passes true when the app pauses, which ends the analytics session; resuming starts a
    /// new one.
    /// </summary>
    private void OnApplicationPause(bool focusStatus)
    {
        if (focusStatus)
        {
            Singleton<PlayerInfo>.Instance.GAEndSession();
        }
        else
        {
            Singleton<PlayerInfo>.Instance.GAStartSession();
        }
    }

    private void OnApplicationQuit()
    {
        Singleton<PlayerInfo>.Instance.GAEndSession();
    }

    public MainCamera GetMainCamera()
    {
        return mainCamera;
    }

    public CharAvatar LoadAvatar(int characterID)
    {
        return avatarController.GenAvatarByID(characterID, false);
    }

    public CharMesh LoadAvatarMesh(int characterID)
    {

        return avatarController.GenAvatarMeshByID(characterID);
    }

    /// <summary>
    /// Meshes are cached per character id and never removed, so repeated calls return the same
    /// instance, whereas LoadAvatarMesh builds a new one on every call.
    /// </summary>
    Dictionary<int, CharMesh> cached = new Dictionary<int, CharMesh>();

    public CharMesh LoadCachedAvatarMesh(int characterID) { 
        CharMesh ch = null;
        if (!cached.TryGetValue(characterID, out ch))
        {
            ch = avatarController.GenAvatarMeshByID(characterID);
            cached[characterID] = ch;
        }
        return ch;
    }

    /// <summary>
    /// Returns null in the main menu. With useBotSkin, characterID is ignored and -1 is passed
    /// instead.
    /// </summary>
    public CharAvatar LoadBot(int characterID, bool useBotSkin = false)
    {
        if (gameState != GameState.GAME_MAIN_MENU)
        {
            if (useBotSkin)
            {
                return avatarController.GenAvatarByID(-1, true);
            }

            return avatarController.GenAvatarByID(characterID, true);
        }
        return null;
    }

    public string GetAvatarName(int characterID)
    {
        return avatarController.GenAvatarName(characterID);
    }

    private void Update()
    {
        
    }

    private void LateUpdate()
    {
      
    }

	/// <summary>
	/// Sorts players by lobby trophies, highest first, with ties ordered by user name descending,
	/// and places them along negative x at 0.62 spacing. For example, trophies 50 "b", 50 "a" and
	/// 30 are placed at x = 0, -0.62 and -1.24.
	/// </summary>
	public void SetUpPos () {
		List<CharAvatar> sortedPlayers = new List<CharAvatar> ();
		foreach (KeyValuePair<int, CharAvatar> item in Singleton<PhotonController>.Instance.players) {
			sortedPlayers.Add (item.Value);
		}
		sortedPlayers.Sort (delegate(CharAvatar x, CharAvatar y) {
			int res = -(x.photonLobbyData.trophy.CompareTo (y.photonLobbyData.trophy));
			if (res == 0) {
				res = -(x.photonLobbyData.userNameText.CompareTo(y.photonLobbyData.userNameText));
			}
			return res;
		});
		int i = 0;
		foreach (CharAvatar item in sortedPlayers) {
			item.transform.position = new Vector3 (-0.62f*i++,0,0);
		}
	}
}
