/*
 * While the local avatar is rising in a jump, counts opponents inside a box below it and adds one
 * entry to MTaskController in any frame that finds at least one new opponent. countedOpponents
 * holds the photon IDs already counted during the current rise and is cleared when the rise ends
 * or the task is deleted.
 */
using UnityEngine;
using System.Collections.Generic;

public class MAboveEnemyTask : MTask {

	List<int> countedOpponents = new List<int>();

	public override void Delete ()
	{
		base.Delete ();
		countedOpponents.Clear();
	}
	
	public override void TaskUpdate()
	{
		if (Singleton<PhotonController>.Instance.myAvatar &&
		    Singleton<PhotonController>.Instance.myAvatar.IsJumpingUp() )
		{
			bool dataadded = false;
			foreach(var opponent in Singleton<PhotonController>.Instance.players )
			{
				if (opponent.Value && opponent.Value != Singleton<PhotonController>.Instance.myAvatar)
				{
					// The box is 0.3 to 3.2 below the avatar and within 2.5 sideways, bounds
					// exclusive; an avatar at (0,5) counts an opponent at (1,3) but not one at
					// (3,3).
					if (opponent.Value.transform.position.y < Singleton<PhotonController>.Instance.myAvatar.transform.position.y - 0.3f )
					{
						if (opponent.Value.transform.position.y > Singleton<PhotonController>.Instance.myAvatar.transform.position.y - 3.2f )
						{
							if (opponent.Value.transform.position.x > Singleton<PhotonController>.Instance.myAvatar.transform.position.x - 2.5f)
							{
								if (opponent.Value.transform.position.x < Singleton<PhotonController>.Instance.myAvatar.transform.position.x + 2.5f)
								{
									// An opponent already counted in this jump is skipped, so
									// other new opponents in the same frame are still counted.
									if (countedOpponents.Contains(opponent.Value.photonID))
										continue;
									dataadded = true;
									countedOpponents.Add(opponent.Value.photonID);
								}
							}
						}
					}
				}
			}
			if (dataadded)
				Singleton<MTaskController>.Instance.AddMData(new MParameter(mparram, 1));
		}
		else
			countedOpponents.Clear();
	}
}
