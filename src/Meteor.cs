/*
 * Drives a single meteor through flight and explosion. Shoot launches it with an impulse, and
 * Update pushes it with a steady force while growing it in from zero scale. HitTheGround starts
 * the explosion phase after duration seconds, on the meteor's first collision, or on a qualifying
 * trigger hit. The explosion phase shrinks the meteor until it is destroyed. The time counter and
 * the isHitGround flag are shared by Update, HitTheGround and the collision handlers, and together
 * they decide the phase.
 */
using UnityEngine;

public class Meteor : MonoBehaviour
{
    private CharAvatar shooter;
    [SerializeField]
    private float duration = 3f;
    [SerializeField]
    private float explosionDuration = 3f;
    [SerializeField]
    public Vector2 impulce = new Vector2(10f, 0);
    [SerializeField]
    public Vector2 force = new Vector2(1f, 0);
    public Vector3 offset = new Vector3(-10f, 5f, 0);
    [SerializeField]
    private Collider2D hitCollider;
    [SerializeField]
    private Collider2D trigerCollider;
    [SerializeField]
    private ParticleSystem explosionParticles;
    [SerializeField]
    private ParticleSystem tailParticles;
    private Rigidbody2D myRigitBody2D;
    [SerializeField]
    private TrailRenderer trail;
    [SerializeField]
    private Transform meteorTransform;

    [SerializeField]
    private float disableParticleDst = 10f;
    private bool isParticleEnable = true;

    /// <summary>
    /// Incremented in OnEnable and decremented in OnDestroy, never going below zero.
    /// </summary>
    public static int meteors = 0;

    private bool isHitGround = false;
    private Vector3 baseScale;
    private float time;
    private float cacheTrailTime;
    protected AudioSource audioFX;
    protected AudioSource audioLoopFX;

    private void Awake()
    {
        myRigitBody2D = GetComponent<Rigidbody2D>();
        baseScale = meteorTransform.localScale;

        if (trail != null)
        {
            // Keep cache for animation
            cacheTrailTime = trail.time;
        }

        // With no networked players, the meteor launches itself at its current position. This
        // happens before reparenting, and relies on myRigitBody2D having been fetched above.
        if (Singleton<PhotonController>.Instance.players.Count == 0)
        {
            Shoot(null, transform.position);
        }

        transform.SetParent(Singleton<GameController>.Instance.transform);
    }

    private void OnEnable()
    {
        meteors++;
    }

    public void Shoot(CharAvatar shooter, Vector3 target)
    {
        this.shooter = shooter;
        transform.position = target;

        if (explosionParticles != null)
        {
            explosionParticles.gameObject.SetActive(false);
        }
        myRigitBody2D.isKinematic = false;
        if (hitCollider != null)
        {
            hitCollider.enabled = true;
        }
        if (trigerCollider != null)
        {
            trigerCollider.enabled = true;
        }

        time = 0;
        myRigitBody2D.AddForce(impulce, ForceMode2D.Impulse);

        isHitGround = false;
        // Starting at zero scale lets Update ease the meteor up to baseScale, so it grows in after
        // each launch.
        meteorTransform.localScale = Vector3.zero;

        if (trail != null)
        {
            trail.time = cacheTrailTime;
        }

        if (hitCollider != null)
        {
            // A null shooter counts as not local.
            bool isLocalShooter = shooter != null && shooter.isLocalPlayer;

            if (audioFX == null)
                audioFX = Singleton<SoundController>.Instance.CreateSceneAudio(this.gameObject);

            // Sets the range to twice its current value plus 10, and it compounds on every Shoot
            // call.
            audioFX.maxDistance = audioFX.maxDistance + audioFX.maxDistance + 10.0f;
            Singleton<SoundController>.Instance.SetAbilityAudioBy(audioFX, "Meteor", 0, isLocalShooter);

            if (audioLoopFX == null)
                audioLoopFX = Singleton<SoundController>.Instance.CreateSceneAudio(this.gameObject);

            // Uses audioFX's range after it was enlarged above. For example, if both start at 20,
            // audioFX becomes 50 and this becomes 20 + 50 + 10 = 80.
            audioLoopFX.maxDistance = audioLoopFX.maxDistance + audioFX.maxDistance + 10.0f;
            Singleton<SoundController>.Instance.SetAbilityAudioBy(audioLoopFX, "Meteor", 1, isLocalShooter);
        }
    }

