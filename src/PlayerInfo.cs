/*
 * Holds the player's level progress, currencies, unlocked characters and equipped skin parts, and
 * moves them to and from SPlayerPrefs. Awake sets up the singleton, and AfterInitInstance then
 * sets the rates and loads the save once through DeSerialize. Serrialize writes everything back
 * but does nothing until that load has happened, so defaults never overwrite stored data. Stars
 * arrive through AddStarAndSerrialize, which levels up via SetLevel and pays each level's rewards
 * once. Local notifications are rebuilt from localized texts on start and on quit.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PlayerInfo : Singleton<PlayerInfo> {

    /// <summary>
    /// Maps character id to open state; only an entry equal to 1 counts as opened.
    /// </summary>
    public Dictionary<int, IntEnc> openCharacters;
    [SerializeField]
    private AnimationCurve levelCostCurve;

    private bool startSession = false;
    private bool isDeserialize;

    public int debugstartLevel;

    /// <summary>
    /// The level property reads this value, and writing the property goes through SetLevel so that
    /// rewards and star cost follow.
    /// </summary>
    public IntEnc _level = IntEnc.IntEncZero;

    public int level {
        get {
            return _level;
        }

        set {
            SetLevel(value);
        }
    }

    /// <summary>
    /// Stars needed for the next level, set from GetlevelStarCost whenever SetLevel runs and
    /// restored from the save in DeSerialize.
    /// </summary>
    public int levelStarCost {
        get;
        protected set;
    }

    public float stars {
        get;
        protected set;
    }
    private bool allowNotifycations = false;

    public IntEnc spendsouls = IntEnc.IntEncZero;

    public IntEnc souls = IntEnc.IntEncZero;

    public IntEnc gems = IntEnc.IntEncZero;

    public IntEnc money = IntEnc.IntEncZero;
    public IntEnc trophy = IntEnc.IntEncZero;

    /// <summary>
    /// Both are assigned in AfterInitInstance, to 350 and 50.
    /// </summary>
    public static IntEnc gemsToSoul = IntEnc.IntEncZero;
    public static IntEnc moneyToGems = IntEnc.IntEncZero;

    public IntEnc currentCharacter = IntEnc.IntEncZero;

    public IntEnc currentSkin = IntEnc.IntEncZero;

    public Dictionary<SkinController.SkinPartType, IntEnc> skinParts = new Dictionary<SkinController.SkinPartType, IntEnc>();

    public bool debugMode = true;

    public byte roomSize = 1;
    public byte maxRoomSize = 8;


    // aditionals rewards
    public int gemsVideoReward = 2;
    public int gemsShareReward = 1;
    public int gemsLikeReward = 3;
    public int gemsRateReward = 5;

    /// <summary>
    /// Starting souls and gems. They serve as load defaults and, once per save, are forced in
    /// through the startBoost flag in DeSerialize.
    /// </summary>
    [SerializeField]
    private int boostSouls = 1000;
    [SerializeField]
    private int boostGems = 5;
    public int levelBoost = 59;


    /// <summary>
    /// openCharacters must exist before DeSerialize, because the load fills it.
    /// </summary>
    public override void AfterInitInstance() {
        gemsToSoul = 350;
        moneyToGems = 50;
        openCharacters = new Dictionary<int, IntEnc>();
        debugMode = false;
        DeSerialize();
    }

    private void Awake() {
        InitInstance();
    }

    /// <summary>
    /// Notifications are scheduled at once; allowNotifycations turns true five seconds later
    /// through delayStart.
    /// </summary>
    private void Start() {
        Invoke("delayStart", 5f);
        SendNotification();
    }

    void delayStart() {
        allowNotifycations = true;
    }

    /// <summary>
    /// Unless the "purchased" string is "inp", any of souls, gems or trophy above 100000000 zeroes
    /// all three and deletes every SPlayerPrefs key. It then saves only if serrialize is true. It
    /// acts on the singleton instance rather than on this object.
    /// </summary>
    public void AntiCheatCheck(bool serrialize = true) {
        string antiRes = SPlayerPrefs.GetString("purchased");
        if (antiRes != "inp") {
            if (PlayerInfo.Instance.souls > 100000000 || PlayerInfo.Instance.gems > 100000000 || PlayerInfo.Instance.trophy > 100000000) {
                PlayerInfo.Instance.souls = 0;
                PlayerInfo.Instance.gems = 0;
                PlayerInfo.Instance.trophy = 0;

                SPlayerPrefs.DeleteAll();
                if (serrialize) {
                    PlayerInfo.Instance.Serrialize();
                }
            }
        }
    }

    /// <summary>
    /// Raising the level runs one reward pass per level gained. For example, going from 3 to 5
    /// checks the reward4 and reward5 flags. Setting the same or a lower level pays nothing.
    /// </summary>
    public void SetLevel(int nextLevel) {
        if (_level < nextLevel) {
            for (int i = (int)_level; i < nextLevel; i++) {
                // Each level reached pays its own rewards (the ones PopUpLvlCompleted shows); the
                // "reward" + level flag keeps them from being picked more than once.
                if (SPlayerPrefs.GetInt("reward" + (i + 1), 0) == 0) {
                    foreach (var reward in MTaskController.Instance.GetRewards(i + 1)) {
                        reward.PickReward();
                    }
                    SPlayerPrefs.SetInt("reward" + (i + 1), 1);
                }
            }
        }



        // Stars are reset here, so a caller that carries stars over must restore them afterwards,
        // as AddStarAndSerrialize does.
        _level = nextLevel;
        stars = 0f;
        levelStarCost = GetlevelStarCost(level);
    }

    /// <summary>
    /// Evaluates levelCostCurve at the level, or uses 3 when there is no curve, and rounds the
    /// result. Values up to 50 stay as they are, values from 51 to 1000 round down to a multiple of
    /// 5 (57.4 → 57 → 55), and values above 1000 are not rounded.
    /// </summary>
    public int GetlevelStarCost(int level) {
        float cost = (levelCostCurve == null) ? 3f : levelCostCurve.Evaluate(level);
        int res = (int)Mathf.Round(cost);
        if (res <= 50) {
            res = (res / 1) * 1;
        } else if (res <= 1000) {
            res = (res / 5) * 5;
        }
        return res;
    }

    /// <summary>
    /// Adds stars and levels up as many times as the total covers, carrying the surplus. With cost
    /// 3 and 2 stars, adding 5 gives 7, so one level-up leaves 4 stars toward the new level's cost,
    /// which may trigger another pass.
    /// </summary>
    public void AddStarAndSerrialize(float star, bool serialize = true) {
        bool hasLvlUP = false;
        stars += star;
        while (stars >= levelStarCost) {

            hasLvlUP = true;

            float remain = stars - levelStarCost; // preserv next lvl stars

            SetLevel(level + 1);
            stars = remain;
            if (stars < 0f) {
                stars = 0f;
            }
        }
        // Level, stars and cost are written on every call; the full save runs only after a
        // level-up and when serialize is true.
        _level.SerializeStr("level");
        SPlayerPrefs.SetFloat("stars", stars);
        SPlayerPrefs.SetInt("levelStarCost", levelStarCost);

        if (hasLvlUP && serialize) {
            Serrialize(true);
        }
    }

    public void DeSerialize() {
        // isDeserialize both blocks repeat loads and enables Serrialize.
        if (!isDeserialize) {
            isDeserialize = true;

            // Defaults for a fresh save are 0 spent souls, boostSouls, boostGems and 100 trophies.
            spendsouls = IntEnc.DeSerializeFromStr("spendsouls", 0);
            souls = IntEnc.DeSerializeFromStr("souls", boostSouls);
            gems = IntEnc.DeSerializeFromStr("gems", boostGems);
            trophy = IntEnc.DeSerializeFromStr("trophy", 100);
            // No save here: level and star cost are not loaded yet, a save would store them as 0.
            AntiCheatCheck(false);
            stars = SPlayerPrefs.GetFloat("stars", 0f);
            levelStarCost = SPlayerPrefs.GetInt("levelStarCost", 3);
            _level = IntEnc.DeSerializeFromStr("level", 1);

            // A saved level above 1 without the lvlClear flag is reset to level 1 with zero stars
            // and cost 3. The flag is then set, so this reset happens at most once per save.
            if (_level > 1 && SPlayerPrefs.GetInt("lvlClear", 0) == 0) {
                _level = 1;
                stars = 0;
                levelStarCost = 3;

            }
            SPlayerPrefs.SetInt("lvlClear", 1);


            // On the first load the startBoost flag is absent, and the boost amounts overwrite
            // whatever souls and gems were loaded.
            bool hasStartBoost = SPlayerPrefs.GetInt("startBoost", 0) == 1;
            if (!hasStartBoost) {
                SPlayerPrefs.SetInt("startBoost", 1);
                souls = boostSouls;
                gems = boostGems;

            }


            // Reads the count plus OpenSkinKey/OpenSkinValue pairs that Serrialize writes, and
            // also opens each character in the avatar controller.
            int openCharacterCount = SPlayerPrefs.GetInt("openSkins", 0);
            for (int i = 0; i < openCharacterCount; i++) {
                IntEnc key = SPlayerPrefs.GetInt("OpenSkinKey" + i, 0);
                IntEnc value = IntEnc.DeSerializeFromStr("OpenSkinValue" + i, 0);
                openCharacters[key] = value;
                GameController.Instance.avatarController.OpenCharacter(key);
            }

            // Character 0, the "Dress00" dress with its parts, and that character's default hair
            // are opened on every load and equipped in skinParts. A saved part list below replaces
            // this equipment.
            int defaultCharacter = 0;
            string defaultSkinName = "Dress00";
            SkinController.SkinInfo defaultDress = SkinController.Instance.GetSkin(defaultSkinName);

            GameController.Instance.avatarController.OpenCharacter(defaultCharacter);
            openCharacters[defaultCharacter] = 1;
            defaultDress.shopInfo.isOpened = true;
            foreach (SkinController.SkinPartInfo skinPartInfo in defaultDress.skinParts) {
                skinPartInfo.shopInfo.isOpened = true;
                skinParts[skinPartInfo.skinPartType] = skinPartInfo.skinID;
            }
            SkinController.SkinPartInfo defaultHair = SkinController.Instance.GetDefaultHair(defaultCharacter);
            if (defaultHair != null) {
                skinParts[defaultHair.skinPartType] = defaultHair.skinID;
                defaultHair.shopInfo.isOpened = true;
            }


            currentCharacter = IntEnc.DeSerializeFromStr("currentCharacter", defaultCharacter);
            currentSkin = IntEnc.DeSerializeFromStr("currentSkin", defaultDress.skinID);

            // The part count is read from plain PlayerPrefs, where -1 means it was never saved and
            // the default parts stay. With a saved count the list is cleared and rebuilt, skipping
            // entries whose id reads as negative.
            int skinPartsCount = UnityEngine.PlayerPrefs.GetInt("skins", -1);
            if (skinPartsCount >= 0) {
                skinParts.Clear();
                for (int i = 0; i < skinPartsCount; i++) {
                    SkinController.SkinPartType type = (SkinController.SkinPartType)(int)IntEnc.DeSerializeFromStr("skin_t" + i, -1);
                    int skin = IntEnc.DeSerializeFromStr("skin" + i, -1);
                    if (skin >= 0) {
                        skinParts.Add(type, skin);
                    }
                }
            }

            // SkinController's own load runs after the default dress and parts have been marked
            // opened above.
            SkinController.Instance.Deserialize();

            ServerTiming.Instance.CheckTime(null);
        }
    }

    private void OnApplicationPause(bool value) {
        if (value) {
        }
    }

    private void OnApplicationFocus(bool value) {

        if (!value) {
        }
    }

    private void OnApplicationQuit() {
        SendNotification();
    }

    /// <summary>
    /// Clears pending notifications and schedules eight messages against six day offsets. The first
    /// seven fill {0} with the lobby user name and {1} with the next level; the last appends a
    /// random challenge text.
    /// </summary>
    public void SendNotification() {
        Debug.Log("SendNotification");

        string userName = PhotonController.Instance.photonLobbyData.userNameText;
        string nextLevel = (Singleton<PlayerInfo>.Instance.level + 1).ToString();

        string questMess = MTaskController.Instance.GetRndChallangeMess();
        string headTxt = LocalizationController.Instance.GetStr("NOTITY_HEADER");
        string[] notifycations = {
            LocalizationController.Instance.GetStr("NOTIFY_1").Replace("{0}", userName).Replace("{1}", nextLevel),
            LocalizationController.Instance.GetStr("NOTIFY_2").Replace("{0}", userName).Replace("{1}", nextLevel),
            LocalizationController.Instance.GetStr("NOTIFY_3").Replace("{0}", userName).Replace("{1}", nextLevel),
            LocalizationController.Instance.GetStr("NOTIFY_4").Replace("{0}", userName).Replace("{1}", nextLevel),
            LocalizationController.Instance.GetStr("NOTIFY_5").Replace("{0}", userName).Replace("{1}", nextLevel),
            LocalizationController.Instance.GetStr("NOTIFY_6").Replace("{0}", userName).Replace("{1}", nextLevel),
            LocalizationController.Instance.GetStr("NOTIFY_7").Replace("{0}", userName).Replace("{1}", nextLevel),
            LocalizationController.Instance.GetStr("NOTIFY_QUEST") + " " + questMess
        };

        int[] notifycationDays = { Notification.day * 1, Notification.day * 3, Notification.day * 5, Notification.day * 10, Notification.day * 15, Notification.day * 60 };
       
        Notification.Instance.ClearNotification();
        Notification.Instance.BuildOnLockLocalNotification(headTxt, headTxt, notifycations, notifycationDays, 10000, 1);

    }

    public void Save() {
        SPlayerPrefs.Save();
    }
    public void Serrialize(bool save = true) {
        // Returns before the first DeSerialize, so unloaded defaults are never stored.
        if (!isDeserialize) {
            return;
        }

        PlayerPrefs.SetInt("wssd", 1);

        // Runs before the writes, so values it zeroes are the ones that get saved.
        AntiCheatCheck(false);

        _level.SerializeStr("level");
        SPlayerPrefs.SetFloat("stars", stars);
        SPlayerPrefs.SetInt("levelStarCost", levelStarCost);

        spendsouls.SerializeStr("spendsouls");
        souls.SerializeStr("souls");
        gems.SerializeStr("gems");
        trophy.SerializeStr("trophy");

        // Open characters are written as a count plus OpenSkinKey{i}/OpenSkinValue{i} pairs in
        // dictionary order, the layout DeSerialize reads.
        SPlayerPrefs.SetInt("openSkins", openCharacters.Count);
        int counter = 0;
        foreach (var openCharacter in openCharacters) {
            SPlayerPrefs.SetInt("OpenSkinKey" + counter, openCharacter.Key);
            openCharacter.Value.SerializeStr("OpenSkinValue" + counter);
            counter++;
        }


        currentCharacter.SerializeStr("currentCharacter");
        currentSkin.SerializeStr("currentSkin");

        // The part count goes to plain PlayerPrefs, matching the read in DeSerialize, while each
        // type and id goes through SerializeStr.
        UnityEngine.PlayerPrefs.SetInt("skins", skinParts.Count);
        counter = 0;
        foreach (var skinPart in skinParts) {
            IntEnc partType = (int)skinPart.Key;
            partType.SerializeStr("skin_t" + counter);
            skinPart.Value.SerializeStr("skin" + counter);
            counter++;
        }

        SkinController.Instance.Serialize();
        MTaskController.Instance.Serialize();
        // With save false, values are only set, and SPlayerPrefs.Save is left to a later call.
        if (save) {
            SPlayerPrefs.Save();
        }
    }


    /// <summary>
    /// Only an entry equal to 1 reports true; a character without an entry reports false.
    /// </summary>
    public bool IsCharacterOpened(int characterID) {
        IntEnc value = 0;
        Singleton<PlayerInfo>.Instance.openCharacters.TryGetValue(characterID, out value);
        return value == 1;
    }
    /// <summary>
    /// Marks the character opened both in openCharacters and in the avatar controller; nothing is
    /// stored until Serrialize runs.
    /// </summary>
    public void UnlockCharacter(int characterID) {
        Singleton<PlayerInfo>.Instance.openCharacters[characterID] = 1;
        GameController.Instance.avatarController.OpenCharacter(characterID);

    }

    /// <summary>
    /// Returns equipped part ids in dictionary enumeration order, without their types.
    /// </summary>
    public int[] GetSkinParts() {
        int[] skinsParts = new int[skinParts.Count];
        int counter = 0;
        foreach (var skin in skinParts) {
            skinsParts[counter++] = skin.Value;
        }
        return skinsParts;
    }

    /// <summary>
    /// Keeps only parts whose type appears in skinPartMask, so an empty mask gives an empty array.
    /// </summary>
    public int[] GetSkinParts(params SkinController.SkinPartType[] skinPartMask) {
        List<int> skinsParts = new List<int>();
        foreach (var skin in skinParts) {
            bool apply = false;
            for (int i = 0; i < skinPartMask.Length; i++) {
                if (skin.Key == skinPartMask[i]) {
                    apply = true;
                    break;
                }
            }

            if (apply) {
                skinsParts.Add(skin.Value);
            }

        }
        return skinsParts.ToArray();
    }

    /// <summary>
    /// Returns false when no part of that type is equipped.
    /// </summary>
    public bool IsSkinPartOnMe(SkinController.SkinPartType partType, int skinPartID) {
        IntEnc res = -1;
        return skinParts.TryGetValue(partType, out res) ? res == skinPartID : false;
    }

    private void Update() {
        if (GameController.Instance.gameState == GameController.GameState.GAME_PLAY) {
            return;
        }
    }

    public void GAStartLevel() {
    }

    public void GAStartSession() {
        if (!startSession) {
            startSession = true;
        }
    }
    /// <summary>
    /// Saves only when a session was started and the save has been loaded.
    /// </summary>
    public void GAEndSession() {
        if (startSession && isDeserialize) {
            Serrialize();
        }
    }


    public void GAEnd() {
    }
}
