/*
 * Drops meteors ahead of the owner onto players. MakeAction sends SyncStart through the server.
 * ReciveSyncStart places the effect ahead of the owner and calls FireRain once, which scatters up
 * to five small meteors from the local avatar forward, capped by the scene-wide Meteor.meteors
 * count. Update then fires volleys of large meteors at other players, with gaps jittered by
 * PseodoRandom noise keyed on x position and an incrementing counter. After maxShots volleys the
 * effect stops and is removed three seconds later.
 */
using UnityEngine;
using System.Collections.Generic;

public class MeteorRain:Ability
{
	[SerializeField]
	private Meteor meteorPrefab;
	[SerializeField]
	private Meteor meteorSmallPrefab;
	
	private float time;
	private float shootTime;
	[SerializeField]
	private int maxMeteorsPerScene = 10;
	[SerializeField]
	private float shootPeriod = 0.3f;
	
	[SerializeField]
	private float shootRandom = 0.2f;
	
	private bool isSyncShoot;
	
	[SerializeField]
	private int maxShots=3;
	[SerializeField]
	private float targetShift = 3;

	[SerializeField]
	private float raintresholdShift = -1f;
	
	private Vector3 target = new Vector3();

	float warningDst = 2.0f;
	[SerializeField]
	private float volumeStep = 0.1f;
	void  Awake ()
	{
		abilitySync = GetComponent<AbilitySync>();
		target = transform.position;
		target = transform.position - new Vector3( warningDst, 0, 0 );
	}

	protected override void OnStart()
	{
		target = transform.position - new Vector3( warningDst, 0, 0 );
	}
	public override void MakeAction()
	{
		Vector3 pos = owner.transform.position;
		abilitySync.photonView.RPC( "SyncStart", PhotonTargets.AllViaServer, pos );
		
	}
	
	void Update()
	{
		if( isSyncShoot )
		{
			shootTime += Time.deltaTime;

			// No volley fires until the effect has existed 2 s; shootTime starts at shootPeriod,
			// so the first volley can fire as soon as that delay passes.
			if(time >= 2.0f && shootTime >= (shootPeriod + rndDelay) )
			{
				shots ++;
				Vector3 pos = transform.position;
				float noise = (float)PseodoRandom.NoiseX01( (int)pos.x + (++counter) , PseodoRandom.SeedID.SEED_OBSTACLE);
				// Maps noise from 0..1 to -shootRandom..+shootRandom; with 0.2 and noise 0.75 this
				// gives 0.1, so the next gap is 0.3 + 0.1 = 0.4 s.
				rndDelay = noise*shootRandom*2 - shootRandom;
				shootTime = 0;
				foreach (KeyValuePair<int, CharAvatar> player in PhotonController.Instance.players)
				{
					target = player.Value.transform.position;
					if(player.Value == owner)
					{
						continue;
					}
					
					if(owner != null)
					{
						// Skips players left of the owner by more than the threshold; with the
						// default -1 that means more than 1 unit behind.
						if(target.x < owner.transform.position.x + raintresholdShift)
						{
							continue;
						}
					}

					noise = (float)PseodoRandom.NoiseX01( (int)transform.position.x + (++counter) , PseodoRandom.SeedID.SEED_OBSTACLE);
					// Only noise between 0.2 and 0.9 spawns a meteor for this player.
					if(noise < 0.2f || noise > 0.9f)
					{
						continue;	
					}
					
					float meteorX = target.x + meteorPrefab.offset.x;
					
					Meteor meteor = Instantiate( meteorPrefab );
					// The drop height comes from the camera rail at the meteor's x plus the prefab
					// offset.
					meteor.Shoot(owner, new Vector3(meteorX, Singleton<GameController>.Instance.GetMainCamera().GetCameraRailY(meteorX)+meteorPrefab.offset.y, meteor.transform.position.z));

				}
			}
			
			time += Time.deltaTime;
			if(shots >= maxShots)
			{
				DestroyMe();
			}
			if( audioFX != null )
			{
				// Fades the loop by volumeStep per second; at 0.1 a full volume of 1 reaches 0
				// after 10 s.
				audioFX.volume -= Time.deltaTime * volumeStep;
			}
		}
	}

	private void FireRain()
	{
		if(audioFX == null)
		{
			audioFX = Singleton<SoundController>.Instance.CreateSceneAudio(gameObject);
		}
		// A spatial blend of 0 plays the rain sound as 2D.
		audioFX.spatialBlend = 0;
		Singleton<SoundController>.Instance.SetAbilityAudioBy(audioFX, abilityInfo.name, 0, true);
		CharAvatar avatar = PhotonController.Instance.myAvatar;
		// With no local avatar there is nothing to aim at, as Meteor removes its meteors then.
		if (avatar == null)
		{
			return;
		}
		target = avatar.transform.position;
		
		if(avatar.transform.position.x > target.x)
		{
			target = avatar.transform.position;
		}
		
		// With targetShift 3 the five tries sit at the avatar x, then +3, +6, +9 and +12.
		for (int i=0; i<5; i++)
		{
			if(avatar.transform.position.x <= target.x && Meteor.meteors < maxMeteorsPerScene)
			{
				float meteorX = target.x + meteorSmallPrefab.offset.x;

				Meteor meteor = Instantiate( meteorSmallPrefab );
				// Scales each small meteor's horizontal impulse and force by a random factor from
				// 0.75 to 1.5.
				meteor.impulce = new Vector2(meteor.impulce.x*UnityEngine.Random.Range(0.75f,1.5f), meteor.impulce.y);
				meteor.force = new Vector2(meteor.force.x*UnityEngine.Random.Range(0.75f,1.5f), meteor.force.y);
				meteor.Shoot(owner, new Vector3(meteorX + UnityEngine.Random.Range(0.1f,0.5f), Singleton<GameController>.Instance.GetMainCamera().GetCameraRailY(meteorX) + meteorSmallPrefab.offset.y -UnityEngine.Random.Range(0,2f), meteor.transform.position.z));
			}

			target.x += targetShift;
		}
		
		
	}
	
	
	int shots, counter;
	float rndDelay;
	
	/// <summary>
	/// Overridden with an empty body, so the base per-frame logic does not run for this ability.
	/// </summary>
	public override void BaseUpdate()
	{
		
	}
	

	public override void DestroyMe()
	{
		isSyncShoot = false;
		
		// Update stops once isSyncShoot is false, and the base removal runs 3 s later.
		base.Invoke("FinalDestroy", 3.0f);
		
	}
	
	private void FinalDestroy()
	{
		base.DestroyMe();
	}
	
	public override void ReciveSyncStart( Vector3 pos )
	{
		base.ReciveSyncStart( pos );
		
		shootTime = shootPeriod;
		isSyncShoot = true;
		

		if(owner != null)
		{
			// Moves the drop point ahead of the owner by twice its speed plus 1; a speed of 5
			// gives 11 units.
			pos.x += (owner.speed)*2  + 1f;
		}
		transform.position = pos;
		target = transform.position;
		FireRain();
		
	}
	
	/// <summary>
	/// End messages are ignored; only the shot count ends the rain.
	/// </summary>
	public override void ReciveSyncEnd(Vector3 pos, int photonID, int state)
	{
		
	}
}
