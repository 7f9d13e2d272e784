/*
 * A timed shield is parented to its owner. Like the other timed abilities, MakeAction broadcasts
 * SyncStart, and ReciveSyncStart starts it, sets its position once and, for the local player,
 * plays its sounds and records the loop volume in startVolume. FixedUpdate grows it until the
 * blink window, blinks, then destroys it at maxDuration. Destroying it while visible stops the
 * local player's sounds.
 */
using UnityEngine;

public class Shield:Ability
{
	private float time;
	public float maxDuration = 4;
	
	private bool isSyncShoot;
	
	[SerializeField]
	private Vector3 effectPosShift = new Vector3(0, 0.348f, 0);
	
	public override void MakeAction()
	{	
		time = 0;
		
		Vector3 pos = owner.transform.position;
		
		transform.localScale = Vector3.zero;
		abilitySync.photonView.RPC( "SyncStart", PhotonTargets.All, pos );
		PhotonNetwork.SendOutgoingCommands();
	}
	
	private void FixedUpdate()
	{
		if( isSyncShoot )
		{
			time += Time.fixedDeltaTime;

			if( time >= maxDuration )
			{
				DestroyMe();
			}else if( time >= maxDuration - endblinkDuration )
			{
				blinking( time, maxDuration );
			}else{
				float baseScale = transform.localScale.x;
				baseScale = Mathf.Lerp(baseScale, 1f, 0.175f);
				
				transform.localScale = new Vector3(baseScale,baseScale,baseScale);
			}
		}else{
			hiding();
		}
	}

	public override void DestroyMe()
	{
		time = 0;
		isSyncShoot = false;
		
		if(Singleton<GameController>.Instance.level.IsInPlayerViewRect(this.transform.position.x))
		{
			base.Invoke("FinalDelete", 0.3f);
			// Sounds are stopped only in the visible branch.
			if( owner.isLocalPlayer )
			{
				StopSound(0);
				StopSound(1);
			}
		}else{
			FinalDelete();
		}
	}
	
	private void FinalDelete()
	{
		base.DestroyMe();
	}

	public override void ReciveSyncStart( Vector3 pos )
	{
		base.ReciveSyncStart( pos );
		
		isSyncShoot = true;
		time = 0;
		if( owner.isLocalPlayer )
		{
			PlaySound(0);
			PlaySound(1);
			startVolume = audioLoopFX.volume;
		}
		transform.localScale = Vector3.zero;
		transform.position = owner.transform.position + effectPosShift;
		transform.SetParent(owner.transform);
		
		if( owner.characterState == CharAvatar.CharacterState.DIE )
		{
			HideAbility();
		}
	}
}
