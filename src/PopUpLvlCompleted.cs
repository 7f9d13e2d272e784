/*
 * Shows the rewards for one reached level as a centred row of reward panels, and on closing hands
 * back to the level-setting popup so further reached levels can follow.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

[ExecuteInEditMode]
public class PopUpLvlCompleted : PopUp
{
	[SerializeField]
	private RectTransform rewardHolder;
	[SerializeField]
	private Animator myAnimator;
	[SerializeField]
	private Text levelText;
	[SerializeField]
	private float step = 100;

	List<RewardPanel> rewardPanel = new List<RewardPanel>();

	/// <summary>
	/// Rewards are centred on rewardHolder, and mid is the offset of the first slot in steps. With
	/// step 100, 3 rewards sit at -1, 0 and 1 steps (-100, 0, 100), and 4 rewards run from -1.5 to
	/// 1.5 steps.
	/// </summary>
	public void SetRewardLevel(int rewardLevel)
	{
		myAnimator.Update(0);
		levelText.text = LocalizationController.Instance.GetStr("LVL_SHORT") + " " + rewardLevel;
		var rewards = MTaskController.Instance.GetRewards(rewardLevel);
		var count = rewards.Length;
		var ci = 0;
		var mid = count % 2 == 0 ? -count / 2 + 0.5f : -count / 2;
		foreach (var r in rewards)
		{
			var rp = Instantiate(MReward.GetRewardPrefab(r.type));
			rp.transform.SetParent(rewardHolder);
			rp.transform.localScale = Vector3.one;
			rp.rtransform.anchoredPosition = new Vector2((mid + ci) * step, 0);
			rp.vtxt.text = r.v.ToString();
			rewardPanel.Add(rp);
			ci++;
		}

		if (myAnimator)
		{
			myAnimator.SetTrigger("Show");
		}
	}

	/// <summary>
	/// Closes this popup, then lets the LevelSetting popup show the next level's rewards. It is
	/// found only when registered as a kept popup and active in the hierarchy.
	/// </summary>
	public void TryToShowOtherLevel()
	{
		Close();
		var plevel = (PopUpLevelSetting)PopUpController.Instance.GetActivePopUp("LevelSetting");
		if (plevel&& plevel.gameObject.activeInHierarchy)
			plevel.ShowRewards();
	}

	/// <summary>
	/// Plays the click sound and starts the Hide animation; this method does not close the popup
	/// itself.
	/// </summary>
	public void CollectPress()
	{
		ClickSoundPlay();
		if (myAnimator)
		{
			myAnimator.SetTrigger("Hide");
		}
	}

	void Update()
	{
		
	}
}
