/*
 * Speed boost ability synced over Photon. MakeAction starts it with a SyncStart RPC when
 * HandleAbilityCount<SpeedUp>() returns 0. Otherwise it discards this copy and tells the owner's
 * existing boost to restart its timer. While active, FixedUpdate counts toward maxDuration: it
 * shows the effect, then blinks it, then fades it in the last 0.2 s. At the end the owner's client
 * sends SyncEnd, and DestroyMe restores the owner's speed.
 */
using UnityEngine;

public class SpeedUp : Ability
{
	private float time;
	private bool isSyncShoot;
	/// <summary>
	/// This holds the owner's speed before the boost. DestroyMe restores it only when it is
	/// non-zero, so a copy that never changed the speed leaves the speed alone.
	/// </summary>
	private float speedCache;

	public float fasterSpeedMul=1.375f;
	public float maxDuration = 4f;

	public override void MakeAction()
	{
		if (owner == null)
		{
			DestroyMe();
			return;
		}
		if (owner.HandleAbilityCount<SpeedUp>() == 0)
		{
			Vector3 pos = owner.transform.position;
			abilitySync.photonView.RPC("SyncStart", PhotonTargets.AllBufferedViaServer, new object[]
			{
				pos
			});
			PhotonNetwork.SendOutgoingCommands();
			return;
		}
		// The owner is kept in a local before DestroyMe so the lookup below does not read owner
		// after destruction.
		var owner_cache = owner;
		DestroyMe();
		var speedup = owner_cache.GetAbility<SpeedUp>();
		if (speedup != null)
		{
			// Flag 1 makes ReciveSyncCustom reset the timer to 0 on every client, which extends
			// the existing boost instead of raising the speed again.
			speedup.abilitySync.photonView.RPC("SyncCustom", PhotonTargets.AllBuffered, new object[]
			{
				1,
				null
			});
		}
	}

	private void FixedUpdate()
	{
		if (isSyncShoot)
		{
			time += Time.fixedDeltaTime;
			if (time >= maxDuration)
			{
				isSyncShoot = false;
				// Only the owner's client sends SyncEnd, so one end message goes out and the other
				// clients wait for it.
				if (owner != null && owner.photonView.isMine)
				{
					abilitySync.photonView.RPC("SyncEnd", PhotonTargets.AllBuffered, new object[]
					{
						transform.position,
						-1,
						0
					});
					return;
				}
			}
			else if (time >= maxDuration - 0.2f)
			{
				// In the last 0.2 s, alpha and the local loop volume drop by 0.125 per fixed step
				// and are clamped at 0.
				Color color = spriteRenderer.color;
				color.a -= 0.125f;
				if (color.a < 0f)
				{
					color.a = 0f;
				}
				spriteRenderer.color = color;
				if (owner != null && owner.isLocalPlayer)
				{
					audioLoopFX.volume -= 0.125f;
					if (audioLoopFX.volume < 0f)
					{
						audioLoopFX.volume = 0f;
					}
				}
			}
			else if (time >= maxDuration - endblinkDuration)
			{
				float phase = time - maxDuration - endblinkDuration;
				float cos = Mathf.Cos(phase * blinkPeriodMul);
				Color color = spriteRenderer.color;
				color.a = Mathf.Lerp(color.a, 0.35f + 0.5f * cos, 0.2f);
				spriteRenderer.color = color;
				if (owner != null && owner.isLocalPlayer)
				{
					// The volume follows the same cosine as alpha and swings between 0.2 and 1.0
					// times the volume taken at start.
					audioLoopFX.volume = (0.6f + 0.4f * cos) * startVolume;
				}
			}
			else
			{
				showing();
			}
		}
	}

	public override void DestroyMe()
	{
		if (owner != null && speedCache != 0f)
		{
			owner.speed = speedCache;
		}
		time = 0f;
		isSyncShoot = false;
		base.DestroyMe();
	}

	public override void ReciveSyncEnd(Vector3 pos, int photonID, int state)
	{
		DestroyMe();
	}

	public override void ReciveSyncStart(Vector3 pos)
	{
		base.ReciveSyncStart(pos);
		isSyncShoot = true;
		time = 0f;
		base.transform.localScale = Vector3.zero;
		if (owner != null)
		{
			base.transform.position = owner.transform.position;
			// Speed changes only when the count is 0, and speedCache records the prior value; for
			// example, speed 8 becomes 11 with the default 1.375.
			if (owner.HandleAbilityCount<SpeedUp>() == 0)
			{
				base.transform.SetParent(owner.transform);
				speedCache = owner.speed;
				owner.speed *= fasterSpeedMul;
			}
			if (owner.isLocalPlayer)
			{
				PlaySound(0);
				PlaySound(1);
				startVolume = audioLoopFX.volume;
			}
		}
		// A dead owner still receives the synced state, but the ability is hidden.
		if (owner != null && owner.characterState == CharAvatar.CharacterState.DIE)
		{
			HideAbility();
		}
	}

	public override void ReciveSyncCustom(int flag, object[] data)
	{
		if (flag == 1)
		{
			isSyncShoot = true;
			time = 0f;
		}
	}
}
