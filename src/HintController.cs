/*
 * Keeps per-item hint flags for the character, shop and parts menus, along with the counts those
 * menus display. In each dictionary an item key maps to true once its hint is dismissed and to
 * false while it still shows, and every count is the number of false entries. Calculate and the
 * three section rebuilds refill the flags from the main menu's card panels and mark sections dirty
 * in updateMask. The Get*Hint and Delete*Hint methods read or dismiss single entries. Flags are
 * loaded from PlayerPrefs when the singleton initialises, and are written back on focus loss or
 * pause if a rebuild has run since the last write.
 */
using UnityEngine;
using System.Collections.Generic;

public class HintController : Singleton<HintController> {

    /// <summary>
    /// Bits naming menu sections, combinable in one value. IsDirty reports a section as dirty while
    /// Utils.HasFlag finds its bit absent from updateMask, so a set bit means the section has been
    /// handled.
    /// </summary>
    public enum UpdateMask {
        SHOP_TAB = 1 << 0,
        CHARACTER_TAB = 1 << 1,
        CHARACTER_CARDS = 1 << 2,
        PARTS_TAB = 1 << 3,
        SKIN_SUBTAB = 1 << 4,
        HAT_SUBTAB = 1 << 5,
        BODY_SUBTAB = 1 << 6,
        LEGS_SUBTAB = 1 << 7
    }

    /// <summary>
    /// Hint flags per category: false means the hint still shows and true means it was dismissed.
    /// allertInapps is keyed by product id; the others are keyed by the item id from the shop info.
    /// </summary>
    private Dictionary<int, bool> allertCharacters = new Dictionary<int, bool>();
    private Dictionary<string, bool> allertInapps = new Dictionary<string, bool>();
    private Dictionary<int, bool> allertSkins = new Dictionary<int, bool>();
    private Dictionary<int, bool> allertHats = new Dictionary<int, bool>();
    private Dictionary<int, bool> allertBody = new Dictionary<int, bool>();
    private Dictionary<int, bool> allertLegs = new Dictionary<int, bool>();

    /// <summary>
    /// Cached counts of live hints per tab, refreshed by the Calculate and Delete methods rather
    /// than computed on read. partsCount is the sum of the four subtab counts.
    /// </summary>
    public int charCount { get; protected set; }
    public int shopCount { get; protected set; }
    public int partsCount { get; protected set; }
    public int skinsCount { get; protected set; }
    public int hatCount { get; protected set; }
    public int bodyCount { get; protected set; }
    public int legsCount { get; protected set; }

    /// <summary>
    /// Loads the saved flags as soon as InitInstance in Awake has set up the singleton.
    /// </summary>
    public override void AfterInitInstance() {
        DeSerialize();
    }

    private void Awake() {
        InitInstance();
    }

    /// <summary>
    /// Writes the dictionaries only when a rebuild has set needToSerialize. The flag is reset
    /// first, so a focus loss followed by a pause writes once.
    /// </summary>
    public void Serialize() {
        if (!needToSerialize) {
            return;
        }
        needToSerialize = false;
        SerializeArray(allertCharacters, "hc_ac");
        SerializeArray(allertInapps, "hc_ia");
        SerializeArray(allertSkins, "hc_sk");
        SerializeArray(allertHats, "hc_ha");
        SerializeArray(allertBody, "hc_bd");
        SerializeArray(allertLegs, "hc_le");
    }


    public void DeSerialize() {
        DeSerializeArray(ref allertCharacters, "hc_ac");
        DeSerializeArray(ref allertInapps, "hc_ia");
        DeSerializeArray(ref allertSkins, "hc_sk");
        DeSerializeArray(ref allertHats, "hc_ha");
        DeSerializeArray(ref allertBody, "hc_bd");
        DeSerializeArray(ref allertLegs, "hc_le");
    }

    /// <summary>
    /// Both focus loss and pause call Serialize, which does nothing unless something was
    /// recalculated since the last write.
    /// </summary>
    private void OnApplicationFocus(bool hasFocus) {
        if (!hasFocus) {
            Serialize();
        }
    }

    private void OnApplicationPause(bool pauseStatus) {
        if (pauseStatus) {
            Serialize();
        }
    }

