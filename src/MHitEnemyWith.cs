/*
 * Task that targets one ability out of awailableAbility. The second parameter becomes an index
 * into that array, is reported outward as that ability's own ID, and selects the localized
 * per-ability message.
 */
using UnityEngine;

public class MHitEnemyWith : MTask
{
	public enum HitID
	{
		TRAP,
		TORNADO,
		METEOR,
		LIGTNING,
		FAREBALL,
	}

	[SerializeField]
	Ability[] 	 awailableAbility;
	[SerializeField]
	string[] 	 messPerSecondParram;
	

	public MHitEnemyWith ()
	{
		
	}
	
	
	

	
	public override void SetSecParram (int secondParram)
	{
		// The modulo wraps any non-negative input into range, e.g. 7 with 5 abilities gives index
		// 2.
		this.secondParram = secondParram%awailableAbility.Length;

	}
	
	public override int GetSecParram ()
	{
		return awailableAbility[secondParram].abilityID;
	}
	
	

	protected override void TryToLocalize ()
	{
		if(!islocilize)
		{
			islocilize = true;
			for(int i =0;i<messPerSecondParram.Length;i++)
			{
				messPerSecondParram[i] = LocalizationController.Instance.GetStr(messPerSecondParram[i]);
			}
			message = LocalizationController.Instance.GetStr(message);
			shortMessage = LocalizationController.Instance.GetStr(shortMessage);
		}
	}
	
	public override string GetMessage ()
	{
		TryToLocalize();
		return messPerSecondParram[secondParram];
	}
	
	public override string GetShortMessage ()
	{
		TryToLocalize();
		return messPerSecondParram[secondParram];
	}
	
	
}
