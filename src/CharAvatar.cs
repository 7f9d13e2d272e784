/*
 * Drives one networked runner character in a Photon room. Local input or bot logic calls the
 * public action methods (jump, slide, die, resurrect, finish), and most of them route through
 * SetChallengeState into StateCheking, the switch that changes characterState and fires the
 * matching animation, shader, sound and physics changes. On the machine that controls the avatar
 * (the local player or a bot), each requested transition is first sent to the others as a buffered
 * SendChangingState RPC and then applied; remote copies apply it only when that RPC arrives.
 * Update and FixedUpdate advance shared timers: the curve-driven jump, the death-to-resurrect
 * countdown, the immortality window, the jump retry window and fall detection. Awake finds the
 * animator, mesh, rigidbody, panel and photonID that every other method relies on, and once
 * StateCheking has entered FINISH it ignores every later state.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Derives from Photon.MonoBehaviour to get photonView, which supplies the RPCs, the owner, the
/// instantiation data and ownership transfer used throughout.
/// </summary>
public class CharAvatar : Photon.MonoBehaviour
{
    /// <summary>
    /// START does not stay set: receivers that are still in IDLE revert to IDLE, while the
    /// controlling machine moves straight on to RUN. END_RESURECT does not stay either, because
    /// StateCheking replaces it with RUN or with the state before it.
    /// </summary>
    public enum CharacterState
    {
        NONE,
        IDLE,
        RUN,
        JUMP,
        SLIDE,
        DIE,
        RESURECT,
        END_RESURECT,
        FINISH,
        START
    }

    /// <summary>
    /// Travels through RPCs as the int 'additional'. FALL_DEATH and WALL_DEATH kill even a shielded
    /// or resurrecting runner and freeze the body. NONE and JUMP_DEATH kill only when IsCanBeShotAt
    /// allows it.
    /// </summary>
    public enum DeathType
    {
        NONE,
        JUMP_DEATH,
        FALL_DEATH,
        WALL_DEATH
    }

    public float speed = 6.0f;

    [System.NonSerialized]
    public SkinnedMeshRenderer mySkinMeshRenderer;
    protected Animator myAnimator;

    /// <summary>
    /// Seconds spent in DIE before Update calls ResurectAction. A fall area's extra delay is added
    /// on top by starting lastStateDuration below zero.
    /// </summary>
    [SerializeField]
    protected float diePeriod = 1.0f;
    public bool isBot = false;

    public float     subSpeed;
    public float     lianashift = -0.7f;
    public float     lianaXshift = 0.1f;

    [SerializeField]
    Sprite icon;

    /// <summary>
    /// Race position assigned from outside. SetForceFinishAction copies it into finishPlace, while
    /// the normal FINISH path asks the level for a place instead.
    /// </summary>
    [System.NonSerialized]
    public int  place = 0;

    #region statistic fields
    public CharStatistic charStatistic;
    #endregion

    #region soul fields
    public SoulResurect soulResurect;

    /// <summary>
    /// Stored as IntEnc and read as ints through Souls and Gemss. soulsMorphFill grows together
    /// with souls, but ClearSouls leaves it unchanged.
    /// </summary>
    protected IntEnc    souls = IntEnc.IntEncZero;
    protected IntEnc    gems = IntEnc.IntEncZero;
    public IntEnc       soulsMorphFill = IntEnc.IntEncZero;
    #endregion

    #region properties
    /// <summary>
    /// it is unique from all player on same photon server index
    /// </summary>
    /// <value>Unic index of player on same photon server</value>
    public int photonID {get; protected set;}

    /// <summary>
    /// true if it is point to instance of game object. that it is controlled by thid mashine
    /// </summary>
    public bool isLocalPlayer { get { return PhotonNetwork.player.ID == photonID; } }
    public int Souls { get { return (int)souls; } }
    public int Gemss { get { return (int)gems; } }
    public Sprite Icon { get{ return icon; } }
    /// <summary>
    /// Awake sets this to -1, so isFinished stays false until a finish assigns a place of 1 or
    /// more. Panels receive finishPlace - 1 as a zero-based index.
    /// </summary>
    public int finishPlace {get; protected set;}
    public bool isFinished { get { return finishPlace > 0; } }

    public int SoulsMorphFill { get { return (int)soulsMorphFill; } }
    #endregion

    /// <summary>
    /// Backing field for lastFallDownArea. Assigning through the property instead also broadcasts
    /// the respawn point.
    /// </summary>
    FallDownArea _lastFallDownArea;
    /// <summary>
    /// Where RESURECT moves the body. It is filled by ReciveSyncRespawnPos, or by the death
    /// position when no fall area is set. Vector3.zero means the body keeps its current position.
    /// </summary>
    protected Vector3 syncRespawnPos;

    /// <summary>
    /// Cleared when a jump starts or a fall is detected, and set again by SetGroundRiched.
    /// JumpAction resets jumpCount only while this is true.
    /// </summary>
    public bool isGroundRiched {get; protected set;}
    [System.NonSerialized]
    public bool isOnLiana = false;

    [System.NonSerialized]
    public bool isClimb = false;
    [System.NonSerialized]
    public bool isFlying = false;

    [System.NonSerialized]
    public Ability myAbility;

    #region Jump fields
    [SerializeField]
    float jumpDuration = 0.15f;
    [SerializeField]
    float jumpHeight = 1.5f;
    [SerializeField]
    float secondJumpHeight = 1.5f;
    /// <summary>
    /// Chosen by MakeJump from the first-jump or second-jump settings, then read by Update on every
    /// frame of the jump.
    /// </summary>
    float currJumpHeight = 1.5f;

    [SerializeField]
    AnimationCurve jumpCurve;
    [SerializeField]
    AnimationCurve secondJumpCurve;
    /// <summary>
    /// Curve paired with currJumpHeight; it is evaluated from 0 to 1 over jumpDuration.
    /// </summary>
    AnimationCurve curentJumpCurve;
    #endregion

    // time
    public float lastStateDuration {get; protected set;}
    /// <summary>
    /// Seconds since MakeJump. Any value above jumpDuration, such as this int.MaxValue start value,
    /// means no jump curve is being applied.
    /// </summary>
    float jumpTime = int.MaxValue;

    /// <summary>
    /// Y position at the start of the jump. The curve offset is added to this fixed base, so the
    /// height does not build up from frame to frame.
    /// </summary>
    float jumpBase;
    [System.NonSerialized]
    public bool isFallDown;

    /// <summary>
    /// Counter for FixedUpdate's fall detection, measured in fixed-step seconds.
    /// </summary>
    float fallingTime = 0;

    /// <summary>
    /// FixedUpdate raises any lower vertical velocity to this value; with -4 the body is held to 4
    /// units per second downward at each fixed step.
    /// </summary>
    [SerializeField]
    float maxFallSpeed = -4;

    #region immortal (resurect) by Souls
    /// <summary>
    /// Length of the immortality window after a resurrection or a portal show. Update divides by it
    /// to get a 0–1 progress value, so a zero value would make that progress NaN or infinite.
    /// </summary>
    [SerializeField]
    float immortalInterval;

    public float immortalPeriod {get; protected set;}
    public bool isResurecting {get; protected set;}
    #endregion

    public bool isStartRun {get; protected set;}

    /// <summary>
    /// Each event passes the avatar's photonID. onJumpStartEvent fires only for first jumps,
    /// onJumpEndEvent when the jump curve completes, and onResurectEvent on entering RESURECT.
    /// </summary>
    public delegate void OnCharacterEvent(int photonID);
    public OnCharacterEvent onJumpStartEvent;
    public OnCharacterEvent onJumpEndEvent;
    public OnCharacterEvent onResurectEvent;

    public PhotonLobbyData photonLobbyData;

    /// <summary>
    /// Holds the realtimeSinceStartup stamp taken in BeginRunAction until a finish subtracts it;
    /// after that it holds the elapsed race time. Example: start 100.0 and finish 163.5 give 63.5
    /// seconds.
    /// </summary>
    float levelTime;

    #region component fields
    // components
    public Rigidbody2D myRigitBody2D {get; protected set;}
    public CharPanel charPanel {get; protected set;}
    public CharMesh charMesh {get; protected set;}

    public DeathType lastDeathType {get; protected set;}
    public RagDoll ragDoll {get; protected set;}
    #endregion

    #region state fields
    [SerializeField]
    protected CharacterState _characterState;
    public CharacterState prevState {get; protected set;}
    public CharacterState characterState {
        get {
            return _characterState;
        }
        protected set {
            _characterState = value;
        }
    }
    #endregion

    #region jump fields
    /// <summary>
    /// Rigidbody gravity captured in Awake. Jumps set gravity to 0, and this value is restored when
    /// the curve ends or climbing starts.
    /// </summary>
    public float baseGravityScale {get; protected set;}   

    /// <summary>
    /// 0 on the ground or while running, 1 after the first jump and 2 after the second.
    /// DisAllowJump sets int.MaxValue to block further air jumps.
    /// </summary>
    int jumpCount = 0;
    public int JumpCount { get{ return jumpCount; } }

    /// <summary>
    /// -1 when inactive. Otherwise it counts seconds since a blocked jump press, and Update keeps
    /// retrying JumpAction until it passes 0.2.
    /// </summary>
    float jumpRetry = -1;

    #endregion

    #region movement fields
    /// <summary>
    /// Position synchronizer on the same GameObject. The Enable, Disable and Force wrappers and the
    /// isYSync switch in Update all go through it.
    /// </summary>
    SyncAbstract posSync;
    /// <summary>
    /// Public flag set from outside. FixedUpdate runs fall detection only while it is true.
    /// </summary>
    [System.NonSerialized]
    public bool _isFallFromPlatform = false;
    public bool isFallFromPlatform {
        get {
            return _isFallFromPlatform;
        } set {
            _isFallFromPlatform = value;
        }
    }
    #endregion

    #region audio fields
    public AudioSource audioSource {get; protected set;}
    public AudioSource audioFxSource {get; protected set;}

    [SerializeField]
    SoundController.AudioGroupType audioAvaGroupType;

    [HideInInspector]
    public SoundController.AvaAudioGroup avaAudioGroup;

    #endregion

    /// <summary>
    /// Makes ShowEndFromPortal one-shot, so the portal timer and BeginRunAction cannot both start
    /// an immortality window. It also decides whether the panel is shown while idle.
    /// </summary>
    bool isShowEnded = false;

    #region visual fields
    /// <summary>
    /// if true char will be starting as soul on scene loading
    /// false will cause run without ressurection
    /// </summary>
    [System.NonSerialized]
    public bool startAsSoul = true;
    #endregion

    void Awake()
    {
        // Two sources: audioSource carries the jump, run and climb sounds, and audioFxSource the
        // death sound.
        this.audioSource = Singleton<SoundController>.Instance.CreateSceneAudio(this.gameObject);
        this.audioFxSource = Singleton<SoundController>.Instance.CreateSceneAudio(this.gameObject);
        this.avaAudioGroup = Singleton<SoundController>.Instance.GetAvaAudioGroup(audioAvaGroupType);

        // Only direct children are searched, and the first child carrying each component wins. The
        // next line dereferences myAnimator, so one direct child must have an Animator.
        foreach (Transform child in transform) 
        {
            if(myAnimator == null)
            {
                myAnimator = child.GetComponent<Animator>();
            }
            if(this.charMesh == null)
            {
                this.charMesh = child.GetComponent<CharMesh>();
            }
        }

        mySkinMeshRenderer = myAnimator.GetComponent<SkinnedMeshRenderer>();
        if(mySkinMeshRenderer == null)
        {
            mySkinMeshRenderer = myAnimator.GetComponentInChildren<SkinnedMeshRenderer>();
        }

        posSync = GetComponent<SyncAbstract>();

        // SetParent keeps the world position, so the prefab's local offset is copied back
        // afterwards to place the panel relative to the avatar.
        CharPanel charPanelPrefab = Resources.Load<CharPanel>("CharPanel");
        charPanel = Instantiate(charPanelPrefab);
        charPanel.transform.SetParent(transform);
        charPanel.transform.localPosition = charPanelPrefab.transform.localPosition;

        ragDoll = GetComponentInChildren<RagDoll>();
        myRigitBody2D = GetComponent<Rigidbody2D>();
        finishPlace = -1;
        lastStateDuration = 0;

        // Every avatar is grouped under the PhotonController object.
        transform.SetParent(Singleton<PhotonController>.Instance.transform);
        characterState = CharacterState.IDLE;

        photonID = -1;
        // Physics stays off until BeginRunAction, ShowUpFromPortal or RESURECT turns it on.
        myRigitBody2D.isKinematic = true;

        // Captured before any jump can set gravityScale to zero.
        baseGravityScale = myRigitBody2D.gravityScale;

        object[] instantiationData = photonView.instantiationData;

        // Avatars without an owner get an id offset by 1000000 plus a per-process counter.
        // Example: instantiationId 1001 with instantID at 0 gives 1000000 + 1001 + 1 = 1001002.
        if(photonView.owner == null)
        {
            photonID = 1000000 + photonView.instantiationId + (++instantID);
        }
        else
        {
            // Owned avatars take the owner's player id, unless the first instantiation value is
            // true. That marks a clone, which gets the offset id so it does not share the owner's
            // id.
            bool isCloned = instantiationData != null && instantiationData.Length > 0 ? (bool) instantiationData [0] : false;
            photonID = isCloned ? 1000000 + photonView.instantiationId : photonView.owner.ID;
        }

        // The avatar starts at x = -5000 instead of the prefab's position and keeps that position
        // until something places it.
        transform.position = new Vector3(-5000, 0, 0);

        charStatistic = new CharStatistic(0);

        // Mesh and ragdoll are scaled by the game factor, and the panel corrects its own offset
        // for the same factor.
        charMesh.transform.localScale *= Singleton<GameController>.Instance.scaleCharacterFactor;
        ragDoll.transform.localScale *= Singleton<GameController>.Instance.scaleCharacterFactor;
        charPanel.FixPosByParentScale(Singleton<GameController>.Instance.scaleCharacterFactor);

        // Registered only after photonID has its final value.
        Singleton<PhotonController>.Instance.AddPlayer(this);

        // Movement sync stays off until BeginRunAction or a RESURECT turns it on.
        DisableMovementSync();
    }

    void Start()
    {
        // Limits skinning to two bones per vertex on this avatar's mesh.
        charMesh.skinedMeshRenderer.quality = SkinQuality.Bone2;

        // Bots are recognised by a CharBot component; OnDestroy also sets isBot by hand on the
        // bots it spawns.
        isBot = GetComponent<CharBot>() != null;

        // Only the controlling machine publishes lobby data. OthersBuffered also replays it to
        // clients that join later, and the sender applies its own copy directly.
        if(this.isLocalPlayer || isBot)
        {
            // The color is packed into one int with Utils.createRGB, and SendLobbyData unpacks it
            // with Utils.ToColor.
            photonView.RPC("SendLobbyData", PhotonTargets.OthersBuffered, photonLobbyData.deviceName, photonLobbyData.userNameText, Utils.createRGB(photonLobbyData.color.r, photonLobbyData.color.g, photonLobbyData.color.b), photonLobbyData.characterID, photonLobbyData.trophy, photonLobbyData.level, photonLobbyData.skinParts);
            UsePhotonLobbyData();
        }

        // A runner that starts without the soul phase gets run shaders and a full mask right away.
        if(!startAsSoul)
        {
            Singleton<ShaderController>.Instance.SetRunShader(mySkinMeshRenderer);
            foreach (var value in charMesh.skinParts)
            {
                for(int i = 0; i < value.Value.Count; i ++)
                {
                    Singleton<ShaderController>.Instance.SetRunShader(value.Value[i]);
                }
            }

            UpdateResurectMask(1);
        }
        else
        {
            Singleton<ShaderController>.Instance.SetResurecShader(mySkinMeshRenderer);
            foreach (var value in charMesh.skinParts)
            {
                for(int i = 0; i < value.Value.Count; i ++)
                {
                    Singleton<ShaderController>.Instance.SetResurecShader(value.Value[i]);
                }
            }

            // Soul start: idle animation, with the mask computed from 0, which
            // UpdateResurectMaskOnly maps to about 0.10.
            StartIdleAction();
            UpdateResurectMaskOnly(0);
        }
    }

    /// <summary>
    /// Shared by all avatars and incremented once for each ownerless avatar, so their offset ids
    /// differ.
    /// </summary>
    static int instantID = 0;

    void OnDestroy()
    {
        // Skipped entirely when PhotonController.Instance is null.
        if(Singleton<PhotonController>.Instance != null)
        {
            Singleton<PhotonController>.Instance.RemovePlayer(this);

            // A finished avatar destroyed during GAME_PLAY is replaced by a local bot copy, so its
            // finish pose and results stay at the finish.
            if(characterState == CharacterState.FINISH && Singleton<GameController>.Instance.gameState == GameController.GameState.GAME_PLAY) // push ai
            {
                // Loads the prefab named after the player's character, or the prefab named "Bot"
                // when characterID is negative.
                var pushBot = Resources.Load<CharAvatar>("Avatar/AvatarsHolder/" + (photonLobbyData.characterID >= 0 ? Singleton<GameController>.Instance.avatarController.charAvatars[photonLobbyData.characterID].name : "Bot"));
                
                var bot = Instantiate(pushBot);
                if(bot != null)
                {
                    bot.gameObject.AddComponent<CharBot>();
                    bot.isBot = true;

                    bot.transform.position = transform.position;
                    bot.transform.localScale = transform.localScale;
                    bot.photonLobbyData = photonLobbyData;
                    bot.finishPlace = finishPlace;
                    bot.place = place;
                    bot.charStatistic = charStatistic;
                    bot.prevState = CharacterState.FINISH;
                    // Writing _characterState directly skips StateCheking, so the copy is in
                    // FINISH without a second RUN_END event or a new place lookup.
                    bot._characterState = _characterState;

                    // Makes Start give the copy run shaders instead of the soul look.
                    bot.startAsSoul = false;

                    // copy tools count
                    bot.souls = souls;
                    bot.gems = gems;

                    // update panel with new conds
                    bot.levelTime = levelTime;
                    bot.charPanel.SetInfo(ref photonLobbyData, false);
                    // Cancels any Invoke calls already scheduled on the new panel before the
                    // finish data is shown.
                    bot.charPanel.CancelInvoke();
                    bot.charPanel.transform.localScale = Vector3.one;
                    bot.charPanel.SetAlpha(1);
                    bot.charPanel.SetFinishData(photonLobbyData.trophy, Singleton<GameController>.Instance.GetTropy(bot.finishPlace), Souls, Gemss, charStatistic.totalDeath.GetValue(), charStatistic.totalKills.GetValue(), levelTime, this.isLocalPlayer, finishPlace - 1);

                    // Marks the portal show as done, so ShowEndFromPortal cannot grant the copy an
                    // immortality window, and clears any resurrect state.
                    bot.isShowEnded = true;
                    bot.isResurecting = false;
                    bot.immortalPeriod = 0;

                    Singleton<GameController>.Instance.level.SetIntoFinishPlace(bot);

                    bot.MakeRunAnim();
                }
            }
        }
    }

    /// <summary>
    /// Moves a bot's photonView to the owner of the local player's avatar. It does nothing when
    /// there is no local avatar or the avatar is not a bot.
    /// </summary>
    public void RefreshOwnership()
    {
        if(isBot && Singleton<PhotonController>.Instance.myAvatar)
        {
            photonView.TransferOwnership(Singleton<PhotonController>.Instance.myAvatar.photonView.owner);
        }
    }

    /// <summary>
    /// int.MaxValue stops any jump curve that Update is still applying.
    /// </summary>
    public void StartIdleAction()
    {
        jumpTime = int.MaxValue;
        myAnimator.SetTrigger("Idle");
    }

    /// <summary>
    /// Turns on physics and spawns the flying soul. Example: a speedFactor of 1.2 calls
    /// ShowEndFromPortal 1.7 seconds later.
    /// </summary>
    public void ShowUpFromPortal()
    {
        myRigitBody2D.isKinematic = false;

        float speedFactor = Random.Range(1f, 1.35f);

        SoulResurect.SpawnFly(this, new Vector3(-5, Random.Range(1.3f, 1.82f), 0), speedFactor);
        Invoke("ShowEndFromPortal", speedFactor + 0.5f);
    }

    /// <summary>
    /// Runs once per avatar and grants a full immortalInterval with isResurecting set.
    /// </summary>
    public void ShowEndFromPortal()
    {
        if(!isShowEnded)
        {
            isShowEnded = true;

            immortalPeriod = immortalInterval;
            isResurecting = true;
        }
    }

    void RunIdle()
    {
        myAnimator.SetTrigger("Idle");
    }

    /// <summary>
    /// Starts the race for this avatar. Update later drives the resurrect mask, and EndStartRun
    /// clears isStartRun.
    /// </summary>
    public void BeginRunAction()
    {
        EnableMovementSync();

        // START is set locally first, so StateCheking records prevState as START and skips the
        // IDLE revert. Receivers still in IDLE take that revert and call StartRunAction instead.
        characterState = CharacterState.START;

        SetChallengeState(CharacterState.START, 0);

        // Moved to RUN directly, then RunAction sends RUN so that remote copies follow.
        characterState = CharacterState.RUN;
        RunAction();
        MakeRunAnim();

        Debug.Log("start character : " + photonLobbyData.userNameText);
        isStartRun = true;

        myRigitBody2D.isKinematic = false;

        // isStartRun stays true for the synchronizer's startSyncDelay.
        Invoke("EndStartRun", posSync.startSyncDelay);

        // The soul that carried the runner is told to fly at its forced speed, then released.
        if(soulResurect != null) // disable if soul not exists
        {
            SoulFly soulFly = soulResurect.GetComponent<SoulFly>();
            if(soulFly)
                soulFly.forceSpeed = true;
        }
        // Grants the start immortality unless the portal timer already did.
        ShowEndFromPortal();

        soulResurect = null;
        
        // Start stamp; a finish later turns it into the elapsed time.
        levelTime = Time.realtimeSinceStartup;

        Singleton<GameController>.Instance.GetMainCamera().cameraZoomFactor = 1;
    }

    public void JumpAction()
    {
        // Read as (jumpCount >= 2 && !isGroundRiched) || isClimb. A blocked press opens a 0.2 s
        // retry window, so a press made just before landing still jumps.
        if(jumpCount >= 2 && !isGroundRiched || isClimb)
        {
            if(jumpRetry == -1)
            {
                jumpRetry = 0;
            }
            return;
        }
        // Any accepted attempt closes the retry window.
        jumpRetry = -1;

        if(characterState == CharacterState.IDLE || characterState == CharacterState.DIE || characterState == CharacterState.FINISH)
            return;

        if(characterState == CharacterState.RESURECT || characterState == CharacterState.JUMP || characterState == CharacterState.RUN || characterState == CharacterState.SLIDE)
        {
            // Landing resets the count here because RUN may not have arrived yet. Past the first
            // check, the count sent is therefore below 2, so DisAllowJump's int.MaxValue never
            // reaches the increment in StateCheking.
            if(isGroundRiched)
                jumpCount = 0;

            // A jump started while falling counts as the second jump. With jumpCount 0 and
            // isFallDown true, 1 is sent, StateCheking makes it 2, and MakeJump uses the
            // second-jump curve.
            SetChallengeState(CharacterState.JUMP, isFallDown ? Mathf.Max(1, jumpCount) : jumpCount) ;
        }
    }

    public void SlideAction()
    {
        // Allowed from any state except IDLE, DIE and FINISH. Entering SLIDE again retriggers the
        // animation and schedules another EndSlideAction.
        if(characterState == CharacterState.IDLE || characterState == CharacterState.DIE || characterState == CharacterState.FINISH)
            return;

        SetChallengeState(CharacterState.SLIDE, 0);
        
    }

    public void EndSlideAction()
    {
        // Called through the Invoke scheduled by SLIDE. It is ignored once the state has left
        // SLIDE, so a jump or death during the slide is not overwritten.
        if(characterState == CharacterState.SLIDE)
            RunAction();
    }

    public void RunAction()
    {
        if(characterState == CharacterState.IDLE || characterState == CharacterState.FINISH)
            return;

        // While isResurecting is set, RUN is sent without checking for DIE; otherwise a dead
        // runner stays in DIE until ResurectAction.
        if(isResurecting)
        {
            SetChallengeState(CharacterState.RUN, 0) ;
        }
        else
        {
            if(characterState == CharacterState.DIE) return;
            
            SetChallengeState(CharacterState.RUN, 0);
        }
    }
    
    [PunRPC]
    public bool HitAction(DeathType deathType, int characterID)
    {
        // Returns false when the RPC names a different photonID, without any state change.
        if(characterID != photonID) return false;

        return DieAction(deathType);
    }

    public bool DieAction(DeathType deathType)
    {
        // Returns true only when a DIE transition was requested.
        if(characterState == CharacterState.IDLE || characterState == CharacterState.FINISH)
            return false;

        bool isDed = false;
        // Fall and wall deaths ignore shields and resurrection, and can even repeat while already
        // in DIE.
        if(deathType == DeathType.FALL_DEATH || deathType == DeathType.WALL_DEATH)
        {
            isDed = true;
        }
        else
        {
            // Other death types cannot hit a dead or resurrecting runner, and otherwise need
            // IsCanBeShotAt.
            if(characterState == CharacterState.DIE || isResurecting)
                return false;

            if(IsCanBeShotAt())
                isDed = true;
        }

        if(isDed)
        {
            // Stored here for the caller; StateCheking stores it again from the RPC value on every
            // machine.
            lastDeathType = deathType;
            SetChallengeState(CharacterState.DIE, (int)deathType);
            return true;
        }
        
        return false;
    }

    public void ResurectAction()
    {
        if(characterState == CharacterState.IDLE || characterState == CharacterState.FINISH)
            return;

        // Only a runner in DIE that is not yet resurrecting moves to RESURECT; repeated calls from
        // Update are ignored after that.
        if(characterState == CharacterState.DIE && !isResurecting)
            SetChallengeState(CharacterState.RESURECT, 0);
    }

    public void EndResurectAction()
    {
        if(isResurecting) 
        {
            // Only the controlling machine clears the flag here. Remote copies clear it when the
            // END_RESURECT RPC reaches StateCheking.
            if(isLocalPlayer || isBot)
            {
                isResurecting = false;
                _setEndResurectParrams();
            }
            
            // A finished runner keeps FINISH; only the visuals are restored.
            if(characterState == CharacterState.FINISH) return;

            SetChallengeState(CharacterState.END_RESURECT, 0);
        }
    }

    /// <summary>
    /// Restores run shaders, white color, a fully visible panel and a mask of 1 on the main mesh.
    /// </summary>
    void _setEndResurectParrams()
    {
        Singleton<ShaderController>.Instance.SetRunShader(mySkinMeshRenderer);
        foreach (var value in charMesh.skinParts)
        {
            for(int i = 0; i < value.Value.Count; i ++)
            {
                Singleton<ShaderController>.Instance.SetRunShader(value.Value[i]);
            }
        }

        SetCharacterColor(Color.white);
        charPanel.SetAlpha(1);
        mySkinMeshRenderer.material.SetFloat("_Mask", 1);
    }

    public void SetFinishAction()
    {
        // Only the local player's machine tells GameController that its own race is over.
        if(characterState != CharacterState.FINISH)
        {
            SetChallengeState(CharacterState.FINISH, 0);

            if(isLocalPlayer)
                Singleton<GameController>.Instance.FinishRace();
        }
    }

    /// <summary>
    /// execute finish logic from fall actions for end game logic at all clients
    /// </summary>
    public void SetForceFinishAction()
    {
        // Sets FINISH directly on this machine, without StateCheking or an RPC. The place comes
        // from 'place', no RUN_END event is raised and CheckForGameEnd is skipped.
        if(characterState != CharacterState.FINISH)
        {
            _setEndResurectParrams();
            charPanel.gameObject.SetActive(true);

            isResurecting = false;
            immortalPeriod = 0;
            // Converts the start stamp into elapsed seconds, as the FINISH case does.
            levelTime = Time.realtimeSinceStartup - levelTime;
            characterState = CharacterState.FINISH;
            isStartRun = false;
            finishPlace = place;

            ragDoll.DisableDoll();

            if(isLocalPlayer)
                Singleton<GameController>.Instance.FinishRace();

            MakeFinishAnim();
        }
    }

    void Update()
    {
        // A finished body that drops more than 1 unit below the camera rail at its x is pinned
        // there and made kinematic.
        if(characterState == CharacterState.FINISH)
        {
            Vector3 charPos = transform.position;
            float railHieghtStartedFromX = Singleton<GameController>.Instance.GetMainCamera().GetCameraRailY(charPos.x);
            if(charPos.y < railHieghtStartedFromX - 1.0f) // falling from first platform
            {
                charPos.y = railHieghtStartedFromX - 1.0f;
                myRigitBody2D.isKinematic = true;
                transform.position = charPos;
            }
        }

        // Retries a blocked jump on every frame until 0.2 s have passed since the first blocked
        // press.
        if(jumpRetry >= 0)
        {
            jumpRetry += Time.deltaTime;
            if(jumpRetry > 0.2f)
                jumpRetry = -1;
            else
                JumpAction();
        }

        // Counts down and stops at zero, so SetImmortalPeriod always adds to a non-negative value.
        immortalPeriod -= Time.deltaTime;
        if(immortalPeriod < 0)
        {
            immortalPeriod = 0;
        }

        if(Singleton<GameController>.Instance.level != null)
        {
            Rect viewRect = Singleton<GameController>.Instance.level.playerViewRect;
            // Remote human avatars outside the player's view rect on x also sync their Y; local
            // and bot avatars never do.
            posSync.isYSync = !isLocalPlayer && !isBot && (this.transform.position.x < viewRect.xMin || this.transform.position.x > viewRect.xMax);
        }

        // Climbing ends the jump curve at once and restores gravity.
        if(isClimb)
        {
            myRigitBody2D.gravityScale = baseGravityScale;
            jumpTime = jumpDuration + 1;
        }

        // Example: with jumpDuration 0.15 and 0.05 s frames, the curve is evaluated at 1/3, 2/3
        // and 1. On the last of these, gravity returns and onJumpEndEvent fires.
        if(jumpTime <= jumpDuration)
        {
            jumpTime += Time.deltaTime;

            float jumpTimeScale = jumpTime / jumpDuration;

            // The value is clamped because the last frame can push jumpTime past jumpDuration.
            if(jumpTimeScale > 1)
                jumpTimeScale = 1;

            Vector3 pos = transform.position;

            pos.y = jumpBase + currJumpHeight * curentJumpCurve.Evaluate(jumpTimeScale);

            transform.position = pos;

            if(jumpTimeScale >= 1)
            {
                myRigitBody2D.gravityScale = baseGravityScale;
                if(onJumpEndEvent != null)
                    onJumpEndEvent(photonID);
            }
        }

        if(characterState == CharacterState.DIE)
        {
            // After diePeriod the runner asks to resurrect. Because the middle threshold is
            // diePeriod - diePeriod, which is 0, the mask fades for any non-negative duration. The
            // final branch runs only while a fall-area delay keeps lastStateDuration negative.
            if(lastStateDuration >= diePeriod)
            {
                ResurectAction();
            }
            else if(lastStateDuration >= diePeriod - diePeriod)
            {
                UpdateResurectMaskOnly((diePeriod - lastStateDuration) / diePeriod);
            }
            else
            {
                UpdateResurectMaskOnly(1);
            }
        }

        if(isResurecting)
        {
            // Progress through the immortality window. Example: immortalInterval 2 and
            // immortalPeriod 1.5 give 0.25.
            float curVal = (immortalInterval - immortalPeriod) / immortalInterval;

            if(immortalPeriod <= 0)
            {
                EndResurectAction();
            }
            else
            {
                UpdateResurectMask(curVal);
            }
        }

        // Grows after the state checks, so a state entered this frame is seen with a duration of 0
        // on the next frame.
        lastStateDuration += Time.deltaTime;

        // While idle the body is fully opaque, and the panel shows only once the portal show has
        // ended.
        if(_characterState == CharacterState.IDLE)
        {
            SetAplha(1);
            if(isShowEnded)
                charPanel.SetAlpha(1);
            else
                charPanel.SetAlpha(0);
        }
    }

    public void RemovePhotonID()
    {
        // -1 is the same value Awake sets before an id is known.
        photonID = -1;
    }

    void FixedUpdate()
    {
        // Caps the downward speed before fall detection reads the velocity.
        if(myRigitBody2D.velocity.y <= maxFallSpeed)
        {
            myRigitBody2D.velocity = new Vector2(myRigitBody2D.velocity.x, maxFallSpeed);
        }

        // Fall detection runs only for a runner in RUN that is off a platform and not yet falling,
        // on a liana, flying or climbing.
        if(isFallFromPlatform && !isFallDown && characterState == CharacterState.RUN && !isOnLiana && !isFlying && !isClimb)
        {
            // Descending faster than 0.5 resets the counter, so the 10-step timeout applies only
            // while the body is nearly level. A faster descent is caught by the -3.5 speed check
            // instead.
            if(fallingTime != 0 && myRigitBody2D.velocity.y < -0.5f)
            {
                fallingTime = 0;
            }

            fallingTime += Time.fixedDeltaTime;
            // At Unity's usual 0.02 s fixed step, 10 steps are 0.2 s.
            if(fallingTime >= Time.fixedDeltaTime * 10 || myRigitBody2D.velocity.y < -3.5f)
            {
                MakeFallAnim();
                isFallDown = true;     
                isGroundRiched = false;  
            }
        }
    }

    /// <summary>
    /// Maps resurrect progress (0–1) to alpha and mask. Below 0.1 alpha is 0.5, up to 0.9 it
    /// flickers, and after that it rises by 0.1 per frame to 1.
    /// </summary>
    void UpdateResurectMask(float period)
    {
        // Oscillates between -1 and 1, with a period of about 0.33 s (2π / 19).
        float sinFlicker = Mathf.Cos(lastStateDuration * 19);

        Color newColor = mySkinMeshRenderer.material.color;
        if(period < 0.1f)
            newColor.a = 0.5f;
        else if(period < 0.9f)
            newColor.a = Mathf.Lerp(newColor.a, 0.35f + 0.5f * sinFlicker, 0.2f);
        else
        {
            newColor.a += 0.1f;
            if(newColor.a > 1) newColor.a = 1;
        }

        // Example: a progress of 0.2 gives a mask of 0.6, and any progress of 0.4 or more gives a
        // full mask of 1.
        float visualResurect = Mathf.Clamp01(period * 2.0f + 0.2f);

        SetCharacterColor(newColor);
        // The panel never shows more than the body, or more than the mask.
        charPanel.SetAlpha(Mathf.Min(newColor.a, visualResurect));

        mySkinMeshRenderer.material.SetFloat("_Mask", visualResurect);

        foreach(var sp in charMesh.skinParts)
        {
            for(int i = 0; i < sp.Value.Count; i ++)
            {
                Renderer r = sp.Value[i];
                r.material.color = newColor;

                r.material.SetFloat("_Mask", visualResurect);
            }
        }
    }

    /// <summary>
    /// Sets the same alpha on the main mesh and on every skin part.
    /// </summary>
    void SetAplha(float aplha)
    {
        Color newColor = mySkinMeshRenderer.material.color;

        newColor.a = aplha;

        SetCharacterColor(newColor);

        foreach(var sp in charMesh.skinParts)
        {
            for(int i = 0; i < sp.Value.Count; i ++)
            {
                Renderer r = sp.Value[i];
                r.material.color = newColor;
            }
        }
    }

    void UpdateResurectMaskOnly(float period)
    {
        // Natural log curve. A period of 1 gives about 1.02, 0.5 gives about 0.82, and 0 gives
        // about 0.10. A period at or below -0.06 would make the log undefined.
        float visualResurect = Mathf.Log(period + 0.06f) / Mathf.PI + 1;

        mySkinMeshRenderer.material.SetFloat("_Mask", visualResurect);

        foreach(var sp in charMesh.skinParts)
        {
            for(int i = 0; i < sp.Value.Count; i ++)
            {
                Renderer r = sp.Value[i];
                r.material.SetFloat("_Mask", visualResurect);
            }
        }
    }

    [PunRPC]
    void SendChangingState(int state, int additional)
    {
        // The controlling machine has already applied the state it sent, so it ignores the echo.
        if(isLocalPlayer)
            return;
        
        StateCheking((CharacterState)state, additional);
    }

    [PunRPC]
    void SendChangingStateToOtherPlayer(int otherPlayer, int state, int additional)
    {
        // Takes effect only on the machine where the target avatar is local or a bot, because
        // SetChallengeState does nothing elsewhere.
        CharAvatar avatar = Singleton<PhotonController>.Instance.GetAvatarByPhotonID(otherPlayer);
        if(avatar != null)
            avatar.SetChallengeState((CharacterState)state, additional);
    }

    void SetChallengeState(CharacterState state, int additional)
    {
        // Remote copies cannot change their own state here; they wait for the RPC. Outgoing
        // commands are flushed immediately, so others see the change without waiting for the next
        // send tick.
        if(isLocalPlayer || isBot)
        {
            photonView.RPC("SendChangingState", PhotonTargets.OthersBuffered, (int)state, additional);
            PhotonNetwork.SendOutgoingCommands();

            StateCheking(state, additional);
        }
    }

    void StateCheking(CharacterState nextCharacterState, int additional)
    {
        // FINISH is final for this method: every later state is dropped.
        if(characterState == CharacterState.FINISH)
        {
            return;
        }

        // The duration timer restarts for each new state; the DIE case may then push it below
        // zero.
        lastStateDuration = 0;
        prevState = characterState;

        characterState = nextCharacterState;
        switch (characterState) 
        {
            case CharacterState.IDLE:
                {
                    myAnimator.SetTrigger("Idle");
                }
                break;
            case CharacterState.RUN:
                {
                    // Any RUN clears the air-jump count.
                    jumpCount = 0;
                    MakeRunAnim();
                }
                break;
            case CharacterState.JUMP:
                {
                    // The sender's count plus one. Values above 2 change the state to JUMP but
                    // perform no jump.
                    jumpCount = additional;
                    jumpCount ++;

                    if(jumpCount <= 2)
                    {
                        isGroundRiched = false;
                        MakeJump();
                    }
                }
                break;
            case CharacterState.SLIDE:
                {
                    AnimatorStateInfo asi;

                    if(prevState == CharacterState.SLIDE) // restart for soul death
                    {
                        myAnimator.SetTrigger("Slide");
                    }
                    else
                    {
                        myAnimator.SetTrigger("Slide");
                    }

                    // The end of the slide is scheduled for the length of the animator's next
                    // state on layer 0.
                    asi = myAnimator.GetNextAnimatorStateInfo(0);
                    
                    Invoke("EndSlideAction", asi.length);
                }
                break;
            case CharacterState.DIE:
                {
                    // Remote copies stop syncing so the ragdoll is not pulled along.
                    DisableMovementSync();

                    // finish resurecting
                    isResurecting = false;

                    myRigitBody2D.constraints = RigidbodyConstraints2D.FreezeRotation;

                    lastDeathType = (DeathType)additional;

                    isStartRun = false;
                    // Repeated DIE states, such as a fall after a hit, count as a single death.
                    if(prevState != CharacterState.DIE)
                    {
                        charStatistic.totalDeath ++;
                    }

                    MakeDieAnim();
  
                    charPanel.gameObject.SetActive(false);

                    HideAbility();

                    Rect viewRect = Singleton<GameController>.Instance.level.playerViewRect; 
                    float newPosX = transform.position.x;
                    // On screen means x lies from the view rect's left edge to 10 units past its
                    // right edge.
                    bool visualOnScreen = newPosX >= viewRect.xMin && newPosX < viewRect.xMax + 10;
                    // Without a fall area the runner respawns where it died; otherwise the
                    // position broadcast by SetLastFallDownArea is kept.
                    if(lastFallDownArea == null)
                    {
                        syncRespawnPos = transform.position;
                    }

                    Singleton<ShaderController>.Instance.SetResurecShader(mySkinMeshRenderer);
                    foreach (var value in charMesh.skinParts)
                    {
                        for(int i = 0; i < value.Value.Count; i ++)
                        {
                            Singleton<ShaderController>.Instance.SetResurecShader(value.Value[i]);
                        }
                    }

                    if(visualOnScreen)
                    {
                        // The soul takes as long to return as the death lasts. Example: diePeriod
                        // 1 and a 0.5 area delay give 1.5 s.
                        float respawnDelay = diePeriod + (lastFallDownArea ? lastFallDownArea.AdditionalDeathDelay : 0);
                        SoulResurect.Spawn(this, syncRespawnPos, respawnDelay);
                        SetAplha(1);
                    }
                    else
                    {
                        // Off screen the body becomes invisible and no soul is spawned.
                        SetAplha(0);
                    }

                    if(isLocalPlayer)
                        Singleton<MTaskController>.Instance.AddMData(new MParameter(MTask.MParram.doDies, 1));

                    // Typed hits throw the ragdoll forward; falls and wall deaths freeze the
                    // rigidbody first.
                    switch (lastDeathType) 
                    {
                        case DeathType.NONE:
                        case DeathType.JUMP_DEATH:
                            {
                                if(visualOnScreen)
                                {
                                    ragDoll.EnableDoll(new Vector2(1, myRigitBody2D.velocity.y + 1));
                                }
                            }
                            break;
                        case DeathType.FALL_DEATH:
                        case DeathType.WALL_DEATH:
                            {
                                myRigitBody2D.isKinematic = true;
                                if(visualOnScreen)
                                {
                                    ragDoll.EnableDoll(lastDeathType == DeathType.WALL_DEATH ? new Vector2(0, myRigitBody2D.velocity.y - 0.2f) : new Vector2(0, 0));
                                }

                                if(lastFallDownArea != null)
                                {
                                    // Starting below zero delays resurrection. With diePeriod 1
                                    // and a delay of 0.5, Update resurrects after 1.5 s, in step
                                    // with the soul.
                                    lastStateDuration -= lastFallDownArea.AdditionalDeathDelay;
                                }
                            }
                            break;
                        default:
                            break;
                    }

                    // The local player always hears its death; remote avatars play the sound only
                    // for a typed death.
                    if(isLocalPlayer)
                    {
                        Singleton<SoundController>.Instance.SetDieAudioBy(audioFxSource, avaAudioGroup, isLocalPlayer);
                    }
                    else if(lastDeathType != DeathType.NONE)
                        Singleton<SoundController>.Instance.SetDieAudioBy(audioFxSource, avaAudioGroup, false);
                }
                break;
            case CharacterState.RESURECT:
                {
                    ShowAbility();

                    charPanel.gameObject.SetActive(true);

                    ragDoll.DisableDoll();
                    transform.rotation = Quaternion.identity;
                    // The ragdoll is turned off and the body is made upright and still before it
                    // is moved to the respawn point.
                    myRigitBody2D.isKinematic = false;

                    myRigitBody2D.constraints = RigidbodyConstraints2D.FreezeRotation;

                    myRigitBody2D.velocity = Vector2.zero;

                    // Zero means no stored point, so the current position is kept.
                    if(syncRespawnPos != Vector3.zero)
                    {
                        transform.position = new Vector3(syncRespawnPos.x, syncRespawnPos.y, transform.position.z);
                    }

                    // Goes through the property, so the controlling machine also broadcasts a zero
                    // respawn point.
                    lastFallDownArea = null;

                    EnableMovementSync();

                    // RUN is applied at this point, nested inside this case, before isResurecting
                    // is set. The state becomes RUN with RESURECT as prevState.
                    RunAction();

                    // Update counts this window down, updates the mask, and calls
                    // EndResurectAction when it reaches zero.
                    immortalPeriod = immortalInterval;
                    isResurecting = true;

                    isStartRun = false;

                    Singleton<ShaderController>.Instance.SetResurecShader(mySkinMeshRenderer);
                    foreach (var value in charMesh.skinParts)
                    {
                        for(int i = 0; i < value.Value.Count; i ++)
                        {
                            Singleton<ShaderController>.Instance.SetResurecShader(value.Value[i]);
                        }
                    }

                    if(onResurectEvent != null)
                        onResurectEvent(photonID);
                }
                break;
            case CharacterState.END_RESURECT:
                {
                    isResurecting = false;

                    // Still in RESURECT when it ends, the runner asks for RUN; otherwise it
                    // returns to the state it was in, for example JUMP.
                    if(prevState == CharacterState.RESURECT)
                    {
                        SetChallengeState(CharacterState.RUN, 0);
                    }
                    else
                    {
                        characterState = prevState;
                    }

                    _setEndResurectParrams();
                }
                break;
            case CharacterState.FINISH:
                {
                    // The start stamp becomes elapsed seconds.
                    levelTime = Time.realtimeSinceStartup - levelTime;

                    // Only the master client receives the RUN_END event.
                    Singleton<PhotonController>.Instance.RaiseEvent(PhotonController.EventCode.RUN_END, photonID, ReceiverGroup.MasterClient);
                    isStartRun = false;
                    finishPlace = Singleton<GameController>.Instance.level.GetAvailableFinishPlace(); 

                    CheckForGameEnd();
                    
                }
                break;
            case CharacterState.START:
                {
                    // Reached on receivers still idle: they stay IDLE and start their own run
                    // flow. The controller already set START itself, so the branch is skipped
                    // there.
                    if(prevState == CharacterState.IDLE)
                    {
                        characterState = CharacterState.IDLE; //revert
                        Singleton<GameController>.Instance.StartRunAction();
                    }
                }
                break;
            default:
                break;
        }
    }

    #region RPCs
    [PunRPC]
    void SendLobbyData(int deviceName, 
                        string userNameText, 
                        int incolor, 
                        int characterID, 
                        int  trophy, 
                        int level, 
                        int[]  parts)
    {
        // Filled in the order Start sends the values; the color arrives packed as an int.
        photonLobbyData.deviceName = deviceName;
        photonLobbyData.userNameText = userNameText;
        photonLobbyData.color = Utils.ToColor(incolor);
        photonLobbyData.characterID = characterID;
        photonLobbyData.trophy = trophy;
        photonLobbyData.level = level;
        photonLobbyData.skinParts = parts;

        UsePhotonLobbyData();
    }

    [PunRPC]
    void SpawEnv(string name, int seed, int networkCachedID, Vector2 pos,  object[] data = null)
    {
        int hasID = -1;
        // Each networkCachedID is handled once per client. Every client records it, but only the
        // master client instantiates the scene object.
        if(!EnvSyncSpawner.spawnedIDs.TryGetValue(networkCachedID, out hasID))
        {
            EnvSyncSpawner.spawnedIDs[networkCachedID] = networkCachedID;

            if(PhotonNetwork.isMasterClient)
            {
                GameObject go = PhotonNetwork.InstantiateSceneObject("Enviroment/EnviromentHolder/" + name, Vector3.zero, Quaternion.identity, 0, data);
                EnvSyncObject envSyncObject = go.GetComponent<EnvSyncObject>();
                // Only x and y come from the RPC; the prefab keeps its own z.
                envSyncObject.transform.position = new Vector3(pos.x, pos.y, envSyncObject.transform.position.z);
                envSyncObject.Spawn(seed);
            }
        }
    }

    [PunRPC]
    void SpawAbility(string abilityName)
    {
        // Only the machine that controls this avatar creates and runs the ability.
        if(isLocalPlayer || isBot)
        {
            Ability newAbility = Singleton<AbilitiesController>.Instance.GetAbilityByID(Singleton<AbilitiesController>.Instance.GetAbilityID(abilityName), photonID);
            if(newAbility != null)
            {
                newAbility.MakeAction();
            }
        }
    }

    [PunRPC]
    void AddDieToStats(int killerID, int kills, string killName)
    {
        // This avatar is passed as the victim id, and the killer is looked up by photonID.
        Ability.SendKillStats(Singleton<PhotonController>.Instance.GetAvatarByPhotonID(killerID), kills, photonID, killName);
    }

    [PunRPC]
    void ReciveSyncRespawnPos(Vector3 pos)
    {
        // Read by the DIE and RESURECT cases.
        syncRespawnPos = pos;
    }
    #endregion

    public FallDownArea lastFallDownArea
    {
        get
        {
            return _lastFallDownArea;
        }
        set
        {
            // Setting the property also broadcasts the respawn point.
            SetLastFallDownArea(value);
        }
    }

    void SetLastFallDownArea(FallDownArea fallDownArea)
    {
        _lastFallDownArea = fallDownArea;

        // The controller sends the area's respawn point for this photonID, or zero when cleared,
        // to every client.
        if(isLocalPlayer || isBot)
        {
            if(fallDownArea != null)
            {photonView.RPC("ReciveSyncRespawnPos", PhotonTargets.All, fallDownArea.GetRespawn(photonID));}
            else
            {photonView.RPC("ReciveSyncRespawnPos", PhotonTargets.All, Vector3.zero);}
        }
    }

    #region onlyAbilitiesContains
    public bool IsShielded()
    {
        // Looks only at direct children; any child with a Shield counts.
        foreach (Transform child in transform) 
        {
            Shield t = child.GetComponent<Shield>();
            if( t )
                return true;
        }

        return false;
    }

    public bool IsCanBeShotAt()
    {
        // Dead, idle, finished, resurrecting or shielded runners are not hit by typed deaths.
        return !IsShielded() && !isResurecting && characterState != CharacterState.DIE && characterState != CharacterState.IDLE && characterState != CharacterState.FINISH;
    }

    public void HideAbility()
    {
        // Applied to every direct child carrying an Ability; the DIE case hides them.
        foreach (Transform child in transform) 
        {
            Ability c = child.GetComponent<Ability>();
            if( c != null )
                c.HideAbility();
        }
    }

    public void ShowAbility()
    {
        // The counterpart used by RESURECT.
        foreach (Transform child in transform) 
        {
            Ability c = child.GetComponent<Ability>();
            if( c != null )
                c.ShowAbility();
        }
    }

    public int HandleAbilityCount<T>() where T : Ability
    {
        // Counts direct children that carry a T component.
        int counter = 0;

        foreach (Transform child in transform) 
        {
            T t = child.GetComponent<T>();
            if( t )
                counter ++;
        }

        return counter;
    }

    public T GetAbility<T>() where T : Ability
    {
        // Returns the first direct child with a T component, or null.
        foreach (Transform child in transform) 
        {
            T t = child.GetComponent<T>();
            if( t != null )
                return t;
        }

        return null;
    }

    public List<T> GetActiveAbilities<T>() where T : Ability
    {
        // Collects every direct child with a T component; the list is empty when there are none.
        List<T> abilities = new List<T>();

        foreach (Transform child in transform) 
        {
            T t = child.GetComponent<T>();
            if( t != null )
                abilities.Add(t);
        }

        return abilities;
    }
    #endregion

    #region audio fx
    #endregion

    public void SetGroundRiched()
    {
        // Repeated calls do nothing, and landing is ignored while flying.
        if(isGroundRiched || isFlying) return;

        isFallDown = false; 
        isGroundRiched = true;
        isOnLiana = false;
        // RUN resets jumpCount on machines that control the avatar.
        RunAction();  
    }

    void UsePhotonLobbyData()
    {
        // Skin data from the lobby is applied to the mesh; panel info and soul shaders are added
        // only for a soul start.
        charMesh.skinCharacterID = photonLobbyData.characterID;
        charMesh.skinedMeshRenderer.updateWhenOffscreen = false;

        if(startAsSoul)
        {
            Singleton<GameController>.Instance.SetUpPos(); // for network games camera
        }

        // Each listed skin part is loaded onto the mesh; a null list loads none.
        if(photonLobbyData.skinParts != null)
            for(int i = 0; i < photonLobbyData.skinParts.Length; i ++)
            {
                Singleton<SkinController>.Instance.LoadSkinPartOnCharacter(charMesh.skinCharacterID, charMesh, photonLobbyData.skinParts[i], null, SkinQuality.Bone2, false);
            }

        if(startAsSoul)
        {
            charPanel.SetInfo(ref photonLobbyData, isLocalPlayer);

            Singleton<ShaderController>.Instance.SetResurecShader(mySkinMeshRenderer);
            foreach (var value in charMesh.skinParts)
            {
                for(int i = 0; i < value.Value.Count; i ++)
                {
                    Singleton<ShaderController>.Instance.SetResurecShader(value.Value[i]);
                }
            }
        }
    }

    public void SetCharacterColor(Color color)
    {
        this.mySkinMeshRenderer.material.color = color;
    }

    void CheckForGameEnd()
    {
        // Puts this avatar on a finish spot, then checks whether every registered player has
        // reached FINISH.
        Singleton<GameController>.Instance.level.SetIntoFinishPlace(this);

        // end level
        bool isEndGame = true;
        foreach (KeyValuePair<int, CharAvatar> ava in Singleton<PhotonController>.Instance.players)
        {
            if(ava.Value.characterState != CharacterState.FINISH)
            {
                isEndGame = false;
                break;
            }
        }

        if(isEndGame)
        {
        }
    }

    protected void MakeJump()
    {
        // A flying runner's first jump is promoted to the second-jump curve and animation.
        if(isFlying && jumpCount == 1) jumpCount ++;

        if(jumpCount == 1)
        {
            currJumpHeight = jumpHeight;

            curentJumpCurve = jumpCurve;

            MakeJumpAnim();

            if(onJumpStartEvent != null)
                onJumpStartEvent(photonID);
        }
        else
        {
            currJumpHeight = secondJumpHeight;

            curentJumpCurve = secondJumpCurve;

            MakeJumpAnim();
        }

        if(isLocalPlayer)
        {
            if(jumpCount == 1)
            {
                Singleton<MTaskController>.Instance.AddMData(new MParameter(MTask.MParram.jumps, 1));
            }
            else
            {
                Singleton<MTaskController>.Instance.AddMData(new MParameter(MTask.MParram.doubleJumps, 1));
            }
        }

        // Starts the curve in Update. Zero velocity and gravity let the curve alone set the height
        // from jumpBase.
        jumpTime = 0;
        myRigitBody2D.velocity = new Vector2(0,0);
        myRigitBody2D.gravityScale = 0;

        jumpBase = transform.position.y;
    }

    /// <summary>
    /// Called on second jump from liana or another sliding objects
    /// </summary>
    public void DisAllowJump()
    {
        // Any count of 2 or more blocks air jumps in JumpAction until landing resets the count to
        // 0.
        jumpCount = int.MaxValue;
    }
    public void MakeDieAnim()
    {
        // Animator triggers stay set until consumed, so stale ones are reset to keep them from
        // firing a later transition.
        myAnimator.ResetTrigger("Run");
        myAnimator.ResetTrigger("Hook");
        myAnimator.ResetTrigger("Climb");
        myAnimator.ResetTrigger("JumpUp");
        myAnimator.ResetTrigger("JumpRotation");
        myAnimator.ResetTrigger("JumpFalling");
        myAnimator.SetTrigger("RagDoll");
    }

    public void MakeJumpAnim()
    {
        // Only RUN, JUMP and FINISH animate a jump. A count of 1 plays JumpUp with jump sound 0;
        // higher counts play JumpRotation with sound 1.
        if(characterState == CharacterState.RUN || characterState == CharacterState.JUMP || characterState == CharacterState.FINISH)
        {
            myAnimator.ResetTrigger("Run");
            myAnimator.ResetTrigger("Hook");
            myAnimator.ResetTrigger("Climb");

            if(jumpCount == 1)
            {
                myAnimator.ResetTrigger("JumpRotation");
                myAnimator.SetTrigger("JumpUp");

                Singleton<SoundController>.Instance.SetJumpBy(audioSource, avaAudioGroup, 0, isLocalPlayer);
            }
            else
            {
                myAnimator.ResetTrigger("JumpUp");
                myAnimator.SetTrigger("JumpRotation");

                Singleton<SoundController>.Instance.SetJumpBy(audioSource, avaAudioGroup, 1, isLocalPlayer);
            }
        }
    }

    public void MakeJumpToRunAnim()
    {
        // Plays the roll-into-run trigger, with the same sound as a second jump.
        myAnimator.ResetTrigger("Run");
        myAnimator.ResetTrigger("Hook");
        myAnimator.ResetTrigger("Climb");
        myAnimator.ResetTrigger("JumpRotation");
        myAnimator.ResetTrigger("JumpUp");
        myAnimator.SetTrigger("JumpRotationToRun");

        Singleton<SoundController>.Instance.SetJumpBy(audioSource, avaAudioGroup, 1, isLocalPlayer);
    }

    public void MakeFallAnim()
    {
        // Climbing suppresses the falling animation.
        if(isClimb)
            return;

        if(characterState == CharacterState.RUN || characterState == CharacterState.JUMP)
        {
            myAnimator.ResetTrigger("Run");
            myAnimator.ResetTrigger("Hook");
            myAnimator.ResetTrigger("Climb");
            myAnimator.ResetTrigger("JumpUp");
            myAnimator.SetTrigger("JumpFalling");
        }
    }

    public void MakeFinishAnim()
    {
        myAnimator.ResetTrigger("Run");
        myAnimator.ResetTrigger("Hook");
        myAnimator.ResetTrigger("Climb");
        myAnimator.ResetTrigger("JumpUp");
        myAnimator.SetTrigger("Finish");
    }

    public void MakeRunAnim()
    {
        // Priority order is climb, then flying, then liana, then ground running; only RUN and JUMP
        // react.
        if(characterState == CharacterState.RUN || characterState == CharacterState.JUMP)
        {
            if(isClimb)
            {
                myAnimator.ResetTrigger("Run");
                myAnimator.ResetTrigger("Hook");
                myAnimator.ResetTrigger("JumpFalling");
                myAnimator.SetTrigger("Climb");

                Singleton<SoundController>.Instance.SetAudio(audioSource, Singleton<SoundController>.Instance.climb, isLocalPlayer);

            }else if(isFlying)
            {
                myAnimator.ResetTrigger("Run");
                myAnimator.ResetTrigger("Hook");
                myAnimator.ResetTrigger("Climb");
                myAnimator.SetTrigger("JumpFalling");
            }
            else if(isOnLiana)
            {
                myAnimator.ResetTrigger("Run");
                myAnimator.ResetTrigger("Climb");
                myAnimator.ResetTrigger("JumpFalling");
                myAnimator.SetTrigger("Hook");
            }
            else
            {
                myAnimator.ResetTrigger("Hook");
                myAnimator.ResetTrigger("Climb");
                myAnimator.ResetTrigger("JumpFalling");
                myAnimator.SetTrigger("Run");

                Singleton<SoundController>.Instance.SetOntoGroundBy(audioSource, avaAudioGroup, isLocalPlayer);
            }
        }
    }

    public void MakeNoClimbAnim()
    {
        // Acts only while layer 0 is in the state named Climb.
        if(myAnimator.GetCurrentAnimatorStateInfo(0).IsName("Climb"))
        {
            myAnimator.ResetTrigger("Climb");
            myAnimator.ResetTrigger("JumpFalling");
            myAnimator.ResetTrigger("JumpUp");
            myAnimator.SetTrigger("Run");
        }
    }

    public void MakeFinishRunAnim()
    {
            // Unlike MakeRunAnim, this sets Run whatever the current state.
            myAnimator.ResetTrigger("Hook");
            myAnimator.ResetTrigger("Climb");
            myAnimator.ResetTrigger("JumpFalling");
            myAnimator.SetTrigger("Run");
    }

    public void SetImmortalPeriod(float period)
    {
        // Adds to the remaining window. A runner still resurrecting ends the resurrect phase at
        // once, so the added time counts without the resurrect visuals.
        immortalPeriod += period;

        if(isResurecting)
        {
            EndResurectAction();
        }
    }

    public void EnableMovementSync()
    {
        posSync.EnableSync();
    }

    public void DisableMovementSync()
    {
        posSync.DisableSync();
    }

    public void ForceMovementSync(float lerp)
    {
        posSync.ForceSync(lerp);
    }

    public void AddSouls(int additional)
    {
        // Souls are not counted after FINISH.
        if (characterState == CharacterState.FINISH)
            return;

        float origSouls = additional;
        // The sound choice uses the amount before the boost. Amounts up to 5 play the coin sound;
        // larger ones play the big coin sound and also count a big soul.
        additional = BoostsForLevel.BoostCoinsXFactor(additional);
        souls += additional;
        soulsMorphFill += additional;

        if(isLocalPlayer)
        {
            if(origSouls <= 5)
            {
                Singleton<SoundController>.Instance.PlayCoinSound();
                Singleton<MTaskController>.Instance.AddMData(new MParameter(MTask.MParram.collectSoul, additional));
            }
            else
            {
                Singleton<SoundController>.Instance.PlayBonusSound(SoundController.BonusSound.BIG_COIN);
                Singleton<MTaskController>.Instance.AddMData(new MParameter(MTask.MParram.collectSoul, additional));
                Singleton<MTaskController>.Instance.AddMData(new MParameter(MTask.MParram.bigSoul, 1));
            }
        }
    }

    /// <summary>
    /// Used for buy souls from nowhere
    /// </summary>
    /// <param name="additional">Additional.</param>
    public void AddSoulsBySouls(int additional)
    {
        // Same boost and counters as AddSouls, but without sound or big-soul tracking.
        if (characterState == CharacterState.FINISH)
            return;

        additional = BoostsForLevel.BoostCoinsXFactor(additional);

        souls += additional;
        soulsMorphFill += additional;

        if(isLocalPlayer)
        {
            Singleton<MTaskController>.Instance.AddMData(new MParameter(MTask.MParram.collectSoul, additional));
        }
    }

    public void AddGems(int additional)
    {
        // Unlike souls, gems are added even after FINISH.
        gems += additional;
        
        if(isLocalPlayer)
        {
            Singleton<SoundController>.Instance.PlayBonusSound(SoundController.BonusSound.GEMS);
            Singleton<MTaskController>.Instance.AddMData(new MParameter(MTask.MParram.gems, additional));
        }
    }

    public void ClearSouls()
    {
        // Only souls reset; soulsMorphFill keeps its value.
        souls = 0;
    }

    void EndStartRun()
    {
        // Invoked startSyncDelay seconds after BeginRunAction.
        isStartRun = false;
    }

    /// <summary>
    /// World pos
    /// </summary>
    /// <returns>The center.</returns>
    public Vector3 GetCenter()
    {
        // 0.34 units above the transform's origin.
        return transform.position + new Vector3(0, 0.34f, 0);
    }

    public bool IsJumpingUp()
    {
        // True only while the jump curve is rising, which is jumpTime within jumpDuration.
        return jumpTime <= jumpDuration;
    }

    /// <summary>
    /// calls only for real player
    /// </summary>
    /// <returns></returns>
    public Vector3 GetLastSyncPos()
    {
        return posSync.GetLastSyncPos();
    }

    public object[] GetFinishArrayInfo()
    {
        // Order: photonID, souls, gems, kills, deaths, levelTime. SetFinishData takes deaths
        // before kills.
        return new object[]{photonID, Souls, Gemss, charStatistic.totalKills.GetValue(), charStatistic.totalDeath.GetValue(), levelTime};
    }

    public void SetFinishData(int souls, int gems, int death, int kills, float timeMilis)
    {
        _setEndResurectParrams();
        // Trophy comes from the current finishPlace; the panel gets finishPlace - 1 as a
        // zero-based place.
        int tropy = Singleton<GameController>.Instance.GetTropy(finishPlace);
        this.souls = souls;
        this.gems = gems;
        this.levelTime = timeMilis;

        this.finishPlace = finishPlace;

        charPanel.SetFinishData(photonLobbyData.trophy, tropy, souls, gems, death, kills, timeMilis, this.isLocalPlayer, finishPlace - 1);
    }

    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
    }
}
