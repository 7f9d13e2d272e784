/*
 * Base hazard that kills characters on contact. Spawn shows or hides the obstacle from seeded
 * noise shifted by its x position, so clients that share the seed get the same layout.
 * TryToHitObstacle only accepts colliders that belong to a local or bot character, creates an
 * audio source on first use, and then calls HitObstacle. HitObstacle asks the avatar to die; if it
 * did, it plays the hit sound and records the death under the obstacle name.
 */
using UnityEngine;

public class Obstacles : EnvObject
{
    [SerializeField]
    protected string obstacleName;
    AudioSource audioSource;
    [SerializeField]
    protected CharAvatar.DeathType _deathType = CharAvatar.DeathType.JUMP_DEATH;
    [SerializeField]
    public bool useHitSound = true;

    public CharAvatar.DeathType deathType
    {
        get
        {
            return _deathType;
        }
    }

    public string ObstacleName
    {
        get
        {
            return obstacleName;
        }
    }

    public override void Spawn(int seed)
    {
        // The truncated x makes obstacles that share a seed decide independently; for example,
        // seed 100 at x 12.7 becomes 112.
        seed += (int)transform.position.x;

        // The obstacle stays active when spawnChance is at least the noise value for this seed.
        if (spawnChance >= PseodoRandom.NoiseX01(seed, PseodoRandom.SeedID.SEED_OBSTACLE))
        {
            gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

	public virtual void HitObstacle(CharAvatar chartAvatar)
    {
        if (chartAvatar.DieAction(deathType))
        {
            PlayHitSound(chartAvatar.isLocalPlayer);
            // An empty obstacleName falls back to the name of the death type enum.
            chartAvatar.charStatistic.AddDeathByAbility(obstacleName.Length == 0 ? deathType.ToString() : obstacleName);
        }
    }

    public virtual void PlayHitSound(bool isLocalPlayer)
    {
        Singleton<SoundController>.Instance.SetHitAudioBy(audioSource, obstacleName, isLocalPlayer);
    }

    public void TryToHitObstacle(Collider2D collider2D)
    {
        CharSuppColliderData collData = collider2D.GetComponent<CharSuppColliderData>();
        if (collData != null)
        {
            // Remote avatars are skipped here, so only the local player and bots are hit on this
            // client.
            if (collData.myCharAvatar.isLocalPlayer || collData.myCharAvatar.isBot)
            {
                // The audio source is created once, on the first qualifying hit, and reused after
                // that.
                if (useHitSound && audioSource == null)
                {
                    audioSource = Singleton<SoundController>.Instance.CreateSceneAudio(gameObject);
                    audioSource.outputAudioMixerGroup = Singleton<SoundController>.Instance.GetObstacleSoundMixer();
                }
                HitObstacle(collData.myCharAvatar);
            }
        }
    }
}
