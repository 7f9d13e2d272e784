/*
 * Task whose second parameter picks an AboveObstacleSender variant: BeginRun instantiates the
 * matching prefab and attaches it to the local avatar, which then feeds MTaskController. Messages
 * come from a per-parameter array that is localized once.
 */
using UnityEngine;

public class MAboveObstacleTask : MTask {

	[SerializeField]AboveObstacleSender aboveObstacleSender;
	[SerializeField]AboveObstacleSender aboveLianaSender;
	[SerializeField]AboveObstacleSender aboveRedBlockSender;
	[SerializeField]AboveObstacleSender abovePitSender;
	[SerializeField]AboveObstacleSender.AboveTag aboveTag;
	[SerializeField]string[] messPerSecondParram;
	
	public override void Delete ()
	{
		base.Delete ();
		if (Singleton<PhotonController>.Instance.myAvatar)
		{
		}
	}

	public override void SetSecParram(int secondParram)
	{
		this.secondParram = secondParram;
		// The integer maps by enum order, so 2 becomes LIANA; the same value indexes
		// messPerSecondParram in GetMessage.
		this.aboveTag = (AboveObstacleSender.AboveTag)secondParram;
	}
	public override int GetSecParram ()
	{
		return (int)aboveTag;
	}
	protected override void TryToLocalize()
	{
		// Strings are replaced in place by their localized text, so the flag keeps them from being
		// looked up a second time.
		if (!islocilize)
		{
			islocilize = true;
			for(int i = 0; i < messPerSecondParram.Length; i++)
			{
				messPerSecondParram[i] = Singleton<LocalizationController>.Instance.GetStr(messPerSecondParram[i]);
			}
			message = Singleton<LocalizationController>.Instance.GetStr(message);	
			shortMessage = Singleton<LocalizationController>.Instance.GetStr(shortMessage);
		}
	}
	public override string GetMessage()
	{
		TryToLocalize();
		return messPerSecondParram[secondParram];	
	}
	public override string GetShortMessage()
	{
		TryToLocalize();
		return messPerSecondParram[secondParram];		
	}
	public override void BeginRun ()
	{
		if (Singleton<PhotonController>.Instance.myAvatar) {

			AboveObstacleSender sender = null;
			switch(aboveTag)
			{
			case AboveObstacleSender.AboveTag.OBSTACLE:
			// OBSTACLE and SNAKE share one prefab, and the tag passed to Set selects the filter in
			// CollideMe. LEAF creates no sender, so nothing is counted for it.
			case AboveObstacleSender.AboveTag.SNAKE:
				sender = Instantiate(aboveObstacleSender);
				break;
			case AboveObstacleSender.AboveTag.PIT:
				sender = Instantiate(abovePitSender);
				break;
			case AboveObstacleSender.AboveTag.LIANA:
				sender = Instantiate(aboveLianaSender);
				break;
			case AboveObstacleSender.AboveTag.LEAF:
				sender = null;
				break;
			case AboveObstacleSender.AboveTag.FALL_BLOCK:
				sender = Instantiate(aboveRedBlockSender);
				break;
			default:
				break;
			}
			if (sender) {
				sender.Set (mparram, Singleton<PhotonController>.Instance.myAvatar, aboveTag);
			}
		}
	}	
}