    /// <summary>
    /// Stores a dictionary as pref_c (the count) plus pref_k{i} and pref_v{i} per entry, with
    /// values as 1 or 0. For example, {4:true, 9:false} under "hc_ac" gives hc_ac_c=2, hc_ac_k0=4,
    /// hc_ac_v0=1, hc_ac_k1=9, hc_ac_v1=0, in dictionary enumeration order. Slots above the new
    /// count from an earlier, larger save stay in PlayerPrefs but are never read back.
    /// </summary>
    private void SerializeArray(Dictionary<int, bool> allerts, string pref) {
        PlayerPrefs.SetInt(pref + "_c", allerts.Count);
        string kPref = pref + "_k";
        string bPref = pref + "_v";
        int i = 0;
        foreach (var info in allerts) {
            PlayerPrefs.SetInt(kPref + i, info.Key);
            PlayerPrefs.SetInt(bPref + i, info.Value ? 1 : 0);
            i++;
        }
    }

    /// <summary>
    /// Same layout as the int version, with keys stored through SetString.
    /// </summary>
    private void SerializeArray(Dictionary<string, bool> allerts, string pref) {
        PlayerPrefs.SetInt(pref + "_c", allerts.Count);
        string kPref = pref + "_k";
        string bPref = pref + "_v";
        int i = 0;
        foreach (var info in allerts) {
            PlayerPrefs.SetString(kPref + i, info.Key);
            PlayerPrefs.SetInt(bPref + i, info.Value ? 1 : 0);
            i++;
        }
    }
    /// <summary>
    /// Replaces the dictionary through ref with one rebuilt from the layout SerializeArray writes.
    /// A missing count key reads as 0 from PlayerPrefs.GetInt, which gives an empty dictionary. Any
    /// stored value other than 1 reads as false, meaning a live hint.
    /// </summary>
    private void DeSerializeArray(ref Dictionary<int, bool> allerts, string pref) {
        int count = PlayerPrefs.GetInt(pref + "_c");
        allerts = new Dictionary<int, bool>(count);
        string kPref = pref + "_k";
        string bPref = pref + "_v";
        for (int i = 0; i < count; i++) {
            int key = PlayerPrefs.GetInt(kPref + i);
            bool value = PlayerPrefs.GetInt(bPref + i) == 1;
            allerts[key] = value;
        }
    }

    /// <summary>
    /// String-keyed counterpart of the loader above, used for the in-app product flags.
    /// </summary>
    private void DeSerializeArray(ref Dictionary<string, bool> allerts, string pref) {
        int count = PlayerPrefs.GetInt(pref + "_c");
        allerts = new Dictionary<string, bool>(count);
        string kPref = pref + "_k";
        string bPref = pref + "_v";
        for (int i = 0; i < count; i++) {
            string key = PlayerPrefs.GetString(kPref + i);
            bool value = PlayerPrefs.GetInt(bPref + i) == 1;
            allerts[key] = value;
        }
    }

    /// <summary>
    /// Full rebuild, skipped while the game is in GAME_PLAY. Zeroing updateMask marks every section
    /// dirty before the three section rebuilds run.
    /// </summary>
    public void Calculate() {
        if (Singleton<GameController>.Instance.gameState == GameController.GameState.GAME_PLAY) {
            return;
        }
        needToSerialize = true;
        updateMask = 0;
        CharacterCalculate();
        PartsCalculate();
        ShopCalculate();
    }

