// "0_InitMenu"'s store, settings and back-key pieces (see Scenes.cs): the store console's listing the
// billing answers from, the store row prefab, the settings pop-up and the app-quit pop-up on the back key.
using System.Collections.Generic;
using Prime31;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>The product ids the scene's InApp asks billing for (Store fills it; a test may add to it before the scene wakes).</summary>
    public static List<string> productIds;

    // The bundle catalogue, as listed in the store's console: three gem packs and a starter pack.
    static void Store()
    {
        productIds = new List<string>();
        foreach (string[] p in new[] { new[] { "srmo.gems.1", "Pouch of gems", "0.99", "12 gems" }, new[] { "srmo.gems.2", "Bag of gems", "4.99", "70 gems" },
            new[] { "srmo.gems.3", "Chest of gems", "9.99", "150 gems" }, new[] { "srmo.starter.1", "Starter pack", "2.99", "1000 souls 20 gems Runner" } })
        {
            IAP.AddProduct(p[0], p[1], p[2], p[3]);
            productIds.Add(p[0]);
        }
    }

    // A store row: a pack's icon, name, price and amount, and for a starter pack one MyPurchaseInfo line per content.
    static inappPanel InappRow()
    {
        inappPanel row = UI<inappPanel>(Engine.NewPrefab("Inapps"), "InappPanel");
        foreach (string icons in new[] { "gemsIcons", "soulsIcons", "additionalIcons", "priceTypeIcons" })
            Set(row, icons, Many(3, i => new Sprite()));
        Set(row, "colors", new[] { Color.blue, Color.green, Color.yellow });
        Set(row, "inappGetText", Blank(UI<MyPurchaseInfo>(Engine.NewPrefab("PurchaseInfo"), "PurchaseInfo")));
        return Blank(row);
    }

    // The main menu's settings pop-up (music and sounds), without an Animation.
    static PopUp Settings(GameObject root)
    {
        return Blank(Add<PopUpSettings>(root, "Settings"), "myAnimation");
    }

    // The app-quit pop-up ("PopUps/DefaultPopUp", the default prefab) and the back key's action, as set in the inspector.
    static void BackKey(PopUpController popUps)
    {
        DefaultPopUp quit = Blank(Engine.NewPrefab("DefaultPopUp").AddComponent<DefaultPopUp>(), "myAnimation");
        Resources.Register("PopUps/DefaultPopUp", quit);
        Set(popUps, "defaultPopUpPrefab", quit);
        EventTrigger.TriggerEvent back = new EventTrigger.TriggerEvent();
        back.AddListener(e => popUps.ShowAppQuitPopUp());
        Set(popUps, "backButtonPressCallBack", back);
    }
}
