/*
 * Fall area that returns at once for any avatar that already has a lastFallDownArea.
 */
using UnityEngine;

public class MainFallDown : FallDownArea {
	public override void HitObstacle (CharAvatar charAvatar)
	{
		if (charAvatar.lastFallDownArea != null) {
			return;
		}

		base.HitObstacle (charAvatar);
	}
}