    /// <summary>
    /// Rebuilds allertCharacters from scratch, so earlier dismissals are dropped. Each avatar
    /// yields the item id from the character panel's GetFixShop, flagged true when CheckPriceNoBuy
    /// returns 0 and false (a live hint) otherwise. A later avatar that maps to the same item id
    /// overwrites the earlier one.
    /// </summary>
    public void CharacterCalculate() {
        needToSerialize = true;
        SetDirty(UpdateMask.CHARACTER_TAB);
        SetDirty(UpdateMask.CHARACTER_CARDS);
        allertCharacters.Clear();
        foreach (AvatarController.CharShopInfo characterInfo in Singleton<GameController>.Instance.avatarController.charAvatars) {
            AvatarController.ShopInfo si = AbstractMenu.GetMainMenu().shopLeftMenu.charPanel.GetFixShop(characterInfo, true);
            allertCharacters[si.itemID] = AbstractMenu.GetMainMenu().shopLeftMenu.charPanel.CheckPriceNoBuy(si) == 0;
        }
        charCount = GetCharactersTabHints();
    }
    /// <summary>
    /// Clears all four parts dictionaries and refills them, so parts flags are recomputed from
    /// prices rather than kept from earlier dismissals.
    /// </summary>
    public void PartsCalculate() {
        needToSerialize = true;
        SetDirty(UpdateMask.PARTS_TAB);
        SetDirty(UpdateMask.SKIN_SUBTAB);
        SetDirty(UpdateMask.HAT_SUBTAB);
        SetDirty(UpdateMask.BODY_SUBTAB);
        SetDirty(UpdateMask.LEGS_SUBTAB);
        allertSkins.Clear();
        allertHats.Clear();
        allertBody.Clear();
        allertLegs.Clear();
        // Skins are indexed 0 to FullSkinCount-1. Only skins flagged showInShop whose price check
        // returns a positive value get an entry, always false. Other skins have no entry and
        // therefore no hint.
        for (int i = 0; i < Singleton<SkinController>.Instance.FullSkinCount(); i++) {
            
            bool value = false;
            if (!allertSkins.TryGetValue(i, out value)) {
                SkinController.SkinInfo skinInfo = Singleton<SkinController>.Instance.GetSkin(i);
                AvatarController.ShopInfo si = AbstractMenu.GetMainMenu().shopRightMenu.charPanels[0].GetFixShop(skinInfo.shopInfo, true);
                if (skinInfo.showInShop && AbstractMenu.GetMainMenu().shopLeftMenu.charPanel.CheckPriceNoBuy(si) > 0) {
                    allertSkins.Add(si.itemID, false);
                }
            }
        }
        // The parts key list is fetched from SkinController on the first call and reused by every
        // later call.
        if (allPartsKey == null) {
            allPartsKey = Singleton<SkinController>.Instance.GetAllPartsKey();
        }
        foreach (int skinKey in allPartsKey) {
            SkinController.SkinPartInfo skinPartInfo = Singleton<SkinController>.Instance.GetSkinPart(skinKey);
            // Each part's price is fixed up on its own shop info before the check below reads it.
            skinPartInfo.shopInfo.FixPrice(skinPartInfo.shopInfo);
            // HAIR and HAT share the hat dictionary and right-menu panel 1; BODY uses panel 2 and
            // FOOT uses panel 3. Part types not listed here get no entry.
            switch (skinPartInfo.skinPartType) {
                case SkinController.SkinPartType.HAIR:
                case SkinController.SkinPartType.HAT:
                    CheckAllertArray(ref allertHats, skinPartInfo.shopInfo, AbstractMenu.GetMainMenu().shopRightMenu.charPanels[1]);
                    break;
                case SkinController.SkinPartType.BODY:
                    CheckAllertArray(ref allertBody, skinPartInfo.shopInfo, AbstractMenu.GetMainMenu().shopRightMenu.charPanels[2]);
                    break;
                case SkinController.SkinPartType.FOOT:
                    CheckAllertArray(ref allertLegs, skinPartInfo.shopInfo, AbstractMenu.GetMainMenu().shopRightMenu.charPanels[3]);
                    break;
            }
        }
        // Counts are taken after all four dictionaries are filled. For example, hats {5:false,
        // 7:true, 9:false} give hatCount 2.
        skinsCount = GetSkinTabHints();
        hatCount = GetHatTabHints();
        bodyCount = GetBodyTabHints();
        legsCount = GetLegsTabHints();
        partsCount = skinsCount + hatCount + bodyCount + legsCount;
    }
    /// <summary>
    /// Sets the entry to true (no hint) when the panel's price check returns 0, otherwise to false.
    /// A repeated item id overwrites the earlier entry.
    /// </summary>
    private void CheckAllertArray(ref Dictionary<int, bool> allerts, AvatarController.ShopInfo si, CardPanel cardPanel) {
        allerts[si.itemID] = cardPanel.CheckPriceNoBuy(si) == 0;
    }
    /// <summary>
    /// Unlike the other rebuilds, this one never clears allertInapps. It only adds product ids
    /// containing "srmo.starter" that are not yet present, as false. Dismissed products therefore
    /// stay dismissed, and products that leave productsList keep their entries and still count.
    /// </summary>
    public void ShopCalculate() {
        needToSerialize = true;
        SetDirty(UpdateMask.SHOP_TAB);
        foreach (var pair in Singleton<InApp>.Instance.productsList) {
            if (pair.Key.Contains("srmo.starter")) {
                string key = pair.Key;
                bool buyed = false;
                if (!allertInapps.TryGetValue(key, out buyed)) {
                    allertInapps.Add(key, false);
                }
            }
        }
        shopCount = GetInappTabHints();
    }

