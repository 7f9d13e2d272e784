/*
 * Runs the daily reward pop-up. Open spaces the progress-bar markers, creates one DailyPanel per
 * configured reward and fills them in. reciveTime then runs every second and compares server UTC
 * with the next daily time. It switches the button between a collect state and a countdown, and
 * breaks the chain when the window was missed. Collect hands today's panel its collection and
 * moves the fill bar forward. It also delays the next refresh so the panel's animation can play.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class DailyPopUp : PopUp {


    [SerializeField]
    DailyPanel dailyPanel;

    [SerializeField]
    RectTransform daylyPnaleholder;

    [SerializeField]
    Sprite collectSprite;

    [SerializeField]
    Sprite disableCollSpr;

    [SerializeField]
    Color collectColor;

    [SerializeField]
    Color disabletColor;

    [SerializeField]
    private Button collectBtn;

    [SerializeField]
    private Text collectTxt;

    [SerializeField]
    private RectTransform[] lines;

    [SerializeField]
    private UnityEngine.UI.Image fillBar;
    [SerializeField]
    private RectTransform baseBar;

    [SerializeField]
    List<DailyPanel> dailyPanels = new List<DailyPanel>();

    public override bool Open()
    {
        // Spaces the markers evenly, with the first at 0 and the last at the full bar width. For
        // example, 8 lines on a 700-wide bar sit 100 apart.
        float shiftPoint = baseBar.rect.width / (lines.Length-1);
        float startPoint = 0f;
        foreach (var item in lines)
        {
            item.anchoredPosition = new Vector2(startPoint, 0);
            startPoint+=shiftPoint;
        }

        int rewardsCount = Singleton<MTaskController>.Instance.daylyRewards.Length;

        // Panels are only ever added, so reopening reuses the ones already made.
        while (dailyPanels.Count < rewardsCount)
        {
            DailyPanel panel = Instantiate(dailyPanel);
            panel.transform.SetParent(daylyPnaleholder);
            panel.transform.localPosition = Vector3.zero;
            panel.transform.localScale = Vector3.one;
            panel.transform.localRotation = Quaternion.identity;

            panel.myResctTreansform.anchorMin = new Vector2(0.5f, 0.5f);
            panel.myResctTreansform.anchorMax = new Vector2(0.5f, 0.5f);

            dailyPanels.Add(panel);
        }

        for (int i = 0; i < rewardsCount;i++)
        {
            MTaskController.DaylyReward tempDailyReward = Singleton<MTaskController>.Instance.daylyRewards[i];
            dailyPanels[i].Set(tempDailyReward.drt, i, tempDailyReward.value, false, new System.TimeSpan(24,0,0), false);
        }

        //Check for collect
        reciveTime();

        return base.Open();
    }

    void Awake () {
        InvokeRepeating("reciveTime", 1,  1);
    }

    public void Collect () {
        collectBtn.interactable = false;

        // Today's panel is at index RewardsTotal, because days are zero-based and RewardsTotal
        // counts the days already collected.
        dailyPanels[Singleton<MTaskController>.Instance.RewardsTotal].Collect();
        CancelInvoke("reciveTime");
        // Each refresh calls Set on every panel, so it restarts after 3 s, or 3.5 s from the
        // seventh reward on, which leaves the collect animation time to run.
        InvokeRepeating("reciveTime", Singleton<MTaskController>.Instance.RewardsTotal >= 6 ? 3.5f : 3, 1);

        int daylyRewared = Singleton<MTaskController>.Instance.RewardsTotal;

        // Shows the bar one step ahead, counting the reward being collected now.
        fillBar.fillAmount = (float)(daylyRewared + 1)/(float)(dailyPanels.Count);
    }

    void reciveTime ()
	{ 
        collectBtn.interactable = true;

        //Check for collect
        int daylyRewared = Singleton<MTaskController>.Instance.RewardsTotal;
        System.DateTime toDateTime = Singleton<MTaskController>.Instance.nextUtcDailyTime;
        System.DateTime newDateTime = Singleton<ServerTiming>.Instance.utcDateTime;

        //days check
        System.DateTime toDateTimeCheck = toDateTime + Singleton<MTaskController>.Instance.daylyDay;

        System.TimeSpan remains = toDateTime - newDateTime;        
        System.TimeSpan remainsCheck = (toDateTimeCheck - newDateTime);

        fillBar.fillAmount = (float)daylyRewared /(float)(dailyPanels.Count);

        int recived = -1;
        bool useNegotive = false;
        // There are three cases. If the next time has passed and the window is still open,
        // collecting is possible. If the window has also passed, the chain is broken and the check
        // reruns. If the next time is still ahead, an HH:MM:SS countdown is shown.
        if (newDateTime >= toDateTime)
        {
            if (remainsCheck.TotalMilliseconds >= 0) 
            {
                recived = daylyRewared;

                collectBtn.image.sprite = collectSprite;
                collectTxt.text = Singleton<LocalizationController>.Instance.GetStr("COLLECT");
                collectTxt.color = collectColor;
                collectBtn.enabled = true;
            } 
            else 
            {
                Singleton<MTaskController>.Instance.BreakDayChain();
                reciveTime();
                return;
            }
        }
        else
        {
            remains = toDateTime - newDateTime;
            recived = daylyRewared;
            useNegotive = true;
            collectBtn.image.sprite = disableCollSpr;
            collectBtn.enabled = false;
            // Hours leaves out whole days, so a wait longer than 24 h shows only its hour part.
            collectTxt.text = remains.Hours.ToString("00") + ":" + remains.Minutes.ToString("00") + ":" + remains.Seconds.ToString("00");
            collectTxt.color = disabletColor;
        }

        for (int i = 0; i < Singleton<MTaskController>.Instance.daylyRewards.Length; i++)
        {
            MTaskController.DaylyReward tempDailyReward = Singleton<MTaskController>.Instance.daylyRewards[i];
            // Only today's panel can be collected, and only while the window is open; only that
            // panel gets useNegotive.
            dailyPanels[i].Set(tempDailyReward.drt, i, tempDailyReward.value, useNegotive ? false : i == recived, remains, i == recived ? useNegotive : false);
        } 
	}
}
