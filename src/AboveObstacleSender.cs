/*
 * Child trigger attached to the player avatar that reports to MTaskController when the avatar is
 * airborne over a matching object. Trigger callbacks set isTriggered through a per-tag filter in
 * CollideMe, FixedUpdate clears it before each physics step, and Update reads it through OnUpdate.
 * Set must run first to supply the task parameter and parent the object to the avatar. Subclasses
 * override CollideMe, OnUpdate and onJumpStart.
 */
using UnityEngine;

public class AboveObstacleSender : MonoBehaviour 
{
    public enum AboveTag
    {
        OBSTACLE,
        SNAKE,
        LIANA,
        LEAF,
		FALL_BLOCK,
		PIT
    }

    protected string aboveTagName = string.Empty;
	protected CharAvatar avatar;
	protected MTask.MParram aboveTagP;

	public AboveObstacleSender.AboveTag aboveTag;
	protected bool isTriggered = false;
	protected bool countJump = false;

	public int countPerHit = 1;
	
	int backGroundplateLayer;
	public Vector3 localPos = Vector3.zero;

	void Awake()
	{
		backGroundplateLayer = LayerMask.NameToLayer ("BackGroundPlate");
	}

	void OnTriggerEnter2D(Collider2D other)
	{
		CollideMe( other );
	}
	void OnTriggerStay2D(Collider2D other)
	{
		CollideMe (other);
	}
	protected virtual void CollideMe(Collider2D other)
	{
		switch (aboveTag) 
		{
		case AboveTag.OBSTACLE:
			ObstacleHit hiter = other.GetComponent<ObstacleHit>();
			if (hiter) {
				isTriggered = true;
			}
			break;
		case AboveTag.SNAKE:
			ObstacleHit snakeHit = other.GetComponent<ObstacleHit>();
			if (snakeHit && snakeHit.attachObstacle.ObstacleName=="Snake") {
				isTriggered = true;
			}
			break;
		case AboveTag.LIANA:
			if ( other.gameObject.layer == backGroundplateLayer && other.GetComponent<Liana>() ) {
				isTriggered = true;
			}		
			break;
		case AboveTag.LEAF:
			break;
		case AboveTag.PIT:
			FallDownArea pit = other.GetComponent<FallDownArea>();
			if (pit) 
			{
				isTriggered = true;
			}
			break;
		case AboveTag.FALL_BLOCK:
			break;
		default:
			break;
		}
	}
	/// <summary>
	/// Unity runs FixedUpdate before the physics step and its trigger callbacks, so the flag
	/// reflects only contacts from the latest step.
	/// </summary>
	void FixedUpdate()
	{
		isTriggered = false;
	}
	
	
	protected virtual void onJumpStart(int photonID) 
	{
		if (isTriggered) {
		}
	}
	
	/// <summary>
	/// At most one entry is sent per airborne period: countJump latches after the first report and
	/// clears only once the local avatar is grounded or absent.
	/// </summary>
	protected virtual void OnUpdate()
	{
		if (Singleton<PhotonController>.Instance.myAvatar && !Singleton<PhotonController>.Instance.myAvatar.isGroundRiched) {
			if (isTriggered && !countJump) 
			{
				countJump = true;
				Singleton<MTaskController>.Instance.AddMData(new MParameter(aboveTagP, countPerHit, (int)aboveTag));
			}		
		}
		else {
			countJump = false;
		}
	}
	
	// Update is called once per frame
	void Update ()
    {
		OnUpdate();
	}


	public virtual void Set(MTask.MParram aboveTagP, CharAvatar avatar, AboveObstacleSender.AboveTag aboveTag)
	{
		this.avatar = avatar;
		this.aboveTagP = aboveTagP;
		this.aboveTag = aboveTag;
		transform.SetParent (avatar.transform);
		transform.localPosition = this.localPos;
		transform.localScale = Vector3.one;

		this.avatar.onJumpStartEvent += onJumpStart;
	}
}
