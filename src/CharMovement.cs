/*
 * Moves a character along x each frame toward a target speed, but only on the copy whose
 * PhotonView is owned by this client; remote copies skip Update entirely. Collisions with the
 * Default or background-plate layers clear the fall flags and mark the ground as reached, unless
 * the character is dead. Leaving the most recently touched obstacle or plate sets the
 * fall-from-platform flag. For a local, non-bot character the main camera follows its x, or the
 * soul-resurrect object's x while that object exists and is not fading.
 */
using UnityEngine;

[RequireComponent(typeof(CharAvatar))]
[RequireComponent(typeof(BoxCollider2D))]
public class CharMovement : MonoBehaviour {
	[SerializeField]
	protected float speedLerp = 0.2f;
	protected float currentSpeedLerp;
	public float SpeedLerp{
		get{
			return this.speedLerp;
		}
	}

	public float currentSpeed{ get; protected set;}
	private CharAvatar charAvatar;
	private bool isStoped = false;

    /// <summary>
    /// Static, so these layer indices are shared by every instance and rewritten by each Awake.
    /// </summary>
    private static int obstacleLayer;
    private static int backGroundPlateLayer;

    private bool enableUpd = true;

    private GameObject lastEntered;

    private void Awake()
    {
        obstacleLayer = LayerMask.NameToLayer("Obstacles");
        backGroundPlateLayer = LayerMask.NameToLayer("BackGroundPlate");

        if (!this.GetComponent<PhotonView>().isMine)
        {
            // Remote copies never run MoveUpdate, so their position must come from elsewhere.
            enableUpd = false;

        }
        else
        {
            enableUpd = true;
        }

        this.charAvatar = this.GetComponent<CharAvatar>();
    }

	void OnCollisionEnter2D(Collision2D coll){
        if (coll.enabled)
        {

            // Recorded before the layer filter, so any collider becomes the one OnCollisionExit2D
            // compares against.
            lastEntered = coll.gameObject;
            charAvatar.isFallFromPlatform = false;
            charAvatar.isFallDown = false;
            // Layer 0 is Unity's Default layer; other layers return here after the fall flags were
            // already cleared.
            if (coll.collider.gameObject.layer != 0 && coll.collider.gameObject.layer != backGroundPlateLayer)
            {
                return;
            }


            if (charAvatar.characterState == CharAvatar.CharacterState.DIE)
            {

                return;
            }

            charAvatar.SetGroundRiched();
            // Remote copies only get the run animation, since their movement is not simulated
            // here.
            if (!enableUpd)
            {
                charAvatar.MakeRunAnim();
            }
        }
    }

    void OnCollisionExit2D(Collision2D coll)
    {
        // Exiting an earlier contact while touching a newer one does not flag falling.
        if (coll.gameObject != lastEntered)
        {
            return;
        }
        if (coll.gameObject.layer == obstacleLayer || coll.gameObject.layer == backGroundPlateLayer)  {
            charAvatar.isFallFromPlatform = true;
        }  
    }

	public void SetStopMove(bool isStoped)
	{
		this.isStoped = isStoped;

	}

	void Update(){
		if (!enableUpd)
		{
			return;
		}
		MoveUpdate (Time.smoothDeltaTime);
		if (!charAvatar.isBot) {            
			if (charAvatar.soulResurect && charAvatar.soulResurect.playMode != SoulResurect.PlayMode.FADE)
            {
                float posFromSoulX = charAvatar.soulResurect.transform.position.x;
                Singleton<GameController>.Instance.GetMainCamera().SetCameraPosX(posFromSoulX);

            }
            else
            {
                Singleton<GameController>.Instance.GetMainCamera().SetCameraPosX(this.transform.position.x);
            }
		}
	}

	private void MoveUpdate(float delta)
	{
		if (isStoped) {
			return;
		}

		if (charAvatar.characterState == CharAvatar.CharacterState.FINISH) {
			return;
		} else if (charAvatar.characterState == CharAvatar.CharacterState.DIE) {
			this.currentSpeed =0;
			return;
		}

		if (charAvatar.characterState == CharAvatar.CharacterState.IDLE) {
			// IDLE eases speed toward zero but moves nothing.
			this.currentSpeed = Mathf.Lerp(this.currentSpeed, 0, speedLerp );
			return;
		}
		this.ApplyUpdateSpeed();
        Vector3 pos = this.transform.position;
        pos.x = pos.x + currentSpeed * delta;
        this.transform.position = pos;  
	}

    public void ApplyUpdateSpeed()
    {
        // Example with lerp 0.2: speed 10, subSpeed 2, current 0 gives 1.6, then 2.88, and so on.
        float speedToApply = charAvatar.speed - charAvatar.subSpeed;
        
        currentSpeed = Mathf.Lerp(this.currentSpeed, speedToApply, speedLerp);
        // Snaps once within 0.1 so the lerp does not approach the target forever.
        if (Mathf.Abs(currentSpeed - speedToApply) < 0.1F)
        {
            currentSpeed = speedToApply;
        }
    }
    
}
