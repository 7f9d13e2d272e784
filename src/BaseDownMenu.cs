/*
 * Drives the game's main bar of menu buttons and counters. OnAwake gathers the child buttons into
 * a dictionary keyed by menuID and fetches the Animator that Show and Hide use. Button presses
 * switch the main menu to a screen. Each frame, Update slides the top plate, refreshes the level
 * readout and moves the displayed soul and gem counts a step toward the real PlayerInfo values,
 * playing a sound on every few steps. The displayed values live in prevSoul and prevGems, and no
 * counting happens while freezeCoinTime is above zero.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class BaseDownMenu : SlideMainMenu
{
    private Animator myAnimator;
    public Dictionary<int, BaseButton> buttons;

    [SerializeField]
    private Text coinText;
    [SerializeField]
    private Text gemsText;
    [SerializeField]
    private Text levelHintText;
    [SerializeField]
    private Text levelText;
    [SerializeField]
    private Text levelProgressText;
    [SerializeField]
    private Image levelProgressBar;
    [SerializeField]
    private RectTransform topPlate;

    [SerializeField]
    private int soundSoulTicks = 8;
    [SerializeField]
    private int soundGemsTicks = 8;

    private bool isStarted = false;

    /// <summary>
    /// Displayed soul count, which trails PlayerInfo.souls and is moved toward it a step per frame
    /// in Update.
    /// </summary>
    private IntEnc prevSoul = IntEnc.IntEncZero;
    private IntEnc prevGems = IntEnc.IntEncZero;

    public int prevMoney = 0;
    private int soulTicker = 0;
    private int gemsTicker = 0;
    private int moneyTicker = 0;

    /// <summary>
    /// Seconds left before the counters may animate again; Update lowers it by the frame time and
    /// it may go below zero.
    /// </summary>
    public float freezeCoinTime = 0.0f;

    public override void OnAwake() {
        BaseButton[] tmpButtons = GetComponentsInChildren<BaseButton>();

        buttons = new Dictionary<int, BaseButton>();

        foreach (BaseButton tmpButton in tmpButtons)
        {
            // Dictionary.Add throws if two child buttons share a menuID.
            buttons.Add(tmpButton.menuID, tmpButton);
        }

        foreach (KeyValuePair<int, BaseButton> button in buttons)
        {
            // Done after the dictionary is built, so that each button gets a reference back to
            // this menu.
            button.Value.baseDownMenu = this;
        }

        myAnimator = GetComponent<Animator>();
    }

    void Start() {
        mainMenu.MoveToScreen();
        // OnEnable also fires before Start on the first enable; this flag stops that call from
        // moving the main menu before Start has done it.
        isStarted = true;

        // Souls are held to 0..9999999 and gems to 0..99999, and the displayed values start equal
        // to the real ones, so nothing counts up at launch.
        Singleton<PlayerInfo>.Instance.souls = (IntEnc)Mathf.Clamp((int)Singleton<PlayerInfo>.Instance.souls, 0, 9999999);
        Singleton<PlayerInfo>.Instance.gems = (IntEnc)Mathf.Clamp((int)Singleton<PlayerInfo>.Instance.gems, 0, 99999);
        
        prevSoul = Singleton<PlayerInfo>.Instance.souls;
        prevGems = Singleton<PlayerInfo>.Instance.gems;
    }

    void OnEnable() {
        if (isStarted) {
            mainMenu.MoveToScreen();
        }
    }

    override public void Show()
    {
        myAnimator.SetTrigger("ShowUp");
    }

    override public void Hide()
    {
        myAnimator.SetTrigger("HideUp");
    }

    public void HideBottomButtons()
    {
        foreach (KeyValuePair<int, BaseButton> button in buttons)
        {
            button.Value.HideUp();
        }
    }

    public void ShowButtonBy(int menuID)
    {
        BaseButton outButton = null;
        // An unknown menuID is ignored.
        if (buttons.TryGetValue(menuID, out outButton))
        {
            outButton.ShowUp();
        }
    }
    public void IdleButtonBy(int menuID)
    {
        BaseButton outButton = null;
        if (buttons.TryGetValue(menuID, out outButton))
        {
            outButton.Idle();
        }
    }

    public void FirstShow()
    {
    }

    public void OnLevelPress() {
        mainMenu.SellectScreen(-2);
    }

    public void OnSoulPress() {
        // The soul and gem presses both open screen +2.
        mainMenu.SellectScreen(+2);
    }

    public void OnGemsPress() {
        mainMenu.SellectScreen(+2);
    }

    void Update() {
        if (mainMenu.screenID == -2) {
            // Each frame closes 10% of the gap, so from 0 toward 200 the plate moves to 20, then
            // 38. The speed depends on the frame rate.
            topPlate.anchoredPosition = new Vector2(0, Mathf.Lerp(topPlate.anchoredPosition.y, 200, 0.1f));
        } else {
            topPlate.anchoredPosition = new Vector2(0, Mathf.Lerp(topPlate.anchoredPosition.y, 0, 0.1f));
        }

        levelHintText.transform.parent.gameObject.SetActive(false);
        levelText.text = "" + Singleton<PlayerInfo>.Instance.level;

        // Stars are cut to one decimal: 3.47 becomes 34.7, then 34, then 3.4.
        levelProgressText.text = "" + (int)(Singleton<PlayerInfo>.Instance.stars * 10) / 10f + " / " + Singleton<PlayerInfo>.Instance.levelStarCost;
        levelProgressBar.fillAmount = Mathf.Clamp01(Singleton<PlayerInfo>.Instance.stars / Singleton<PlayerInfo>.Instance.levelStarCost);

        freezeCoinTime -= Time.deltaTime;
        Singleton<PlayerInfo>.Instance.AntiCheatCheck(true);
        // The clamps are applied again every frame, after the AntiCheatCheck call.
        Singleton<PlayerInfo>.Instance.souls = (IntEnc)Mathf.Clamp((int)Singleton<PlayerInfo>.Instance.souls, 0, 9999999);
        Singleton<PlayerInfo>.Instance.gems = (IntEnc)Mathf.Clamp((int)Singleton<PlayerInfo>.Instance.gems, 0, 99999);

        if (freezeCoinTime <= 0) {
            if (prevSoul != Singleton<PlayerInfo>.Instance.souls) {
                if (prevSoul < Singleton<PlayerInfo>.Instance.souls) {
                    // Moves 10% of the gap, rounded up, plus 1, so each frame gains at least one.
                    // For example, 0 toward 100 gives ceil(10)+1 = 11.
                    prevSoul = (IntEnc)((int)Mathf.Ceil(Mathf.Lerp((float)prevSoul, (float)Singleton<PlayerInfo>.Instance.souls, 0.1f)) + 1);

                    // The +1 can overshoot a near target, so the value is capped at the real one.
                    if (prevSoul > Singleton<PlayerInfo>.Instance.souls) {
                        prevSoul = Singleton<PlayerInfo>.Instance.souls;
                    }

                    // With soundSoulTicks at 8, every eighth changing frame plays a sound; a value
                    // of 0 would make the modulo throw.
                    if (++soulTicker % soundSoulTicks == 0) {
                        Singleton<SoundController>.Instance.PlayCoinSound();
                    }
                } else {
                    // Mirrors counting up: rounded down, minus 1, then held from going below the
                    // target.
                    prevSoul = (IntEnc)((int)Mathf.Floor(Mathf.Lerp((float)prevSoul, (float)Singleton<PlayerInfo>.Instance.souls, 0.1f)) - 1);

                    if (prevSoul < Singleton<PlayerInfo>.Instance.souls) {
                        prevSoul = Singleton<PlayerInfo>.Instance.souls;
                    }

                    if (++soulTicker % soundSoulTicks == 0) {
                        Singleton<SoundController>.Instance.PlayCoinSound();
                    }
                }
            }

            if (prevGems != Singleton<PlayerInfo>.Instance.gems) {
                if (prevGems < Singleton<PlayerInfo>.Instance.gems) {
                    // Gems move at 2.7% per frame: 0 toward 1000 gives ceil(27)+1 = 28.
                    prevGems = (IntEnc)((int)Mathf.Ceil(Mathf.Lerp((float)prevGems, (float)Singleton<PlayerInfo>.Instance.gems, 0.027f)) + 1);

                    if (prevGems > Singleton<PlayerInfo>.Instance.gems) {
                        prevGems = Singleton<PlayerInfo>.Instance.gems;
                    }

                    if (++gemsTicker % soundGemsTicks == 0) {
                        Singleton<SoundController>.Instance.PlayBonusSound(SoundController.BonusSound.GEMS);
                    }
                } else {
                    prevGems = (IntEnc)((int)Mathf.Floor(Mathf.Lerp((float)prevGems, (float)Singleton<PlayerInfo>.Instance.gems, 0.027f)) - 1);

                    if (prevGems < Singleton<PlayerInfo>.Instance.gems) {
                        prevGems = Singleton<PlayerInfo>.Instance.gems;
                    }

                    if (++gemsTicker % soundGemsTicks == 0) {
                        Singleton<SoundController>.Instance.PlayBonusSound(SoundController.BonusSound.GEMS);
                    }
                }
            }

            if (prevMoney != 0) {

                // A positive value shrinks by 2.7%, rounded down, so 100 becomes 97. Once it drops
                // below 37 it falls by exactly 1 per frame until it reaches 0.
                prevMoney = Mathf.FloorToInt(Mathf.Lerp(prevMoney, 0, 0.027f));

                // Uses the gem sound interval with its own tick counter.
                if (++moneyTicker % soundGemsTicks == 0) {
                    Singleton<SoundController>.Instance.PlayBonusSound(SoundController.BonusSound.GEMS);
                }
            }
        }

        // The texts show the animated values, not the stored ones.
        coinText.text = "" + prevSoul;
        gemsText.text = "" + prevGems;
    }
}
