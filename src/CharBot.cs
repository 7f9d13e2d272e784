/*
 * Drives a computer-controlled character by turning stimulus callbacks from three child
 * stimulators into delayed jump and ability actions on the CharAvatar. Start spawns the stimulator
 * holder prefab and points each of its stimulators back at this bot. Each Receive method checks
 * and sets jumpBinded, which claims a 0.5 s window that blocks some later stimuli, then schedules
 * _jump, _jumpOnGround or _shoot through Invoke. Update runs deferred ground jumps and mood-scaled
 * random jumps, notices newly gained abilities, and clears bindings on death. IsDifficultAllow
 * decides, from saved difficulty and race place, whether a scheduled action really happens.
 */
using UnityEngine;

public class CharBot : MonoBehaviour {

	public enum Stimuls
	{
		STIMUL_NONE,
		STIMUL_FALL,
		STIMUL_OBSTACLE,
		STIMUL_ENEMY,
		STIMUL_ABILITY,
		STIMUL_PLATFORM,
	}

	public CharAvatar charAvatar;

	[SerializeField] float shootChance = 0.3f;

	float rndActionTime;
	float rndActionDelay = 500;

	int maxDifficult = 3;
	bool isHaveAbility;

	StimulatorHolder stimulHolder;
	Stimuls jumpBinded;

	float mood=0.5f;
	Transform cachedHitPlatform;
	bool jumpWhenOnGround;

	int difficultLvl;

	// Use this for initialization
	void Start () 
	{
		// Lower mood gives longer random-jump gaps: with mood 0 the range is 3 to 7 s, and with
		// mood 1 it is 1.5 to 3 s.
		mood = Random.Range (0f, 1f);
		charAvatar = GetComponent<CharAvatar> ();
		GameObject stimulsGo = Instantiate (Resources.Load<GameObject> ("StimulsHolder"));
		stimulsGo.transform.SetParent (transform);
		stimulsGo.transform.localPosition = Vector3.zero;
		stimulHolder = stimulsGo.GetComponent<StimulatorHolder> ();
		stimulHolder.topStimulator.charBot = this;
		stimulHolder.centerStimulator.charBot = this;
		stimulHolder.bottomStimulator.charBot = this;
		// Delays the first random jump by 0.5 to 9 s, replacing the field's initial value.
		rndActionDelay = Random.Range (0.5f,9.0f);
		difficultLvl = PlayerPrefs.GetInt ("wintc", 0);
	}
	
	// Update is called once per frame
	void Update () 
	{
		Vector3 pos = transform.position;
		float camRailY = Singleton<GameController>.Instance.GetMainCamera ().GetCameraRailY (pos.x);
		// A character more than 50 units below the camera rail at its x is lifted to 5 units above
		// it.
		if (pos.y < camRailY-50) 
		{
			pos.y = camRailY+5;
			transform.position = new Vector3 (pos.x, pos.y, pos.z);
		}
		// Dropping the cached platform and the binding keeps stale state from blocking new
		// stimuli, so the pending clear is no longer needed.
		if (charAvatar.characterState == CharAvatar.CharacterState.DIE) {
			cachedHitPlatform = null;
			jumpBinded =  CharBot.Stimuls.STIMUL_NONE;
			CancelInvoke ("ClearStimulBind");
		}
		// Jumps deferred by _jumpOnGround fire on the first grounded frame and are still gated by
		// IsDifficultAllow.
		if (jumpWhenOnGround && charAvatar.isGroundRiched) 
		{
			_jump ();
			jumpWhenOnGround = false;
		}
		rndActionTime += Time.deltaTime;
		if (rndActionTime >= rndActionDelay) 
		{
			rndActionTime = 0;
			rndActionDelay = Random.Range (1.5f +1.5f*(1-mood), 4f*(1-mood)+3);
			// Random jumps skip the IsDifficultAllow gate.
			charAvatar.JumpAction ();
		}
		// Reacts once to each newly gained ability rather than every frame.
		if (!isHaveAbility && charAvatar.myAbility != null) 
		{
			isHaveAbility = true;
			ReceiveAbilitiesStimul ();
		}
		if (isHaveAbility && charAvatar.myAbility == null) 
		{
			isHaveAbility = false;
		}
	}


	bool IsDifficultAllow()
	{
		int bias = 3;
		// At maximum difficulty the bot always acts, and shootChance rises to 0.5 for the rest of
		// its life.
		if (difficultLvl >= maxDifficult) {
			shootChance = 0.5f;
			return true;
		}
		 
		if (Singleton<PhotonController>.Instance.myAvatar.transform.position.x - transform.position.x > 15) {
			return true;
		}

		// The integer Random.Range excludes its upper bound. For difficulty 0, place 1 never
		// passes (0..3 > 3), while other places pass 1 time in 5. For difficulty 1 at place 1 it
		// is 2 in 6.
		if (charAvatar.place == 4) {
			return Random.Range (0, 5) != 0;
		} else if (charAvatar.place == 1) {
			return Random.Range (0, (2 * difficultLvl) + 1 + bias) > bias;
		} else {
			return Random.Range (0, (2 * difficultLvl) + 2 + bias) > bias;
		}
	}

	void _jump()
	{
		if (IsDifficultAllow ()) {
			charAvatar.JumpAction ();
		}
	}

	void _jumpOnGround()
	{
		jumpWhenOnGround = true;
	}

	void _shoot()
	{
			// A failed roll retries every 2 s while alive. A passed roll always consumes the
			// ability, even when the difficulty gate blocks using it.
			if (charAvatar.characterState != CharAvatar.CharacterState.DIE && Random.Range (0f, 1f) <= shootChance) {
				if (charAvatar.myAbility != null) {
					if(IsDifficultAllow ())
					charAvatar.myAbility.MakeAction ();
				charAvatar.myAbility = null;
				}
			} else if (charAvatar.characterState != CharAvatar.CharacterState.DIE)
				Invoke ("_shoot", 2);	
		
	}

