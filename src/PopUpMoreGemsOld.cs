/*
 * A popup whose OK buttons play a reward video. A completed video adds gemsVideoReward gems, runs
 * the OK callback and closes the popup. Every frame, each OK button is made interactable only
 * while a reward video is available.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopUpMoreGemsOld : PopUp {

    [SerializeField]
    private Button[] okBtns;

    public override void OkBtnPress()
    {
        base.OkBtnPress();

        if (Singleton<CommercialController>.Instance.IsRewardVideoAwailable())
        {
            Singleton<CommercialController>.Instance.ShowRewardVideo(new CommercialController.RewardReturn(
                OnRewardCallback
            ));
        }
    }

    public void OnRewardCallback(bool isOk)
    {
        if (isOk)
        {
            Singleton<PlayerInfo>.Instance.gems += Singleton<PlayerInfo>.Instance.gemsVideoReward;
            if (okBtnCallback != null)
            {
                okBtnCallback();
            }
            Close();
        }
    }

    void Update()
    {
        foreach(Button okBtn in okBtns)
        okBtn.interactable = Singleton<CommercialController>.Instance.IsRewardVideoAwailable();
    }
}
