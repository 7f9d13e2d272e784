/*
 * A timed magnet effect rides on its owner, pulls touched coins toward the owner and picks up
 * touched ability spawners for the owner. MakeAction broadcasts SyncStart, and ReciveSyncStart on
 * each client starts the effect and parents it to the owner. FixedUpdate then moves and grows it,
 * counts time, blinks near the end and destroys it at maxDuration.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;

public class Magnet:Ability
{
	[SerializeField]
	private GameObject magnetRenderer;

	private float time;
	public float maxDuration = 4;
	
	private bool isSyncShoot;
	
	[SerializeField]
	private Vector3 effectPosShift = new Vector3(0, 0.348f, 0);

	/// <summary>
	/// Keyed by the spawner itself, so a spawner touched again during this effect is picked only
	/// once; nothing here clears it.
	/// </summary>
	private Dictionary<AbilitySpawner,AbilitySpawner> collectedSpawners = new Dictionary<AbilitySpawner, AbilitySpawner>();

	public override void MakeAction()
	{	
		time = 0;
		
		Vector3 pos = owner.transform.position;

		transform.localScale = Vector3.zero;
		// PhotonTargets.All includes the sender, so the caster also starts through
		// ReciveSyncStart.
		abilitySync.photonView.RPC( "SyncStart", PhotonTargets.All, pos );
		PhotonNetwork.SendOutgoingCommands();
	}

	private void FixedUpdate()
	{
		if( isSyncShoot )
		{	
			if( owner == null )
			{
				DestroyMe();
				return;
			}
			
			transform.position = owner.transform.position + effectPosShift;
			
			float baseScale = transform.localScale.x;
			// Eases toward full size by 17.5% of the gap each fixed step: from 0 the scale goes
			// 0.175, about 0.32, about 0.44, and so on toward 1.
			baseScale = Mathf.Lerp(baseScale, 1f, 0.175f);
			
			transform.localScale = new Vector3(baseScale,baseScale,baseScale);
			
			time += Time.fixedDeltaTime;
			// With maxDuration 4, blinking covers times above 4 minus endblinkDuration and below
			// 4.
			if( time >= maxDuration )
			{
				DestroyMe();
			}else if( time > maxDuration - endblinkDuration )
			{
				blinking( time, maxDuration );
			}else{
				showing();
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
			// While visible, the real removal waits 0.3 s, and FixedUpdate runs hiding() meanwhile
			// because isSyncShoot is now false.
			base.Invoke("FinalDelete", 0.3f);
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
		}
		transform.localScale = Vector3.zero;
		transform.position = owner.transform.position + effectPosShift;
		transform.SetParent(owner.transform);
		
		if( owner.characterState == CharAvatar.CharacterState.DIE )
		{
			HideAbility();
		}
	}
	
	private void OnTriggerEnter2D(Collider2D other)
	{
		if(owner != null) 
		{
			if(owner.characterState == CharAvatar.CharacterState.DIE)
			{
				return;
			}
			
			Coin coin = other.GetComponent<Coin>();
			if(coin != null)
			{
				coin.FollowToPlayer(owner);
				return;
			}

			AbilitySpawner spanwer = other.GetComponent<AbilitySpawner>();
			if(spanwer != null && !collectedSpawners.ContainsKey(spanwer))
			{
				collectedSpawners.Add(spanwer, spanwer);
				spanwer.PickMe(owner);
			}
		}
	}
}
