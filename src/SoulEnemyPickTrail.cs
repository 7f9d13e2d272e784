/*
 * Soul pickup that, once it has a picker, waits until t rises above 0 (0.2 s after a reset) and
 * then eases toward a point above and to the right of the picker. On arrival it credits 10 souls,
 * reports the pick for the local player and returns to the pool. It destroys itself in the main
 * menu.
 */
using UnityEngine;

public class SoulEnemyPickTrail : AbilityPickTrail
{
	private void ReturnToPool()
	{
		picker = null;
		lerpStep = 0f;
		t = -0.2f;
		Singleton<AbilitiesController>.Instance.ReturnEnemySoulToPool(this);
	}

	private void Update()
	{
		if (picker != null)
		{
			t += Time.deltaTime;
			if (t > 0f)
			{
				// The lerp factor grows every frame and is scaled by deltaTime times 60 to match a
				// 60 fps rate; pickers that are not the local player get the larger step.
				lerpStep += ((!picker.isLocalPlayer) ? 0.0125f : 0.0075f);
				Vector3 target = picker.transform.position + new Vector3(0.1f, 0.4f, 0f);
				transform.position = Vector3.Lerp(transform.position, target, lerpStep * Time.deltaTime * 60f);
				float dist = (transform.position - target).magnitude;
				if (dist < tresholdToFinish)
				{
					if (picker.isLocalPlayer)
                    {
						Singleton<SoundController>.Instance.PlayBonusSound(SoundController.BonusSound.PICK_TRAIL);
						Singleton<MTaskController>.Instance.AddMData(new MParameter(MTask.MParram.enemySoul, 1));
					}

					picker.AddSoulsBySouls(10);
					ReturnToPool();
				}
			}
		}
		if (Singleton<GameController>.Instance.gameState == GameController.GameState.GAME_MAIN_MENU)
		{
			Destroy(gameObject);
		}
	}
}
