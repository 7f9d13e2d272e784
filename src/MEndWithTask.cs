/*
 * Task whose second parameter picks one EndWith kind, and that same integer indexes
 * messPerSecondParram. Both the full and short message come from that per-kind array after a
 * one-time localization.
 */
using UnityEngine;

public class MEndWithTask : MTask
{
	public enum EndWith
	{
		MAGNET,
		FLYING,
		SHIELD,
		SPEED_UP,
	}

	[SerializeField]
	string[] 	 messPerSecondParram;
	[SerializeField]
	EndWith endWithTag;
	
	public MEndWithTask ()
	{
	}

	public override void Delete()
	{
		base.Delete();
		if(PhotonController.Instance.myAvatar)
		{
		}
	}
	
	
	public override void SetSecParram (int secondParram)
	{
		this.secondParram = secondParram;
		// Both fields hold the same number, and GetMessage indexes the text array with
		// secondParram rather than the enum.
		endWithTag = (EndWith)this.secondParram;
	}
	
	public override int GetSecParram ()
	{
		return (int)endWithTag;
	}

	protected override void TryToLocalize ()
	{
		if(!islocilize)
		{
			islocilize = true;
			// Each entry is overwritten in place with its localized text, and the islocilize flag
			// stops it from being localized twice.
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

	public override void BeginRun ()
	{
	}
}
