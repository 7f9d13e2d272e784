/*
 * A projectile fires from its owner, moves along +x at speed while growing to its prefab scale,
 * and hits other characters. MakeAction clears the hit list and broadcasts SyncStart.
 * ReciveSyncStart places the ball on every client. When a collision or the timeout is found on one
 * side, it sends a SyncEnd RPC carrying a ReciveHitState. ReciveSyncEnd on each client then
 * applies the hit, the destroy or both. hittedChars limits each character to one hit per shot.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoulBall:Ability
{
	protected bool isSyncShoot;
	
	[SerializeField]
	private Vector3 effectPosShift = new Vector3(0, 0.675f, 0);
	
	private float time;
	public float speed = 10;
	public float maxDuration = 10;
	
	private Vector3 shootPos;
	
	[SerializeField]
	protected bool isYSync = false;
	
	[SerializeField]
	protected Collider2D trigerHitCollider;
	
	/// <summary>
	/// Sent as an int through SyncEnd and cast back, so the member order is part of the network
	/// format.
	/// </summary>
	protected enum ReciveHitState
	{
		DO_NOTHING,
		DO_DESTROY_ONLY,
		DO_HIT_AND_DESTROY,
		DO_HIT
	}
	
	private Vector3 baseScale;
	private float xUnSyncShift = 0.75f;
	
	private List<CharAvatar> hittedChars = new List<CharAvatar>(2);

	protected override void OnStart()
	{
		// Remembers the prefab scale as the growth target before shrinking to zero.
		baseScale = transform.localScale;
		transform.localScale = Vector3.zero;
	}
	
	public override void MakeAction()
	{
		hittedChars.Clear();
		
		Vector3 pos = owner.transform.position + effectPosShift;

		abilitySync.photonView.RPC( "SyncStart", PhotonTargets.All, pos );
		PhotonNetwork.SendOutgoingCommands();
	}
	
	void Update()
	{
		if( isSyncShoot )
		{
			if( isYSync )
			{
				Vector3 pos = transform.position;
				// With isYSync set, y eases 10% of the way toward the start height each frame.
				pos.y = Mathf.Lerp(pos.y, shootPos.y, 0.1f);
				transform.position = pos;
			}
			
			// Snaps to the exact scale once within 0.01; otherwise it closes 30% of the gap per
			// frame.
			if( Mathf.Abs(baseScale.x - transform.localScale.x) < 0.01f )
			{
				transform.localScale = baseScale;
			}else{
				transform.localScale = Vector3.Lerp(transform.localScale, baseScale, 0.3f);
			}
			
			
			transform.position += new Vector3(speed * Time.deltaTime, 0, 0);
			time += Time.deltaTime;
			if( time >= maxDuration )
			{
				if(owner == null)
				{
					DestroyMe();
					return;
				}
				
				// Only the owner's side, either the local player or a bot, sends the timeout end;
				// other clients wait for it.
				if(owner.isBot || owner.isLocalPlayer)
				{
					abilitySync.photonView.RPC( "SyncEnd", PhotonTargets.All, transform.position, -1 , (int)ReciveHitState.DO_DESTROY_ONLY);
					PhotonNetwork.SendOutgoingCommands();
				}
			}
			
		}
	}

	public override void DestroyMe()
	{
		time = 0;
		isSyncShoot = false;
		
		// Copies owned elsewhere are only deactivated.
		if(owner == null || owner.isLocalPlayer || owner.isBot)
		{
			base.DestroyMe();
		}else{
			gameObject.SetActive(false);
		}
	}
	
	public override void ReciveSyncStart( Vector3 pos )
	{
		base.ReciveSyncStart( pos );
		
		shootPos = pos;
		PlaySound(0);
		PlaySound(1);
		isSyncShoot = true;
		time = 0;
		
		if(owner == null)
		{
			transform.position = pos;
		}else {
			Vector3 start = owner.transform.position + effectPosShift;
			
			if(owner != PhotonController.Instance.myAvatar)
			{
				// Copies of other players' shots start 0.75 units further forward.
				start.x += xUnSyncShift;	
			}
			transform.position = start;
		}
	}
	
	public override void ReciveSyncEnd(Vector3 pos, int photonID, int state)
	{
		ReciveHitState hitState = (ReciveHitState)state;
		switch (hitState) 
		{
		case ReciveHitState.DO_NOTHING:
			break;
		case ReciveHitState.DO_DESTROY_ONLY:
			DestroyMe();
			break;
		case ReciveHitState.DO_HIT_AND_DESTROY:
			_hit(photonID);
			DestroyMe();
			break;
		case ReciveHitState.DO_HIT:
			_hit(photonID);
			// The collider was turned off before sending DO_HIT; turning it back on lets the ball
			// go on and hit further characters.
			GetComponent<Collider2D>().enabled = true;
			break;
		default:
			break;
		}
	}
	
	private void _hit(int photonID)
	{
		CharAvatar charAvatar = PhotonController.Instance.GetAvatarByPhotonID(photonID);
		
		if(charAvatar != null)
		{
			if( charAvatar.IsCanBeShotAt() )
			{
				if(hittedChars.IndexOf(charAvatar) == -1)
				{
					hittedChars.Add(charAvatar);
					if(owner != null)
					{
						// The last argument is whether the hit character is local; without an
						// owner it is false.
						Singleton<SoundController>.Instance.SetAbilityAudioBy(audioFX, abilityInfo.name, 2, charAvatar.isLocalPlayer);
					}else{
						Singleton<SoundController>.Instance.SetAbilityAudioBy(audioFX, abilityInfo.name, 2, false);
					}
					
					Ability.SendKillStats(owner, 1, photonID, abilityInfo.name);
					charAvatar.HitAction(CharAvatar.DeathType.NONE, photonID);
				}
			}
		}
	}

	private void OnTriggerEnter2D ( Collider2D collider2D )
	{
		CharSuppColliderData charSupp = collider2D.GetComponent<CharSuppColliderData>();
		if(charSupp != null)
		{
			if(owner != charSupp.myCharAvatar)
			{
				// A hit is reported if the ability may trigger here, or if the touched character
				// is run on this machine as local player or bot.
				if(IsAbilityCanTrigered() || (charSupp.myCharAvatar.isLocalPlayer || charSupp.myCharAvatar.isBot))
				{
					if( charSupp.myCharAvatar.IsCanBeShotAt() )
					{
						GetComponent<Collider2D>().enabled = false;
						abilitySync.photonView.RPC( "SyncEnd", PhotonTargets.All, transform.position, charSupp.myCharAvatar.photonID , (int)ReciveHitState.DO_HIT);
						PhotonNetwork.SendOutgoingCommands();
					}
				}
			}
		}
	}
}
