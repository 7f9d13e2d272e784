/*
 * Drives the end-of-round screen: Show opens the level-setting popup, counts rounds that did not
 * reach a new level, requests an interstitial on every fourth one, and parks the next-run button
 * below the screen. Each frame, Update schedules showbtn half a second ahead while the popup's
 * cached level matches the player's level and no level-completed popup is open. showbtn reveals
 * the button and plays the requested interstitial. ToLobby and the confirmed MainMenu path close
 * popups, end the round and leave.
 */
using UnityEngine;
using Photon;

public class EndMenu : AbstractMenu {
    [SerializeField]
    private RectTransform nextRun;
    private PopUpLevelSetting challangePopUp;
    public int counter;

    /// <summary>
    /// 0 means no ad is pending, 1 that Show requested one and it waits for showbtn, 2 that it was
    /// shown, so it plays at most once per Show.
    /// </summary>
    int commercialShowStatus;

    private int showInterstEvery = 3;
    bool showNextRun = false;
    

    public override void OnAwake() {
        base.OnAwake();

        // Read from PlayerPrefs so the ad cadence carries over between sessions.
        counter = PlayerPrefs.GetInt("ints_counter", 0);
    }

    public override void Show() {
        base.Show();
        commercialShowStatus = 0;

        Singleton<CommercialController>.Instance.CacheRewardVideo();

        showNextRun = false;

        nextRun.anchoredPosition = new Vector2(0, -100);

        challangePopUp = (PopUpLevelSetting)Singleton<PopUpController>.Instance.ShowPopUp("LevelSetting", true);
        if (challangePopUp) {
            challangePopUp.FixPos(transform.parent);
            challangePopUp.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
            challangePopUp.GetComponent<Canvas>().worldCamera = Singleton<GUIController>.Instance.guiCamera;

            challangePopUp.UpdateWithAnim();

            if (challangePopUp)
            if (!challangePopUp.IsNewLevelRiched()) { //если это был не новый лвл, то показываем на некоторых валех
                // With showInterstEvery at 3, counter goes 1, 2, 3 with no ad; the fourth such
                // round makes it 4, resets it to 0 and requests the ad.
                if (++counter > showInterstEvery) {
                    counter = 0;
                    ShowCommercial();
                }
                PlayerPrefs.SetInt("ints_counter", counter);
            }
        }

        
    }

    private void ShowCommercial() {
        commercialShowStatus = 1;
        Singleton<CommercialController>.Instance.StartLoadInterstitial();
    }

    void OnDisable() {
        showNextRun = false;
    }
    
    public void ToLobby() {
        try {
            if (challangePopUp) {
                challangePopUp.ForceClose();
            }
            Singleton<PopUpController>.Instance.CloseAll();

            Singleton<MTaskController>.Instance.OnEndRound();

            Singleton<GUIController>.Instance.ShowMenu(MenuListID.MAIN);

            Singleton<MTaskController>.Instance.ReplaceCompletedChallanges();

            Singleton<GameController>.Instance.ConnectToLvl(true);

            Singleton<PlayerInfo>.Instance.SendNotification();
        }
        catch {/* could Lobby make from some error */ }
    }

    public void MainMenu() {
        var popUp = Singleton<PopUpController>.Instance.ShowPopUp("Warning2");
        popUp.okBtnCallback = ToMainMenuNoCheck;
        Singleton<GUIController>.Instance.OnWarningPlay();
    }

    private void ToMainMenuNoCheck() {
        if (challangePopUp) {
            challangePopUp.ForceClose();
        }
        Singleton<MTaskController>.Instance.OnEndRound();

        Singleton<PopUpController>.Instance.CloseAll();
        Singleton<GameController>.Instance.ToMainMenuForce();

        Singleton<PlayerInfo>.Instance.SendNotification();
    }

    
    void showbtn() {
        showNextRun = true;
        if (commercialShowStatus == 1) {
            commercialShowStatus = 2;
            Singleton<CommercialController>.Instance.ShowUpInterstitial(0f);
            Debug.Log("show_cm");
        }
    }

    void Update() {

        if (challangePopUp) {
            if (challangePopUp.Cachedlevel != Singleton<PlayerInfo>.Instance.level) {
                CancelInvoke("showbtn");
                showNextRun = false;
            }
            else if (Singleton<PopUpController>.Instance.IsPopUpActive("PopUpLvlCompleted")) {
                CancelInvoke("showbtn");
                showNextRun = false;
            }
            else {
                // This Invoke is requested on every frame, and the CancelInvoke calls in the other
                // branches drop any pending calls when the button must stay hidden.
                Invoke("showbtn", 0.5f);
            }
        }
        else
            Invoke("showbtn", 0.5f);

        if (showNextRun) {
            // Moves 10% of the remaining distance per frame, so going from y -100 toward 35 the
            // first step lands at -86.5.
            nextRun.anchoredPosition = Vector2.Lerp(nextRun.anchoredPosition, new Vector2(0, 35), 0.1f);
        }
        else {
            nextRun.anchoredPosition = Vector2.Lerp(nextRun.anchoredPosition, new Vector2(0, -100), 0.1f);
        }
        

    }
        
}
