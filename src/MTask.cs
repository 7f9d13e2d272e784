/*
 * Base mission task: mparram names the event kind it counts, and IsValid matches reported
 * MParameter events against it. secondParram is a per-task detail that subclasses reinterpret and
 * display. Messages start as localization keys and are replaced with localized text on first
 * request. Build takes a load ID from MTaskController only when none is set.
 */
using UnityEngine;


public class MTask : MonoBehaviour
{

	public enum MParram
	{
		collectAbility,
		bigSoul,
		enemySoul,
		gems,
		collectSoul,
		trophy,
		doDies,
		doKills,
		doKillsWith,
		finishRounds,
		finishWith,
		jumpEnemy,
		jumpAbove,
		doubleJumps,
		jumps,
		runWithSkinPart,
		runWAHC,
		totalTrophy,
		useAbility,
		winRounds,
		winInRow,
	}

	public string MParamName;
	public MParram mparram;
	public bool isGeneric = true;
	
	[SerializeField]
	protected int secondParram;

	[SerializeField]
	protected string message;

	[SerializeField]	
	protected string shortMessage;

	public bool globalOnly;	
	public int localLevelRangeMin = 5;
	public int localLevelRangeMax = 40;
	public int LevelRangeMin ;
	public int LevelRangeMax ;

	public Vector2 secParramRange = new Vector2 (0, 0);
	
	public MSubTask.SubTaskLevel subTaskLevel;

	public int forcePrice;
	public int forcePriceMinLvl;

	public int forceShowLimmit = -1;
	public AnimationCurve progressCurve; 
	public AnimationCurve progressLocalCurve; 



	/// <summary>
	/// Once this is set, the message fields already hold localized text, so localizing again would
	/// pass that text to GetStr as if it were a key.
	/// </summary>
	protected bool islocilize = false;
	public int loadID = -1;

	
	
	public virtual bool IsValid (ref MParameter mparram)
	{
		return this.mparram == mparram.mparram;
	}

	protected virtual void TryToLocalize ()
	{
		if(!islocilize)
		{
			islocilize = true;
			message = LocalizationController.Instance.GetStr(message);
			shortMessage = LocalizationController.Instance.GetStr(shortMessage);
		}
	}

	public virtual void BeginRun ()
	{
		
	}

	public virtual void TaskUpdate ()
	{
		
	}
	
	public virtual void Delete()
	{
	
	}
		

	public virtual void GenSecparram ()
	{
		// The int overload of Random.Range excludes its maximum, so the +1 makes y inclusive, e.g.
		// range (2, 5) gives 2 to 5.
		secondParram = Random.Range((int)secParramRange.x,(int) secParramRange.y + 1);
		
	}

	public virtual string GetMessage ()
	{		
		TryToLocalize();
		return message;
	}

	public virtual string GetShortMessage ()
	{		
		TryToLocalize();
		return shortMessage;
	}

	public virtual void SetSecParram (int secondParram)
	{
		this.secondParram = secondParram;
	}
	
	public virtual int GetSecParram ()
	{
		return secondParram;
	}
	public virtual void Build ()
	{
		if(loadID == -1)
		{
			loadID = Singleton<MTaskController>.Instance.GetMaxTaskLoadID();
		}
	}
}
