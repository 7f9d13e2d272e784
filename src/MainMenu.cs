using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The MAIN menu: a horizontal strip of slide screens (-2 level, -1 outfit shop, 0 character,
/// 1 character shop, 2 store) with the bottom bar and the 3-D preview character.
/// </summary>
public class MainMenu : AbstractMenu
{
    public enum Unavailability
    {
        AVAILABLE, LOCKED, UNAVAILABLE, UNAVAILABLE_CHARACTER, UNAVAILABLE_SKIN, UNAVAILABLE_HAIR, UNAVAILABLE_HEAD, UNAVAILABLE_BODY, UNAVAILABLE_LEGS
    }

    public enum PriceType
    {
        PRICE_SOUL, PRICE_GEMS, PRICE_EQUIPED, PRICE_VIDEO, PRICE_LEVEL, PRICE_FREE
    }

    [SerializeField]
    public BaseDownMenu baseMenu;
    [SerializeField]
    public ShopLeftMenu shopLeftMenu;
    [SerializeField]
    public ShopRightMenu shopRightMenu;
    [SerializeField]
    public GameObject charMeshHolder;
    [SerializeField]
    private SlideMainMenu[] slideMenus;
    [SerializeField]
    private Sprite[] lockSprites;   // indexed by Unavailability
    [SerializeField]
    private Sprite[] priceSprites;  // indexed by PriceType
    [SerializeField]
    private float slideTime = 0.575f;
    [SerializeField]
    private float swipeShare = 0.2f; // part of the screen width a swipe must cover

    public CharMesh charMesh { get; private set; }
    public int screenID;
    public int prevScreenID;
    public bool isForceSwipe;

    private Dictionary<int, SlideMainMenu> screens = new Dictionary<int, SlideMainMenu>();
    private int minScreenID;
    private int maxScreenID;
    private bool isTouching;
    private bool canSlide;
    private Vector2 touchStart;

    public override void OnAwake()
    {
        baseMenu.mainMenu = this;
        foreach (SlideMainMenu menu in slideMenus)
        {
            menu.mainMenu = this;
        }
    }

    void Start()
    {
        // The preview shows the player's own character in the parts they wear.
        int charID = Singleton<PlayerInfo>.Instance.currentCharacter;
        SetCharMesh(charID);
        foreach (KeyValuePair<SkinController.SkinPartType, IntEnc> part in Singleton<PlayerInfo>.Instance.skinParts)
        {
            Singleton<SkinController>.Instance.LoadSkinPartOnCharacter(charID, charMesh, part.Value, null, SkinQuality.Bone4, true);
        }
        charMesh.MovePartsOnLayer("UICharacter");
        // First pass of the "new item" badges.
        Singleton<HintController>.Instance.Calculate();
    }

    public void AddSlideMenu(SlideMainMenu menu)
    {
        if (menu == baseMenu)
        {
            return;
        }
        screens[menu.menuId] = menu;
        minScreenID = Mathf.Min(minScreenID, menu.menuId);
        maxScreenID = Mathf.Max(maxScreenID, menu.menuId);
    }

    /// <summary>
    /// Goes to an absolute screen id, clamped to the ends of the strip; the screen left hides with
    /// its animation and taps on cards are ignored until the move is over.
    /// </summary>
    public void SellectScreen(int newScreenID)
    {
        newScreenID = Mathf.Clamp(newScreenID, minScreenID, maxScreenID);
        if (newScreenID == screenID)
        {
            return;
        }
        SlideMainMenu menu;
        if (screens.TryGetValue(screenID, out menu))
        {
            menu.Hide();
        }
        prevScreenID = screenID;
        screenID = newScreenID;
        isForceSwipe = true;
        CancelInvoke("EndForceSwipe");
        Invoke("EndForceSwipe", slideTime);
        ShowScreen();
    }

    /// <summary>
    /// Snaps to the current screen: every other screen is switched off at once.
    /// </summary>
    public void MoveToScreen()
    {
        foreach (KeyValuePair<int, SlideMainMenu> pair in screens)
        {
            if (pair.Key != screenID)
            {
                pair.Value.gameObject.SetActive(false);
            }
        }
        prevScreenID = screenID;
        ShowScreen();
    }

    void ShowScreen()
    {
        SlideMainMenu menu;
        if (screens.TryGetValue(screenID, out menu))
        {
            // Activated first so a screen that was never on has run its Awake.
            menu.gameObject.SetActive(true);
            menu.OnScreenPosChange();
            menu.Show();
        }
        baseMenu.ShowButtonBy(screenID);
    }

    void EndForceSwipe()
    {
        isForceSwipe = false;
    }

    /// <summary>
    /// A horizontal swipe moves one screen along the strip, unless the screen under it (its card
    /// scroller) kept the gesture for itself.
    /// </summary>
    void Update()
    {
        Touch[] touches = Input.touches;
        if (touches.Length == 0)
        {
            return;
        }
        Touch touch = touches[0];
        if (touch.phase == TouchPhase.Began)
        {
            isTouching = true;
            touchStart = touch.position;
        }
        else if (isTouching && (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled))
        {
            isTouching = false;
            Vector2 delta = touch.position - touchStart;
            if (touch.phase == TouchPhase.Ended && canSlide && Mathf.Abs(delta.x) > Screen.width * swipeShare && Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
            {
                SellectScreen(screenID + (delta.x < 0 ? 1 : -1));
            }
            return;
        }
        SlideMainMenu menu;
        canSlide = !screens.TryGetValue(screenID, out menu) || menu.allowToSlide;
    }

    public void SetCharMesh(int charID)
    {
        if (charMesh != null)
        {
            Destroy(charMesh.gameObject);
        }
        charMesh = Singleton<GameController>.Instance.LoadAvatarMesh(charID);
        charMesh.transform.SetParent(charMeshHolder.transform, false);
        charMesh.transform.localPosition = Vector3.zero;
        charMesh.transform.localRotation = Quaternion.identity;
        Utils.MoveToLayer(charMesh.transform, LayerMask.NameToLayer("UICharacter"));
    }

    public Sprite GetLockSprite(Unavailability unavailability)
    {
        return (int)unavailability < lockSprites.Length ? lockSprites[(int)unavailability] : null;
    }

    public Sprite GetPriceSprite(PriceType priceType)
    {
        return (int)priceType < priceSprites.Length ? priceSprites[(int)priceType] : null;
    }
}
