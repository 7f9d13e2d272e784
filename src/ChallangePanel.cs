/*
 * Drives one challenge row in a list. Set fills the row's texts, star icon, fill bar and skip
 * buttons from an IMChallange. Update then eases the shown count toward the challenge value and
 * slides and fades the row into its anchoredY slot. UpdateValueWithAnim starts a count animation;
 * Update steps toward the target each frame, redraws through UpdateStats, plays a coin sound every
 * few steps, and at the target asks the active LevelSetting pop-up to refresh. Skipping costs a
 * reward video or gems, and both paths end in challange.Skip. Hide makes Update fade the row out,
 * remove it from the pop-up and destroy it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ChallangePanel : MonoBehaviour
{
	//Date in ref of Anchor Point
	[HideInInspector]
	public float anchoredY;

	[SerializeField]
	private Image filledImage; //filled image
	[SerializeField]
	private Image filledImageBack;
	[SerializeField]
	private Text challangeText;
	[SerializeField]
	private Text starReward;
	[SerializeField]
	private Text challangeCount;
	[SerializeField]
	private Button skipBtn;

	//MColors
	[SerializeField]
	private Color finalTaskFillColor;
	[SerializeField]
	private Color taskFillColor;

	[SerializeField]
	private RectTransform[] stars;

	[SerializeField]
	private Sprite progressIco;
	[SerializeField]
	private Sprite CompleteIco;

	[SerializeField]
	private Sprite inactiveSkipBtn;
	[SerializeField]
	private Sprite activeeSkipBtn;

	[SerializeField]
	private Sprite progressBack;
	[SerializeField]
	private Sprite completeBack;
	[SerializeField]
	private Image backPlate;

	[SerializeField]
	private Sprite progrStarsSprite;
	[SerializeField]
	private Sprite compStarsSprite;
	[SerializeField]
	private Color starsColor;

	[SerializeField]
	private Text skipForGemsText;
	[SerializeField]
	private Text videoDelayText;

	[SerializeField]
	private Image[] starsImg;
	[SerializeField]
	private GameObject[] skipBtns;

	/// <summary>
	/// Awake fills canvasGroup, rtransform and completeAnim. Update uses the first two without null
	/// checks, so the object needs a CanvasGroup and a RectTransform; the Animator is optional and
	/// is checked before each use.
	/// </summary>
	private CanvasGroup canvasGroup;
	//Values
	private int toValue;
	private int currValue;
	private float currValueF;

	private bool isShowing = true;

	private Animator completeAnim;

	/// <summary>
	/// A coin sound plays on every soundSoulTicks-th animation step, counted by soulTicker; Update
	/// raises the interval from 5 to 10 near the end of counts whose target is above 15, and
	/// nothing lowers it again.
	/// </summary>
	private int soundSoulTicks = 5;
	private int soulTicker;
	/// <summary>
	/// lerp is the base easing rate; mylerp is the live rate, eased toward lerp while animating and
	/// toward 0 while idle.
	/// </summary>
	private float lerp = 0.06f;

	private float mylerp;

	private float pitch = 1f;

	//Svc
	private float animRateAt;
	private bool runCompleteAnim;

	/// <summary>
	/// Holds the pending slot until _delayedChangeAnchor copies it into anchoredY.
	/// </summary>
	private float delayAnchor;

	//Getters
	public IMChallange challange { get; protected set; }

	public RectTransform rtransform { get; protected set; }
	public bool animValueChange { get; protected set; }

	void Awake()
	{
		rtransform = GetComponent<RectTransform>();
		canvasGroup = GetComponent<CanvasGroup>();
		completeAnim = GetComponent<Animator>();
	}

	/// <summary>
	/// With 5 stars and starReward 3, the clamp gives 3 and stars[2] is the only star left active.
	/// </summary>
	public void Set(IMChallange mChallange)
	{
		//Ents
		this.challange = mChallange;
		//Set tittle
		challangeText.text = mChallange.GetMessage();
		//Set Icon
		Sprite ico = progressIco;
		//discar
		foreach (var star in stars) star.gameObject.SetActive(false);
		//Set
		stars[(int)Mathf.Clamp(mChallange.starReward, 0, stars.Length) - 1].gameObject.SetActive(true);
		starReward.text = mChallange.starReward + "";
		//Icon
		filledImage.sprite = ico;
		//Fill
		filledImage.fillAmount = challange.GetLimmit() == 0 ? 0 : challange.GetValue() / challange.GetLimmit();

		//Animation
		currValueF = currValue = toValue = mChallange.GetValue();

		//Refilling
		BuildeAnimRate();

		//Button
		SetSkipBtn();

		//Price
		skipForGemsText.text = (mChallange.starReward + 2) + "";

		//Text Messange
		UpdateStats();
	}

	private void BuildeAnimRate()
	{
		// Sets the trigger distance to 15% of the target, with a floor of 0.15; a target of 40
		// fires Completed 6 short of the end, and a target of 0 gives 0.15.
		animRateAt = Mathf.Max(toValue * 0.15f, 0.15f);
		pitch = 1f;
	}

	/// <summary>
	/// Nothing happens when the challenge is done or no video is ready; the skip itself happens
	/// only in the callback, after a successful view.
	/// </summary>
	public void SkipReward()
	{
		if (challange.isCompleted) return;

		if (Singleton<CommercialController>.Instance.IsRewardVideoAwailable())
		{
			Singleton<CommercialController>.Instance.ShowRewardVideo(onSkipVideoCallBack);
		}
	}

	/// <summary>
	/// With a price of 5 and 3 gems, outed is 2 and the more-gems pop-up opens. Otherwise the gems
	/// are deducted and the challenge is skipped at once.
	/// </summary>
	public void SkipGems()
	{
		if (challange.isCompleted) return;

		//Buy, Show popUp
		int ammount = (int)challange.starReward + 2;
		if(ammount > Singleton<PlayerInfo>.Instance.gems)
		{
			int outed = (int)(ammount - Singleton<PlayerInfo>.Instance.gems);

			PopUpMoreGems moreGems = (PopUpMoreGems)Singleton<PopUpController>.Instance.ShowPopUp("MoreGems");

			string offer = Singleton<InApp>.Instance.CloseOffer(outed, inappPanel.PurchaseType.GEMS);
			// Post-decrement gives SetAny slot offerCount-1 and SetOffers slot offerCount-2;
			// SetOffers runs only when CloseOffer returned an offer.
			int oCount = moreGems.offerCount - 1;

			moreGems.SetAny(outed, oCount--, MReward.Type.GEMS, offer);

			if(offer != null) moreGems.SetOffers(oCount--, MReward.Type.GEMS, QuickOffer.OfferType.MONEY, offer);

			moreGems.SetNotEnaf(MReward.Type.GEMS, outed);
		}
		else
		{
			//discount
			Singleton<PlayerInfo>.Instance.gems -= challange.starReward + 2;
			onSkipGemsCallBack();
		}
	}

	private void onSkipGemsCallBack()
	{
		// The level is read before Skip, so a level change caused by the skip triggers
		// Serrialize(true).
		int lastLevel = Singleton<PlayerInfo>.Instance.level;

		challange.Skip();

		PopUpLevelSetting setting  =(PopUpLevelSetting)Singleton<PopUpController>.Instance.GetActivePopUp("LevelSetting");
		if (setting) setting.UpdateWithAnim();

		if (lastLevel != Singleton<PlayerInfo>.Instance.level) Singleton<PlayerInfo>.Instance.Serrialize(true);
	}

	private void onSkipVideoCallBack(bool succseeded)
	{
		if(succseeded)
		{
			// The video path also calls AddWaitLevel before the same skip, refresh and save steps
			// as the gems path.
			Singleton<MTaskController>.Instance.AddWaitLevel();

			int lastLevel = Singleton<PlayerInfo>.Instance.level;

			challange.Skip();

			PopUpLevelSetting setting = (PopUpLevelSetting)Singleton<PopUpController>.Instance.GetActivePopUp("LevelSetting");
			if (setting) setting.UpdateWithAnim();

			if (lastLevel != Singleton<PlayerInfo>.Instance.level) Singleton<PlayerInfo>.Instance.Serrialize(true);
		}
	}

	/// <summary>
	/// skipBtns must hold at least three entries: video, gems and done. A completed challenge shows
	/// done. A reward-skip challenge shows video only when one is available and TimeLeft has
	/// reached RewardTreshold; otherwise it shows done with a countdown or the SKIP text. Any other
	/// challenge shows gems. Update calls this every frame.
	/// </summary>
	private void SetSkipBtn()
	{
		if (challange.isCompleted)
		{
			skipBtns[0].SetActive(false);//Video
			skipBtns[1].SetActive(false);//Gems
			skipBtns[2].SetActive(true);//Done
			videoDelayText.text = Singleton<LocalizationController>.Instance.GetStr("SKIP");
		}
		else if (challange.IsSkipForeReward())
		{
			if (Singleton<CommercialController>.Instance.IsRewardVideoAwailable())
			{
				TimeSpan timeWast = Singleton<MTaskController>.Instance.TimeLeft();
				TimeSpan rewardTreshold = Singleton<MTaskController>.Instance.RewardTreshold();

				if (timeWast < rewardTreshold)
				{
					// With a 2 h threshold and 1 h 30 m TimeLeft, the text reads 00:30:00; whole
					// days are not shown because only Hours, Minutes and Seconds are printed.
					TimeSpan delay = rewardTreshold - timeWast;

					//VideoSkip -Disable
					skipBtns[0].SetActive(false);//Video
					skipBtns[1].SetActive(false);//Gems
					skipBtns[2].SetActive(true);//Done

					videoDelayText.text = delay.Hours.ToString("00") + ":" + delay.Minutes.ToString("00") + ":" + delay.Seconds.ToString("00");
				}
				else
				{
					//Enable
					skipBtns[0].SetActive(true);
					skipBtns[1].SetActive(false);
					skipBtns[2].SetActive(false);
				}
			}
			else
			{
				//VideoSkip -Disable
				skipBtns[0].SetActive(false);//Video
				skipBtns[1].SetActive(false);//Gems
				skipBtns[2].SetActive(true);//Done
				videoDelayText.text = Singleton<LocalizationController>.Instance.GetStr("SKIP");
			}
		}
		else
		{

			skipBtns[0].SetActive(false);//Video
			skipBtns[1].SetActive(true);//Gems
			skipBtns[2].SetActive(false);//Done
		}
	}

	public void UpdateStats()
	{
		SetSkipBtn();

		//FillImage
		filledImage.fillAmount = challange.GetLimmit() == 0 ? 0 :
			Mathf.Clamp01((float)currValue / (float)challange.GetLimmit());

		if (currValue > 0)
		{
			// Any progress shows at least 0.075 of the bar, so 1/100 is drawn at 0.075 rather than
			// 0.01.
			filledImage.fillAmount = Mathf.Max(0.025f + 0.05f, filledImage.fillAmount);
		}

		// A full bar switches the row to the completed colours and sprites; below full, the
		// progress sprites and white text are restored.
		if (filledImage.fillAmount >= 1f)
		{
			filledImage.color = finalTaskFillColor;
			backPlate.sprite = completeBack;

			//Text
			challangeText.color = finalTaskFillColor;
			challangeCount.color = finalTaskFillColor;

			foreach(Image star in starsImg)
			{
				star.sprite = compStarsSprite;
				star.color = Color.white;
			}
		}
		else
		{
			backPlate.sprite = progressBack;

			//Text
			challangeText.color = Color.white;
			challangeCount.color = Color.white;

			foreach (Image star in starsImg)
			{
				star.sprite = progrStarsSprite;
				star.color = starsColor;
			}
		}


		//Message
		challangeCount.text = "" + currValue + "/" + challange.GetLimmit();
	}

	//Anchor
	void Update()
	{
		// Calling this every frame keeps the video countdown text current.
		SetSkipBtn();

		if (isShowing)
		{
			if (animValueChange)
			{
				// The rate eases toward lerp, and within 0.7 of the target it eases toward 3 ×
				// lerp so the last step ends sooner.
				mylerp = Mathf.Lerp(mylerp, lerp, 0.05f);

				if (Mathf.Abs(currValueF - toValue) < 0.7f)
				{
					mylerp = Mathf.Lerp(mylerp, 3 * lerp, 0.10f);
				}

				// lastValue stays true when no step ran or a step overshot the target and was
				// clamped; that ends the animation this frame.
				bool lastValue = true;
				pitch = Mathf.Lerp(pitch, 1.1f, mylerp);

				if (Mathf.Abs(currValueF - toValue) < 3f)
				{
					if (toValue > 15) soundSoulTicks = 10;
				}

				//When before value falls fast
				if (!runCompleteAnim && Mathf.Abs(currValueF - toValue) < animRateAt)
				{
					runCompleteAnim = true;

					if (completeAnim) completeAnim.SetTrigger("Completed");
				}

				//Lerp
				if (currValue != toValue)
				{
					if (currValue < toValue)
					{
						//Curent value
						currValueF = Mathf.Lerp(currValueF, toValue, mylerp) + 0.005f;
						currValue = (int)currValueF;

						if (currValue > toValue)
						{
							currValue = toValue;
						}
						else
						{
							lastValue = false;
						}

						UpdateStats();

						if((++soulTicker) % soundSoulTicks == 0)
						{
							Singleton<SoundController>.Instance.PlayCoinSoundNoPitch(pitch, 0.6f);
						}
					}
					else
					{
						//Curent value
						currValueF = Mathf.Lerp(currValueF, toValue, mylerp) - 0.005f;
						currValue = (int)currValueF;

						if (currValue < toValue)
						{
							currValue = toValue;
						}
						else
						{
							lastValue = false;
						}

						UpdateStats();

						if ((++soulTicker) % soundSoulTicks == 0)
						{
							Singleton<SoundController>.Instance.PlayCoinSoundNoPitch(pitch, 0.6f);
						}
					}
				}

				if (lastValue)
				{
					//Last value
					if (challange.isCompleted && !runCompleteAnim)
					{
						if (completeAnim)
							completeAnim.SetTrigger("Completed");
					}

					// Asks the pop-up to refresh, then stops the animation.
					ReCall();
					animValueChange = false;
				}

				//PureFil
				filledImage.fillAmount = challange.GetLimmit() == 0 ? 0 : (currValueF / challange.GetLimmit());
			}
			else
			{
				filledImage.fillAmount = challange.GetLimmit() == 0 ? 0 : ((float)currValue / (float)challange.GetLimmit());
				mylerp = Mathf.Lerp(mylerp, 0, 0.10f);
			}

			//Reveal
			canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 1f, 0.15f);

			//Ascend
			rtransform.anchoredPosition = Vector2.Lerp(rtransform.anchoredPosition, new Vector2(0f, anchoredY), 0.10f);
		}
		else
		{
			//Block
			if (canvasGroup.alpha < 0.1f)
			{
				//Remove this
				PopUpLevelSetting setting = (PopUpLevelSetting)Singleton<PopUpController>.Instance.GetActivePopUp("LevelSetting");
				// Destroy takes effect at the end of the frame, so the fade and move below still
				// run once.
				if (setting) setting.RemovePanel(this);

				Destroy(gameObject);
			}

			//Disable
			canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 0f, 0.175f);

			//Descend
			rtransform.anchoredPosition = Vector2.Lerp(rtransform.anchoredPosition, new Vector2(0f, anchoredY + 50), 0.175f);
		}
	}

	/// <summary>
	/// Refreshes the active LevelSetting pop-up with animation, if one is open.
	/// </summary>
	public void ReCall()
	{
		PopUpLevelSetting setting = (PopUpLevelSetting)Singleton<PopUpController>.Instance.GetActivePopUp("LevelSetting");
		if (setting) setting.UpdateWithAnim();
	}

	void OnEnable()
	{
		// Disabling and re-enabling the row drops an anchor change that was still pending.
		CancelInvoke("_delayedChangeAnchor");
	}

	/// <summary>
	/// A second call before the timer fires replaces the first; SetAnchor(-120, 0.3) moves the slot
	/// 0.3 s later, and Update then eases the row there.
	/// </summary>
	public void SetAnchor(float anchor, float delay)
	{
		delayAnchor = anchor;
		CancelInvoke("_delayedChangeAnchor");
		Invoke("_delayedChangeAnchor", delay);
	}

	//by InvokeMethod
	void _delayedChangeAnchor()
	{
		anchoredY = delayAnchor;
	}

	public void Hide()
	{
		// Nothing sets isShowing back to true, so hiding is final.
		isShowing = false;
	}

	/// <summary>
	/// The animation restarts from the shown integer, so any fraction left in currValueF is
	/// dropped; coin chaining is cleared before new sounds play.
	/// </summary>
	public void UpdateValueWithAnim()
	{
		runCompleteAnim = false;

		animValueChange = true;
		currValueF = currValue;
		toValue = challange.GetValue();

		Singleton<SoundController>.Instance.ClearCoinChain();

		//Refill
		BuildeAnimRate();
	}
}