	void ClearStimulBind()
	{
		jumpBinded =  CharBot.Stimuls.STIMUL_NONE;
	}

	//Stimuls
	public void ReceiveFallStimul()
	{
		if (jumpBinded != CharBot.Stimuls.STIMUL_NONE)
			return;
		jumpBinded = CharBot.Stimuls.STIMUL_FALL;
		CancelInvoke ("ClearStimulBind");
		Invoke ("ClearStimulBind", 0.5f);
		// The first jump comes within 0.5 s. A 30% chance adds a follow-up 0.35 or 0.5 s after it,
		// and another 30% chance adds a jump at 1.5 s.
		float jumpTimeOffset = Random.Range(0,0.5f); 
		Invoke ("_jump", jumpTimeOffset);
		if (Random.Range (0f, 1f) <= 0.3f)
			Invoke ("_jump", jumpTimeOffset+(Random.Range(0,2)==0?0.35f:0.5f));
		if (Random.Range (0f, 1f) <= 0.3f)
			Invoke ("_jump", 1.5f);
	}

	public void ReceiveObstacleStimul(BotStimulator stimulator, float dst)
	{
		// An obstacle can override a platform binding but not a fall binding.
		if ((jumpBinded != CharBot.Stimuls.STIMUL_NONE)
		   && (jumpBinded != CharBot.Stimuls.STIMUL_PLATFORM))
			return;
		jumpBinded = CharBot.Stimuls.STIMUL_OBSTACLE;
		CancelInvoke ("ClearStimulBind");
		Invoke ("ClearStimulBind", 0.5f);
		if (stimulator == stimulHolder.topStimulator)
		{
			
		}
		else if (stimulator == stimulHolder.centerStimulator)
		{
			// Obstacles nearer than 0.85 get an immediate jump, and farther ones a jump after 0.25
			// to 0.3 s.
			Invoke ("_jump", dst < 0.85f ? 0f : Random.Range (0.25f, 0.3f));
			if (Random.Range (0f, 1f) <= 0.3f)
				Invoke ("_jump", Random.Range(0,2)==0? 0.75f:1.25f);
		}
		else if (stimulator == stimulHolder.bottomStimulator)
		{
			Invoke ("_jumpOnGround", 0f);
			if (Random.Range (0f, 1f) <= 0.3f)
				Invoke ("_jumpOnGround", Random.Range(0,2)==0? 0.35f:0.5f);
		}
	}

	public void ReceiveEnemyStimul(BotStimulator stimulator)
	{
		if (jumpBinded != CharBot.Stimuls.STIMUL_NONE)
			return;
		// Enemy stimuli never set jumpBinded.
		if (stimulator == stimulHolder.topStimulator)
		{
			Invoke ("_jump", 0f);
			if (Random.Range (0f, 1f) <= 0.3f)
				Invoke ("_jump", 0.35f);
			Invoke ("_shoot", 0.5f);
		}
		else if (stimulator == stimulHolder.centerStimulator)
		{	
			_shoot();
		}
		else if (stimulator == stimulHolder.bottomStimulator)
		{
		}
	}

	public void ReceivePlatformStimul(BotStimulator stimulator, Transform hitPlatform)
	{
		if(jumpBinded == CharBot.Stimuls.STIMUL_OBSTACLE)
			return;
		
		// The same platform is handled only once, until another platform is hit or the bot dies.
		if (hitPlatform == cachedHitPlatform)
			return;
		cachedHitPlatform = hitPlatform; 
		jumpBinded = CharBot.Stimuls.STIMUL_PLATFORM;
		CancelInvoke ("ClearStimulBind");
		Invoke ("ClearStimulBind", 0.5f);
		if (stimulator == stimulHolder.topStimulator)
		{
			ReceiveJumpOnPlatformStimul (hitPlatform, "_jump");
		}else if (stimulator == stimulHolder.centerStimulator)
		{
			ReceiveJumpOnPlatformStimul (hitPlatform, "_jumpOnGround");

		}
		else if (stimulator == stimulHolder.bottomStimulator)
		{
		}
	}

	public void ReceiveJumpOnPlatformStimul(Transform tr, string jumpFunctionName)
	{
		// The Platform component may sit on the hit transform or on its parent. If neither has
		// one, nothing is scheduled.
		Platform cachedPlatform = tr.GetComponent<Platform> ();
		if (cachedPlatform == null && tr.parent != null)
				cachedPlatform = tr.parent.GetComponent<Platform> ();
		if (cachedPlatform!=null) 
		{
			// Moving platforms and jumpers get an immediate gated jump, ignoring jumpFunctionName,
			// and fall blocks get none.
			MovePlatform movePlatform = cachedPlatform.GetComponent<MovePlatform> ();
			if (movePlatform != null) 
			{
				_jump ();
				return;
			}

			FallBlock fallBlock = cachedPlatform.GetComponent<FallBlock> ();
			if (fallBlock != null) 
			{
				return;
			}

			Jumper jumper = cachedPlatform.GetComponent<Jumper> ();
			if (jumper != null) 
			{
				_jump ();
				return;
			}
		
			Invoke (jumpFunctionName, 0f);
			if (Random.Range (0f, 1f) <= 0.15f)
				Invoke (jumpFunctionName, 0.35f);
			return;
		}
	}

	public void ReceiveAbilitiesStimul()
	{
		// _shoot keeps retrying until its roll passes or the character dies.
		_shoot ();
	}
}
