/*
 * A SoulBall variant with a Rigidbody2D, particle effects and a two-stage removal. Touching a
 * vertical obstacle or a fall-down area requests a plain destroy, while touching another character
 * requests a hit and destroy. LateUpdate keeps the ball above the camera rail while it is in the
 * player view rect. It turns the body kinematic when the ball leaves the view, and dynamic again,
 * pushed forward and repositioned in height, when it comes back.
 */
using UnityEngine;

public class SoulBallFollow:SoulBall
{
	private int DefaultLayerID;
	private int ObstacleLayerID;

	[SerializeField]
	protected ParticleSystem ps;
	
	[SerializeField]
	protected ParticleSystem playPS;

	[SerializeField]
	protected GameObject mesh;
	
	/// <summary>
	/// Makes DestroyMe run once and stops LateUpdate afterward.
	/// </summary>
	private bool isDestroyed = false;
	
	private Rigidbody2D rb2d;
	private bool wasInView = true;

	protected override void OnStart()
	{
		rb2d = GetComponent<Rigidbody2D>();
		
		base.OnStart();
		DefaultLayerID = LayerMask.NameToLayer("Default");
		ObstacleLayerID = LayerMask.NameToLayer("Obstacles");
	}

	void OnEnable()
	{
		playPS.Play();
	}
	
	public override void DestroyMe()
	{
		if(isDestroyed)
		{
			return;
		}
		
		isDestroyed = true;
		isSyncShoot = false;
		GetComponent<Collider2D>().enabled = false;
		rb2d.isKinematic = true;
		mesh.SetActive(false);
		
		// When visible, the hit particles play and the base removal waits 1.05 s; otherwise it
		// happens at once.
		if(Singleton<GameController>.Instance.level.IsInPlayerViewRect(this.transform.position.x))
		{
			trigerHitCollider.enabled = false;
			ps.gameObject.SetActive(true);
			playPS.Stop();
			Destroy(playPS.gameObject);
			base.Invoke("FinalDelete", 1.05f);
		}else{
			FinalDelete();
		}
	}
	
	void LateUpdate()
	{
		if(isDestroyed)
		{
			return;
		}
		
		if(Singleton<GameController>.Instance.level.IsInPlayerViewRect(this.transform.position.x))
		{
			Vector3 pos = transform.position;
			if(!wasInView)
			{
				rb2d.isKinematic = false;
				rb2d.velocity = new Vector2(5, 0.5f);
				// Uses the nearest view edge: left of xMin gives xMin, anything else gives xMax.
				float xPos = pos.x < Singleton<GameController>.Instance.level.playerViewRect.xMin ? Singleton<GameController>.Instance.level.playerViewRect.xMin : Singleton<GameController>.Instance.level.playerViewRect.xMax;
				float camY = Singleton<GameController>.Instance.GetMainCamera().GetCameraRailY(xPos) + 0.4f;
				float diff = camY - pos.y;
				// Lifts the ball up to the rail height, or caps it 3 above: with a rail of 2, camY
				// is 2.4, and a y of 7 becomes 5.4.
				if(diff > 0)
				{
					pos.y += diff;
				}
				else if(pos.y > camY + 3.0f)
				{
					pos.y = camY + 3.0f;
				}
				transform.position = pos;	
			}else{
				float camY = Singleton<GameController>.Instance.GetMainCamera().GetCameraRailY(transform.position.x) + 0.4f;
				// While in view, y never drops below 0.4 above the rail at its own x.
				if(pos.y < camY)
				{
					pos.y = camY;
				}
				transform.position = pos;
			}
			
			wasInView = true;
		}else{
			if(wasInView)
			{
				Vector3 pos = transform.position;
				float xPos = pos.x < Singleton<GameController>.Instance.level.playerViewRect.xMin ? Singleton<GameController>.Instance.level.playerViewRect.xMin : Singleton<GameController>.Instance.level.playerViewRect.xMax;
				float camY = Singleton<GameController>.Instance.GetMainCamera().GetCameraRailY(xPos) + 0.4f;
				float diff = camY - pos.y;
				if(diff > 0)
				{
					pos.y += diff;
				}
				transform.position = pos;	
				// The velocity is set before the body turns kinematic.
				rb2d.velocity = new Vector2(5, 0.5f);
				rb2d.isKinematic = true;	
			}
			wasInView = false;
		}
	}

	private void FinalDelete()
	{
		base.DestroyMe();
	}

	private void OnTriggerEnter2D(Collider2D collider2D)
	{
		if(collider2D.gameObject.layer == ObstacleLayerID)
		{
			// An obstacle ends the ball if the ability may trigger here or the ball is in view.
			if(IsAbilityCanTrigered() || Singleton<GameController>.Instance.level.IsInPlayerViewRect(this.transform.position.x))
			{
				if(collider2D.gameObject.GetComponent<ObstaclesVertical>() 
					|| collider2D.gameObject.GetComponent<FallDownArea>())
				{
					abilitySync.photonView.RPC( "SyncEnd", PhotonTargets.All, transform.position, -1 , (int)ReciveHitState.DO_DESTROY_ONLY);
					PhotonNetwork.SendOutgoingCommands();
				}
			}
			return;
		}

		CharSuppColliderData charSupp = collider2D.GetComponent<CharSuppColliderData>();
		if(charSupp != null)
		{
			if(owner != charSupp.myCharAvatar)
			{
				if(IsAbilityCanTrigered() || (charSupp.myCharAvatar.isLocalPlayer || charSupp.myCharAvatar.isBot))
				{
					if( charSupp.myCharAvatar.IsCanBeShotAt() )
					{
						// Unlike the base ball, a character hit also destroys it.
						abilitySync.photonView.RPC( "SyncEnd", PhotonTargets.All, transform.position , charSupp.myCharAvatar.photonID, (int)ReciveHitState.DO_HIT_AND_DESTROY);
						PhotonNetwork.SendOutgoingCommands();
					}
				}
			}
		}
	}
}