    /// <summary>
    /// True while the section's bit is absent, that is from SetDirty or Calculate until Clear is
    /// called for it.
    /// </summary>
    public bool IsDirty(UpdateMask _updateMask) {
        return !Utils.HasFlag((int)updateMask, (int)_updateMask);
    }

    /// <summary>
    /// Removes the section's bit so that IsDirty reports the section.
    /// </summary>
    public void SetDirty(UpdateMask _updateMask) {
        updateMask = (UpdateMask)Utils.RemoveFlags((int)updateMask, (int)_updateMask);
    }

    /// <summary>
    /// Sets the section's bit, so IsDirty returns false until the next SetDirty or Calculate.
    /// </summary>
    public void Clear(UpdateMask _updateMask) {
        updateMask = (UpdateMask)Utils.AddFlag((int)updateMask, (int)_updateMask); }
    
    /// <summary>
    /// Starts at 0, so every section reads as dirty until it is cleared.
    /// </summary>
    private UpdateMask updateMask;

    /// <summary>
    /// Filled lazily by PartsCalculate and not refreshed afterwards.
    /// </summary>
    private List<int> allPartsKey;

    /// <summary>
    /// Set by the rebuild methods and cleared by Serialize. The character and parts Delete methods
    /// do not set it, so their dismissals reach PlayerPrefs only on a Serialize that follows some
    /// rebuild.
    /// </summary>
    private bool needToSerialize = false;



    // ==== INAPPS ===
    private int GetInappTabHints() {
        // Counts entries still false, meaning live hints; an empty dictionary gives 0.
        int res = 0;
        foreach (var info in allertInapps) {
            if (!info.Value) {
                res++;
            }
        }
        return res;
    }
    /// <summary>
    /// Returns true only for a known product whose hint is not yet dismissed; unknown products
    /// report no hint.
    /// </summary>
    public bool GetInappHint(string innAppProduct) {
        bool allert = false;
        if (allertInapps.TryGetValue(innAppProduct, out allert)) {
            return !allert;
        }
        return false;
    }
    /// <summary>
    /// Marks the product dismissed if it is known, then reruns ShopCalculate. That rerun leaves
    /// existing keys alone and refreshes shopCount.
    /// </summary>
    public void DeleteInappHint(string innAppProduct) {
        if (allertInapps.ContainsKey(innAppProduct)) {
            allertInapps[innAppProduct] = true;
        }
        ShopCalculate();
        SetDirty(UpdateMask.SHOP_TAB);
    }
    public void DeleteInappHintAll() {
        // The keys are copied to a list first, so the dictionary is not being enumerated while its
        // values are set.
        var keys = new List<string>(allertInapps.Keys);
        foreach (var k in keys) {
            allertInapps[k] = true;
        }
        ShopCalculate();
        SetDirty(UpdateMask.SHOP_TAB);
    }
    // =======
    // ==== CHARACTERS ====
    private int GetCharactersTabHints() {
        int res = 0;
        foreach (var info in allertCharacters) {
            if (!info.Value) {
                res++;
            }
        }
        return res;
    }
    /// <summary>
    /// Characters without an entry report no hint. With an entry, the hint shows while the flag is
    /// false.
    /// </summary>
    public bool GetCharactersHint(int characterID) {
        bool allert = true;
        if (allertCharacters.TryGetValue(characterID, out allert)) {
            return !allert;
        }
        return false;
    }
    /// <summary>
    /// Dismisses one character's hint in place without a rebuild, then marks both the tab and the
    /// cards dirty.
    /// </summary>
    public void DeleteCharactersHint(int characterID) {
        if (allertCharacters.ContainsKey(characterID)) {
            allertCharacters[characterID] = true;
        }
        // charCount is recounted from the dictionary, so a hint already dismissed or without an
        // entry does not lower it.
        charCount = GetCharactersTabHints();
        SetDirty(UpdateMask.CHARACTER_TAB);
        SetDirty(UpdateMask.CHARACTER_CARDS);
    }
    /// <summary>
    /// Dismisses every character entry, so charCount drops to 0 because no false entry remains.
    /// </summary>
    public void DeleteCharactersHintAll() {
        var keys = new List<int>(allertCharacters.Keys);
        foreach (var k in keys) {
            allertCharacters[k] = true;
        }
        charCount = GetCharactersTabHints();
        SetDirty(UpdateMask.CHARACTER_TAB);
        SetDirty(UpdateMask.CHARACTER_CARDS);
    }
    // ==== PARTS ====
    // SKIN
    private int GetPartsTabHints() {
        // Recounted from all four dictionaries, not taken from the cached subtab counts.
        return GetSkinTabHints() + GetHatTabHints() + GetBodyTabHints() + GetLegsTabHints();
    }
    private int GetSkinTabHints() {
        int res = 0;
        foreach (var info in allertSkins) {
            if (!info.Value) {
                res++;
            }
        }
        return res;
    }

