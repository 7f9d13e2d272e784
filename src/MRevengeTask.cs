/*
 * Task that keeps the base second-parameter handling and does nothing per update.
 */
using UnityEngine;

public class MRevengeTask : MTask
{


	public MRevengeTask ()
	{
		
	}

	public override void TaskUpdate ()
	{
	}

	
	public override void SetSecParram (int secondParram)
	{
		base.SetSecParram (secondParram);
	}


	
}
