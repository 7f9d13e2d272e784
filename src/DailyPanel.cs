/*
 * Shows one day of a daily reward track. Set fills in the day label and amount, and picks the
 * completed or active styling from the number of rewards already given. Collect disables the
 * button and starts an animation that counts the shown amount down to zero with coin or gem
 * sounds. It then asks the server clock to confirm the time, and endCheck records the collection,
 * adds the reward to the player's totals and saves. When the count-down stops, endAnim redraws the
 * panel as completed.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyPanel : MonoBehaviour {

    public Text counter;
    public Text DayText;
    public Text timerText;
    public Image displayImg;
    public Button collectBtn;

    [SerializeField]
    private Color activeColor;
    [SerializeField]
    private Color completeColor;

    [SerializeField]
    private Image border;

    [System.Serializable]
    public struct DisplaySprites
    {
        public MTaskController.DaylyRewardType rewardType;
        public Sprite sprite;
    }

    [SerializeField]
    private DisplaySprites[] displaySprite;

    [SerializeField]
    private GameObject[] completed;
    [SerializeField]
    private GameObject[] others;

    MTaskController.DaylyRewardType dailyRewardType;
    /// <summary>
    /// day is zero-based; the label shows day + 1.
    /// </summary>
    public IntEnc day = IntEnc.IntEncZero;
    IntEnc count = IntEnc.IntEncZero;

    [HideInInspector]
    public RectTransform myResctTreansform;
    /// <summary>
    /// mylerp is the current easing factor. It drifts toward lerp while animating and toward 0
    /// otherwise.
    /// </summary>
    float mylerp = 0.001f;
	float lerp = 0.06f;
	float pitch = 1f;
    bool collectAnim = false;
    float currValueF = 0;
    float currValue = 0;
    float toValue = 0;
    float animRateAt = 0f;
    int soulTicker = 0;
    /// <summary>
    /// A sound plays every soundSoulTicks value changes when counting up, and every soundSoulTicks
    /// + 5 changes when counting down.
    /// </summary>
    int soundSoulTicks = 3;
    [SerializeField]
    private Animator completeAnim;
    bool runCompleteAnim = false;

    void Awake () {
        myResctTreansform =  GetComponent<RectTransform>();
    }

    void onEnable () {
        if (collectAnim) {
            endAnim();
        }
        collectAnim = false;
    }
    public void Collect()
    {
        Set(dailyRewardType, (int)day, (int)count, false, new System.TimeSpan(0,0,0), true);
        startAnim();
        Singleton<ServerTiming>.Instance.CheckTime(endCheck);
    }

    void startAnim () {
        collectAnim = true;

        // Sets the threshold for firing the completion trigger: 15% of toValue, but at least 0.15.
        // toValue still holds its earlier value at this point, so when it is 0 the threshold is
        // 0.15.
        animRateAt = Mathf.Max((toValue * 0.15f), 0.15f);

		pitch = 1f;
        currValue = currValueF = (int)count;
        toValue = 0;
    }

    void endAnim () {
        collectAnim = false;
        Set(dailyRewardType, (int)day, (int)count, false, new System.TimeSpan(0,0,0), true, true);
    }

    void Update () {
        if (collectAnim) {
            // The ease factor ramps toward 0.06, and within 0.7 of the target toward 0.18, so the
            // last units finish quickly.
            mylerp = Mathf.Lerp(mylerp, lerp, 0.05f);

            if (Mathf.Abs(currValueF - toValue) < 0.7f)
            {
                mylerp = Mathf.Lerp(mylerp, lerp *3f, 0.1f);
            }

            bool isStop = true;

			pitch = Mathf.Lerp(pitch, 1.1f, mylerp);

            // When the target is above 15 and within 3, sounds thin out to every 10th tick.
            if (Mathf.Abs(currValueF - toValue) < 3f && toValue > 15f) {
                soundSoulTicks = 10;
            }

            if (!runCompleteAnim && Mathf.Abs(currValueF - toValue) < animRateAt) {
                runCompleteAnim = true;
                if (completeAnim) {
                    completeAnim.SetTrigger("Completed");
                }
            }

            if (currValue != toValue )
            {
                if (currValue < toValue)
                {
                    currValueF = Mathf.Lerp(currValueF, toValue, mylerp) + 0.005f;

                    currValue = (int)currValueF;
                    if (currValue > toValue)
                    {
                        currValue = toValue;
                    }
                    else
                    {
                        isStop = false;
                    }
                    UpdateStats();
                    if ((++soulTicker) % soundSoulTicks == 0) {
                        if (dailyRewardType == MTaskController.DaylyRewardType.SOULS) {
                            Singleton<SoundController>.Instance.PlayCoinSoundNoPitch(pitch, 0.6f);
                        } else {
                            Singleton<SoundController>.Instance.PlayGemsSoundNoPitch(pitch, 0.6f);
                        }
                    }
                }
                else
                {
                    // The 0.005 bias keeps the value moving even when a lerp step is tiny. For
                    // example, from 100 with a factor of 0.06: 94 − 0.005 = 93.995, shown as 93.
                    // Once the whole value passes the target it is clamped, and isStop stays true.
                    currValueF = Mathf.Lerp(currValueF, toValue, mylerp) - 0.005f;

                    currValue = (int)currValueF;
                    if (currValue < toValue)
                    {
                        currValue = toValue;
                    }
                    else
                    {
                        isStop = false;
                    }
                    UpdateStats();
                    if ((++soulTicker) % (soundSoulTicks+5) == 0) {
                        if (dailyRewardType == MTaskController.DaylyRewardType.SOULS) {
                            Singleton<SoundController>.Instance.PlayCoinSoundNoPitch(pitch, 0.6f);
                        } else {
                            Singleton<SoundController>.Instance.PlayGemsSoundNoPitch(pitch, 0.6f);
                        }
                    }
                }

            }
            
            // Stops once the shown value reaches the target. It fires the completion trigger here
            // if the threshold check never did.
            if (isStop)
            {
                if (!runCompleteAnim && completeAnim) {
                    completeAnim.SetTrigger("Completed");
                }
                endAnim();
            }
        }
        else {
            mylerp = Mathf.Lerp(mylerp, 0, 0.1f);
        }
    }

    void UpdateStats()
    {
        counter.text = currValue.ToString();
    }

    void endCheck(bool isOk)
    {
        // The collection is accepted only between nextUtcDailyTime and that time plus daylyDay,
        // measured by server UTC. Outside that window a warning pop-up is shown.
        System.DateTime toDateTime = Singleton<MTaskController>.Instance.nextUtcDailyTime;
        System.DateTime newDateTime = Singleton<ServerTiming>.Instance.utcDateTime;

        System.DateTime toDateTimeCheck = toDateTime + Singleton<MTaskController>.Instance.daylyDay;
             
        System.TimeSpan remainsCheck = (toDateTimeCheck - newDateTime);

        if (newDateTime >= toDateTime && remainsCheck.TotalMilliseconds >= 0)
        {

            // Rewards are added only if the controller accepts this day. Souls and gems add to
            // their own totals, and STARS adds to trophy. The other types add nothing here. The
            // player data is then saved.
            if (Singleton<MTaskController>.Instance.CollectDaylyReward((int)day))
            {
                switch (dailyRewardType)
                {
                    case MTaskController.DaylyRewardType.SOULS:
                        Singleton<PlayerInfo>.Instance.souls += count;
                        break;
                    case MTaskController.DaylyRewardType.GEMS:
                        Singleton<PlayerInfo>.Instance.gems += count;
                        break;
                    case MTaskController.DaylyRewardType.STARS:
                        Singleton<PlayerInfo>.Instance.trophy += count;
                        break;
                    case MTaskController.DaylyRewardType.TROPHY:
                        break;
                    case MTaskController.DaylyRewardType.SKIN:
                        break;
                    case MTaskController.DaylyRewardType.HAT:
                        break;
                    case MTaskController.DaylyRewardType.BODY:
                        break;
                    case MTaskController.DaylyRewardType.LEGS:
                        break;
                    case MTaskController.DaylyRewardType.CHARACTER:
                        break;
                    default:
                        break;
                }

                Singleton<PlayerInfo>.Instance.Serrialize(true);
            }
        }
        else
        {
            Singleton<PopUpController>.Instance.ShowPopUp("Warning3", true);
        }
    }

    public void Set(MTaskController.DaylyRewardType dailyRewardType,int day, int count, bool canCollect, System.TimeSpan timeLeft, bool useNegotive, bool forceOk = false)
    {
        this.count = count;

        this.dailyRewardType = dailyRewardType;
        this.day = day;

        this.collectBtn.interactable = canCollect;

        DayText.text = Singleton<LocalizationController>.Instance.GetStr("DAY") + " " + (day +1);
        counter.text = count.ToString();

        int totalRewarded = Singleton<MTaskController>.Instance.RewardsTotal;

        // The panel counts as done when more rewards have been given than its day index. For
        // example, with 3 rewarded, days 0–2 are completed. forceOk forces this state after the
        // collect animation.
        if (totalRewarded > day || forceOk) {
            completed[1].SetActive(true);
            this.border.color = completeColor;
            this.DayText.color = completeColor;
            foreach (var item in others) {
                item.gameObject.SetActive(false);
            }
        } else {
            completed[1].SetActive(false);
            this.border.color = activeColor;
            this.DayText.color = activeColor;
            foreach (var item in others) {
                item.gameObject.SetActive(true);
            }
        }

        // completed[0] also turns on for the day equal to the total, so with 3 rewarded, days 0–3
        // show it.
        completed[0].SetActive(totalRewarded >= day || forceOk);
    }

}