    // HAT
    private int GetHatTabHints() {
        int res = 0;
        foreach (var info in allertHats) {
            if (!info.Value) {
                res++;
            }
        }
        return res;
    }
    // BODY
    private int GetBodyTabHints() {
        int res = 0;
        foreach (var info in allertBody) {
            if (!info.Value) {
                res++;
            }
        }
        return res;
    }
    // LEGS
    private int GetLegsTabHints() {
        int res = 0;
        foreach (var info in allertLegs) {
            if (!info.Value) {
                res++;
            }
        }
        return res;
    }

    /// <summary>
    /// Skin entries exist only for skins that got a live hint in PartsCalculate, so any other id
    /// returns false.
    /// </summary>
    public bool GetPartsSkinHint(int pid) {
        bool allert = true;
        if (allertSkins.TryGetValue(pid, out allert)) {
            return !allert;
        }
        return false;
    }
    /// <summary>
    /// Same lookup for hats; this dictionary also holds HAIR parts.
    /// </summary>
    public bool GetPartsHatHint(int pid) {
        bool allert = true;
        if (allertHats.TryGetValue(pid, out allert)) {
            return !allert;
        }
        return false;
    }
    public bool GetPartsBodyHint(int pid) {
        bool allert = true;
        if (allertBody.TryGetValue(pid, out allert)) {
            return !allert;
        }
        return false;
    }
    public bool GetPartsLegsHint(int pid) {
        bool allert = true;
        if (allertLegs.TryGetValue(pid, out allert)) {
            return !allert;
        }
        return false;
    }
    /// <summary>
    /// Dismisses one skin hint. An unknown pid changes no flag but still refreshes the counts and
    /// dirty bits.
    /// </summary>
    public void DeleteSkinHint(int pid) {
        if (allertSkins.ContainsKey(pid)) {
            allertSkins[pid] = true;
        }
        // partsCount and the subtab count are recounted together, so partsCount stays the sum of
        // the four subtab counts.
        partsCount = GetPartsTabHints();
        SetDirty(UpdateMask.PARTS_TAB);
        SetDirty(UpdateMask.SKIN_SUBTAB);
        skinsCount = GetSkinTabHints();
    }
    /// <summary>
    /// Hat counterpart of DeleteSkinHint; HAIR part ids are dismissed here too.
    /// </summary>
    public void DeleteHatHint(int pid) {
        if (allertHats.ContainsKey(pid)) {
            allertHats[pid] = true;
        }
        partsCount = GetPartsTabHints();
        SetDirty(UpdateMask.PARTS_TAB);
        SetDirty(UpdateMask.HAT_SUBTAB);
        hatCount = GetHatTabHints();
    }
    public void DeleteBodyHint(int pid) {
        if (allertBody.ContainsKey(pid)) {
            allertBody[pid] = true;
        }
        partsCount = GetPartsTabHints();
        SetDirty(UpdateMask.PARTS_TAB);
        SetDirty(UpdateMask.BODY_SUBTAB);
        bodyCount = GetBodyTabHints();
    }
    public void DeleteLegsHint(int pid) {
        if (allertLegs.ContainsKey(pid)) {
            allertLegs[pid] = true;
        }
        partsCount = GetPartsTabHints();
        SetDirty(UpdateMask.PARTS_TAB);
        SetDirty(UpdateMask.LEGS_SUBTAB);
        legsCount = GetLegsTabHints();
    }
}