    private void SetparticleActive(bool isActive)
    {
        // The tail object is toggled only when the requested state changes. The flag is still
        // updated when tailParticles is null.
        if (isParticleEnable != isActive)
        {
            if (isActive == true)
            {
                if (tailParticles != null)
                {
                    tailParticles.gameObject.SetActive(true);
                }
            }
            else if (tailParticles != null)
            {
                tailParticles.gameObject.SetActive(false);
            }
        }

        isParticleEnable = isActive;
    }

    private void Update()
    {
        if (Singleton<PhotonController>.Instance.players.Count != 0)
        {
            var myAvatar = Singleton<PhotonController>.Instance.myAvatar;
            // Online, a missing local avatar removes the meteor at once.
            if (myAvatar == null)
            {
                Destroy(this.gameObject);
                return;
            }
            var playerPosition = myAvatar.transform.position;

            // Tail particles stay on while the meteor is within disableParticleDst of the local
            // avatar, with the boundary distance counted as near.
            SetparticleActive(!(Vector3.Distance(playerPosition, this.transform.position) > this.disableParticleDst));
        }

        myRigitBody2D.AddForce(force);
        time += Time.deltaTime;

        // With the defaults 3 and 3, the meteor flies until time passes 3 seconds, explodes, and
        // is destroyed once time passes 6 seconds.
        if (time - duration > explosionDuration)
        {
            Destroy(gameObject);
        }
        else if (time > duration)
            HitTheGround();

        if (isHitGround == true)
        {
            float scaleX = meteorTransform.localScale.x;
            // Shrinks 30% of the remaining scale each frame, so 1 becomes 0.7, then 0.49. Only x
            // is read, and the scale is kept uniform.
            scaleX = Mathf.Lerp(scaleX, 0, 0.3f);
            meteorTransform.localScale = new Vector3(scaleX, scaleX, scaleX);

            if (trail != null)
            {
                // Trail length eases 5% per frame toward 0.1 seconds.
                trail.time = Mathf.Lerp(trail.time, 0.1f, 0.05f);
            }
        }
        else
        {
            meteorTransform.localScale = Vector3.Lerp(meteorTransform.localScale, baseScale, 0.05f);
        }
    }

    private void OnDestroy()
    {
        if (--meteors < 0)
            meteors = 0;
    }

    private void HitTheGround()
    {
        // The guard stops repeated collisions and frames from replaying the sound and state
        // change.
        if (isHitGround)
            return;

        if (audioFX == null)
            audioFX = Singleton<SoundController>.Instance.CreateSceneAudio(this.gameObject);
        Singleton<SoundController>.Instance.SetAbilityAudioBy(audioFX, "Meteor", 2, true);

        // An early hit jumps time forward to duration, so the explosion phase always lasts
        // explosionDuration. For example, a hit at 1 second sets time to 3, and destruction
        // follows about 3 seconds later.
        if (time < duration)
        {
            time = duration;
        }
        if (hitCollider != null)
        {
            hitCollider.enabled = false;
        }
        if (trigerCollider != null)
        {
            trigerCollider.enabled = false;
        }
        myRigitBody2D.isKinematic = true;

        if (explosionParticles != null)
        {
            explosionParticles.gameObject.SetActive(true);
        }

        isHitGround = true;
    }

    private void OnTriggerEnter2D(Collider2D collider2D)
    {
        if (isHitGround)
            return;

        CharSuppColliderData charSuppColliderData = collider2D.GetComponent<CharSuppColliderData>();
        // The shooter's own avatar is skipped, and with a null shooter any avatar qualifies.
        if (charSuppColliderData != null && shooter != charSuppColliderData.myCharAvatar)
        {
            // Only the local player or a bot is processed here.
            if (charSuppColliderData.myCharAvatar.isLocalPlayer || charSuppColliderData.myCharAvatar.isBot)
            {
                if (charSuppColliderData.myCharAvatar.IsCanBeShotAt())
                {
                    // The shooter's photonID is sent as the killer, or -1 when there is no
                    // shooter.
                    charSuppColliderData.myCharAvatar.photonView.RPC("AddDieToStats", PhotonTargets.All, shooter == null ? -1 : shooter.photonID, 1, "Meteor Rain");
                    charSuppColliderData.myCharAvatar.photonView.RPC("HitAction", PhotonTargets.All, CharAvatar.DeathType.NONE, charSuppColliderData.myCharAvatar.photonID);
                    HitTheGround();
                }
            }
        }
    }

    private void OnCollisionEnter2D(Collision2D coll)
    {
        if (isHitGround)
            return;

        // Any physical collision ends the flight.
        HitTheGround();

    }
}
