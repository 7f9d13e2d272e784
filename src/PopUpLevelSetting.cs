/*
 * Shows the player's level progress and a list of challenge panels, and animates both when stars
 * are gained or challenges change. The displayed values (cachedlevel, cachedStars, cachedStarsF,
 * cachedTotal) lag behind PlayerInfo, and Update moves them toward it frame by frame while
 * updateLevel is set. UpdateWithAnim animates at most one changed challenge per call, or else
 * schedules UpdateLevelAnim. The progress animation then calls ShowRewards, which opens one
 * PopUpLvlCompleted per unrewarded level and finally hides completed challenges and rebuilds the
 * panels from MTaskController. UpdateNoAnim jumps straight to the current state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class PopUpLevelSetting : PopUp
{
	[SerializeField]
	private ChallangePanel challangePrefab;
	[SerializeField]
	private RewardPanel rewardPrefab;
	[SerializeField]
	private RectTransform panelHolder;

	/// <summary>
	/// FixPos applies size. marginH is the vertical gap between challenge slots and shiftH is the Y
	/// of slot 0, so slot i sits at shiftH - i*marginH, giving 170, 20, -130 and so on with the
	/// defaults.
	/// </summary>
	[SerializeField]
	private Vector2 size = new Vector2(768, 768);
	[SerializeField]
	private float marginH = 150;
	[SerializeField]
	private float shiftH = 170;

	[SerializeField]
	private Text levelText;
	[SerializeField]
	private Text levelNextText;
	[SerializeField]
	private Image levelProgressBar;
	[SerializeField]
	private Text levelProgressText;
	[SerializeField]
	private RectTransform sparc;
	[SerializeField]
	private ParticleSystem ps;
	[SerializeField]
	private RectTransform progressBarHolder;

	private Dictionary<IMChallange, ChallangePanel> panels = new Dictionary<IMChallange, ChallangePanel>();
	private Dictionary<IMChallange, int> cachedValue = new Dictionary<IMChallange, int>();

	private bool updateLevel;
	private float cachedStarsF;
	private int cachedStars;
	private int cachedlevel;
	private int cachedTotal;
	private int lastRewardedLevel;

	private bool isInit;
	/// <summary>
	/// lerp is the base per-frame fraction by which the star count moves toward its target. mylerp
	/// eases toward it, so an animation starts slowly.
	/// </summary>
	float lerp = 0.03f;
	float mylerp=0;

	public int Cachedlevel { get { return cachedlevel; } }

	List<IMChallange> activeChallanges = new List<IMChallange>();

	/// <summary>
	/// Used only as a set of challenges; each value equals its key.
	/// </summary>
	Dictionary<IMChallange, IMChallange> toDestroyCache = new Dictionary<IMChallange, IMChallange>();

	/// <summary>
	/// Stats are read only once; later calls return at once, so the animated values stay until
	/// UpdateNoAnim reloads them.
	/// </summary>
	private void Init()
	{
		if (isInit)
		{
			return;
		}
		isInit = true;
		loadLevelStats();
	}

	void loadLevelStats()
	{
		// Truncates stars to whole units; a fractional value such as 12.37 becomes 123, then 12.3,
		// then 12.
		cachedStarsF = cachedStars = (int)((int)(PlayerInfo.Instance.stars * 10) / 10f);
		cachedTotal = PlayerInfo.Instance.levelStarCost;

		// lastRewardedLevel starts at the current level, so ShowRewards only rewards levels gained
		// after loading.
		lastRewardedLevel = cachedlevel = PlayerInfo.Instance.level;
	}

	public override bool Open()
	{
		Init();
		// The canvas renders through the GUI camera, which needs a Canvas component on the same
		// object.
		GetComponent<Canvas>().worldCamera = GUIController.Instance.guiCamera;
		return base.Open();
	}

	public void FixPos(Transform holder)
	{
		transform.SetParent(holder);
		transform.localScale = Vector3.one;
		var rectTransform = GetComponent<RectTransform>();
		rectTransform.sizeDelta = size;
		rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
		rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
		rectTransform.pivot = new Vector2(0.5f, 0.5f);
		rectTransform.anchoredPosition3D = Vector3.zero;
	}

	/// <summary>
	/// Besides setting each panel's target anchoredY, this places every panel at that position at
	/// once.
	/// </summary>
	public void UpdateNoAnim()
	{
		Init();

		loadLevelStats();
		UpdateCachedChallange();
		UpdateLevelInfo();
		UpdateRebuild();

		for (int i = 0; i < activeChallanges.Count; i++)
		{
			ChallangePanel chp = null;
			if (panels.TryGetValue(activeChallanges[i], out chp))
			{
				chp.rtransform.anchoredPosition3D = new Vector3(0, -i * marginH + shiftH, 0);
				chp.anchoredY = -i * marginH + shiftH;
			}
		}
	}

	void UpdateLevelInfo()
	{
		levelText.text =  LocalizationController.Instance.GetStr("LVL_SHORT") +" "+ cachedlevel.ToString();
		levelNextText.text =  LocalizationController.Instance.GetStr("LVL_SHORT") + " " + ( cachedlevel +1 ).ToString();
		levelProgressText.text = cachedStars+" / "+cachedTotal;
		// The ratio of shown stars to the level cost, clamped to 0..1 and never below 0.005; a
		// zero cost shows a full bar. For example, 3 of 10 stars gives 0.3.
		levelProgressBar.fillAmount = Mathf.Max(cachedTotal == 0 ? 1 : Mathf.Clamp01(cachedStarsF/ cachedTotal),0.005f);
		// The spark marker follows the filled edge of the bar.
		sparc.anchoredPosition = new Vector2(progressBarHolder.rect.width *  levelProgressBar.fillAmount, 0);
	}

	/// <summary>
	/// True while the displayed level still lags behind the level in PlayerInfo.
	/// </summary>
	public bool IsNewLevelRiched()
	{
		return cachedlevel != PlayerInfo.Instance.level;
	}

	/// <summary>
	/// Handles at most one changed challenge per call. That is the first removed challenge whose
	/// shown value has not reached its limit and is not already animating, or else the first
	/// existing challenge whose value differs from the cached one. Only when nothing changed does
	/// it schedule the level-progress animation 0.5 s later.
	/// </summary>
	public void UpdateWithAnim()
	{
		Init();

		toDestroyCache.Clear();

		// Drops a pending level animation from an earlier call so it does not start while a
		// challenge animates.
		CancelInvoke("UpdateLevelAnim");

		var needRedraw = false;
		foreach (var chall in activeChallanges)
		{
			var chp = panels[chall];
			var cv = cachedValue[chall];
			if (!MTaskController.Instance.IsChallangeExist(chp.challange))
			{
				Debug.Log("Deleted Challange [" + chp.challange.GetMainMessageOnly() + "] rv=" + chp.challange.GetValue() + " cv=" + cv);

				if (!chp.animValueChange && cv != chp.challange.GetLimmit())
				{
					chp.UpdateValueWithAnim();
					cachedValue[chall] = chp.challange.GetLimmit();
					toDestroyCache.Add(chall, chall);
					needRedraw = true;
					break;
				}
			}
			else if (chp.challange.GetValue() != cv)
			{
				Debug.Log("Completed Challange [" + chp.challange.GetMainMessageOnly() + "] rv=" + chp.challange.GetValue() + " cv=" + cv);
				chp.UpdateValueWithAnim();
				cachedValue[chall] = chp.challange.GetValue();
				toDestroyCache.Add(chall, chall);
				needRedraw = true;
				break;
			}
		}

		if (gameObject.activeInHierarchy&&!needRedraw)
		{
			Invoke("UpdateLevelAnim", 0.5f);
		}
	}

	/// <summary>
	/// Setting updateLevel starts the per-frame progress animation in Update; the direct Update
	/// call advances the first frame now.
	/// </summary>
	public void UpdateLevelAnim()
	{
		updateLevel = true;
		SoundController.Instance.ClearCoinChain();
		ps.Play();
		Update();
	}

	/// <summary>
	/// Opens at most one level-completed popup per call. That popup calls ShowRewards again when
	/// closed, so several gained levels are shown one after another. Once all are shown, completed
	/// challenges are hidden 0.5 s later.
	/// </summary>
	public void ShowRewards()
	{
		CancelInvoke("HideCompletedChallanges");
		var toLevel = PlayerInfo.Instance.level;
		if (lastRewardedLevel < toLevel)
		{
			Debug.Log("ShowRewards");
			lastRewardedLevel++;
			PopUpLvlCompleted plc = (PopUpLvlCompleted)PopUpController.Instance.ShowPopUp("PopUpLvlCompleted");
			plc.SetRewardLevel(lastRewardedLevel);
		}
		else
		{
			CancelInvoke("HideCompletedChallanges");
			if (gameObject.activeInHierarchy)
			{
				Invoke("HideCompletedChallanges", 0.5f);
			}
		}
	}

	/// <summary>
	/// Hides the first completed challenge panel and checks again 0.1 s later, so panels disappear
	/// one at a time. A pass that finds none refreshes the challenge list and rebuilds the panels.
	/// </summary>
	void HideCompletedChallanges()
	{
		var nothide = true;
		foreach (var chall in activeChallanges)
		{
			if (chall.isCompleted)
			{
				panels[chall].Hide();
				CancelInvoke("HideCompletedChallanges");
				if (gameObject.activeInHierarchy)
				{
					Invoke("HideCompletedChallanges", 0.1f);
				}
				nothide = false;
				return;
			}
		}

		if (nothide)
		{
			UpdateCachedChallange();
			UpdateRebuild();
		}
	}

	public void RemovePanel(ChallangePanel panel)
	{
		remove(panel.challange);
	}
	/// <summary>
	/// Removes the challenge from all three collections, then gives the remaining panels new target
	/// positions so those below move up a slot. It does not destroy the panel object.
	/// </summary>
	void remove(IMChallange chall)
	{
		panels.Remove(chall);
		cachedValue.Remove(chall);
		activeChallanges.Remove(chall);

		for (int i = 0; i < activeChallanges.Count; i++)
		{
			ChallangePanel chp = null;
			if (panels.TryGetValue(activeChallanges[i], out chp))
			{
				chp.anchoredY = -i * marginH + shiftH;
			}
		}
	}

	/// <summary>
	/// Missing challenges are gathered first and removed afterwards, because removing from panels
	/// while enumerating it would throw. MTaskController then replaces completed challenges, and
	/// activeChallanges and cachedValue are rebuilt in its order with the current values.
	/// </summary>
	public void UpdateCachedChallange()
	{
		toDestroyCache.Clear();
		foreach (var chalp in panels)
		{
			if (!MTaskController.Instance.IsChallangeExist(chalp.Value.challange))
			{
				toDestroyCache.Add(chalp.Key, chalp.Key);
			}
		}
		foreach (var toDestroy in toDestroyCache)
		{
			Destroy(panels[toDestroy.Key].gameObject);
			remove(toDestroy.Key);
		}

		MTaskController.Instance.ReplaceCompletedChallanges();

		cachedValue.Clear();
		activeChallanges.Clear();
		for (int i = 0; i < MTaskController.Instance.GetChallangeCount(); i++)
		{
			var chall = MTaskController.Instance.GetChallange(i);
			activeChallanges.Add(chall);
			cachedValue[chall] = chall.GetValue();
		}
	}

	/// <summary>
	/// lastRewardedLevel is reset to the displayed level, so levels the bar has not yet passed can
	/// still be rewarded, and any pending animation is dropped.
	/// </summary>
	private void OnEnable()
	{
		CancelInvoke();
		lastRewardedLevel = cachedlevel;
		updateLevel = false;
	}

	/// <summary>
	/// Pending invokes and the animation stop with the object, and completed challenges are
	/// replaced before the next showing.
	/// </summary>
	void OnDisable()
	{
		CancelInvoke();
		updateLevel = false;
		MTaskController.Instance.ReplaceCompletedChallanges();
	}

	/// <summary>
	/// Every existing panel is first marked for removal. Each active challenge then reuses or
	/// creates its panel and unmarks it, so the leftovers are panels whose challenge is gone. New
	/// panels start at slot 5 (-580 with the defaults), have their horizontal offsets zeroed so
	/// their edges sit on the anchors, and are given their slot's anchoredY.
	/// </summary>
	void UpdateRebuild()
	{
		toDestroyCache.Clear();
		foreach (var panel in panels)
		{
			toDestroyCache.Add(panel.Key, panel.Key);
		}

		for (int i = 0; i < activeChallanges.Count; i++)
		{
			IMChallange chall = activeChallanges[i];
			ChallangePanel chalp = null;
			if (!panels.TryGetValue(chall, out chalp))
			{
				chalp = Instantiate(challangePrefab);
				chalp.transform.SetParent(panelHolder);
				chalp.rtransform.anchoredPosition = new Vector3(0, -5 * marginH + shiftH, 0);
				chalp.rtransform.localScale = Vector3.one;
				chalp.rtransform.offsetMax = new Vector2(0, chalp.rtransform.offsetMax.y);
				chalp.rtransform.offsetMin = new Vector2(0, chalp.rtransform.offsetMin.y);
				panels.Add(chall, chalp);
			}
			chalp.Set(chall);
			chalp.anchoredY = -i * marginH + shiftH;
			toDestroyCache.Remove(chall);
		}

		foreach (var toDestroy in toDestroyCache)
		{
			ChallangePanel chalp = null;
			if (panels.TryGetValue(toDestroy.Key, out chalp))
			{
				Destroy(chalp.gameObject);
			}
			remove(toDestroy.Key);
		}
	}

	/// <summary>
	/// The particles stop only when the displayed star count is zero.
	/// </summary>
	void PsStop()
	{
		if (cachedStars == 0)
		{
			if (ps.isPlaying)
			{
				ps.Stop();
			}
		}
	}

	/// <summary>
	/// Runs every frame; the particle check at the end runs even when no animation is active.
	/// </summary>
	private void Update()
	{
		if (updateLevel)
		{
			// Same truncation as loadLevelStats.
			var stars = (int)((int)(PlayerInfo.Instance.stars*10)/10f);
			var playerLevel = PlayerInfo.Instance.level;
			// Frame-based easing: each frame mylerp closes 5% of its gap to 0.03, and within 0.7
			// stars of the level cost it also closes 10% of its gap to 0.06.
			mylerp = Mathf.Lerp(mylerp, lerp, 0.05f);
			if (Mathf.Abs(cachedStarsF - cachedTotal)<0.7f)
				mylerp = Mathf.Lerp(mylerp, 2 * lerp, 0.1f);


			// While levels remain to show, the bar for cachedlevel fills to that level's cost,
			// then wraps to zero and moves on to the next level.
			if (cachedlevel < playerLevel)
			{
				cachedTotal = PlayerInfo.Instance.GetlevelStarCost(cachedlevel);
				// The extra 0.001 lets the value pass the target, which Lerp alone never reaches.
				// For example, 9.5 moving toward 10 with mylerp 0.06 gives 9.531.
				cachedStarsF = Mathf.Lerp(cachedStarsF, cachedTotal, mylerp) + 0.001f;
				// A trophy sound marks each frame in which the whole-star count rises; other
				// frames play the coin sound.
				var bonusSound = false;
				if ((int)cachedStarsF > cachedStars)
				{
					bonusSound = true;
				}
				cachedStars = (int)cachedStarsF;
				if (cachedStars >= cachedTotal)
				{

					cachedStarsF = cachedStars = 0;
					cachedlevel++;
					SoundController.Instance.PlayCoinSound();
					SoundController.Instance.ClearCoinChain();
				}
				else if (bonusSound)
				{
					SoundController.Instance.PlayBonusSound(SoundController.BonusSound.TROPHY);
				}
				else
				{
					SoundController.Instance.PlayCoinSound();
				}
			}
			else if (cachedStars < stars)
			{
				cachedTotal = PlayerInfo.Instance.levelStarCost;
				cachedStarsF = Mathf.Lerp(cachedStarsF, cachedTotal, mylerp) + 0.001f;
				if ((int)cachedStarsF > cachedStars&&(int)cachedStarsF< stars)
				{
					SoundController.Instance.PlayBonusSound(SoundController.BonusSound.TROPHY);
				}
				else
				{

					SoundController.Instance.PlayCoinSound();
				}
				cachedStars = (int)cachedStarsF;
				if (cachedStars >= stars)
				{
					updateLevel = false;
					ShowRewards();
				}
			}
			else
			{
				// With nothing left to animate, the total is fixed and control passes to
				// ShowRewards.
				cachedTotal = PlayerInfo.Instance.levelStarCost;
				updateLevel = false;
				ShowRewards();
			}
			// Redraws the labels, bar and spark on every animating frame.
			UpdateLevelInfo();
		} else
		{
			// When idle, mylerp decays toward 0, so the next animation starts slowly again.
			mylerp = Mathf.Lerp(mylerp,0, 0.1f);
		}

		if(cachedStarsF <= 0.01f)
		{
			PsStop();
		}else
		{
			if (!ps.isPlaying)
				ps.Play();
		}
	}
}
