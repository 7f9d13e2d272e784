/*
 * Soul effect shown while a character is resurrected. It is pooled through EnvPoolHolder and kept
 * one per avatar in avatar.soulResurect. Spawn and SpawnFly reuse the avatar's current soul or
 * take a new one from the pool, Shoot it, and then set the core owner. Update runs a timeline:
 * after growUpDelay the soul moves to a bobbing point, after maxDuration it follows the target,
 * and after endDuration it stops its particles and releases the avatar link. In that last stage it
 * shrinks and returns to the pool. Awake disables it so that Update only runs once Shoot enables
 * it.
 */
using UnityEngine;
using System;

public class SoulResurect : EnvObject {

    /// <summary>
    /// Stages of the timeline: the base Update goes NONE, MOVETO, END, FADE, while SoulFly goes
    /// MOVETO, FADE, END.
    /// </summary>
    public enum PlayMode
    {
        NONE,
        MOVETO, 
        END,
        FADE
    }

    public PlayMode playMode
    {
        get;
        protected set;
    }

    protected float time; 

    [SerializeField]
    protected MeshRenderer sphere;
    [NonSerialized]
    public Vector3 resurectPos;
    protected Vector3 fromPos;
    protected CharAvatar target;

    /// <summary>
    /// Shared by all instances and loaded lazily from Resources on the first spawn.
    /// </summary>
    static SoulResurect prefab;
    static SoulResurect prefabFly;

    [SerializeField]
    protected ParticleSystem[] ps;
    [SerializeField]
    protected SoulCore soulCore;
    [SerializeField]
    protected Renderer coreRenderer;

    protected Vector3 resurectRndShift;

    [SerializeField]
    protected float growUpDelay = 0.5f;
    protected float maxDuration = 1.5f;
    protected float endDuration = 1.8f;

    [SerializeField]
    protected float hSpeed = 5f;
    [SerializeField]
    protected float hPeriod = 0.2f;
    [SerializeField]
    protected Vector3 shift = new Vector3(0, 0.5f, 0);
    [SerializeField]
    protected Vector3 folowShift = new Vector3(0, 0.35f, 0);

    void Awake()
    {
        enabled = false;
    }

    public static SoulResurect Spawn(CharAvatar avatar, Vector3 resurectPos, float duration)
    {
        if(prefab == null)
        {
            prefab = Resources.Load<SoulResurect>("Soul");
        }

        SoulResurect soul = null;

        // An existing soul of either kind is reused, so its own Shoot override runs; Unity's bool
        // conversion treats a destroyed soul as absent.
        if(avatar.soulResurect)
        {
            soul = avatar.soulResurect;
        }
        else
        {
            soul = (SoulResurect)Singleton<EnvPoolHolder>.Instance.Get(prefab) ;
            avatar.soulResurect = soul;
        }

        soul.Shoot(avatar, resurectPos, duration);

        // Set after Shoot; the SoulCore setter records the owner so the owner cannot collect its
        // own soul.
        if(soul.soulCore)
        {
            soul.soulCore.ownerID = avatar.photonID;
        }

        return soul;
    }

    public static SoulResurect SpawnFly(CharAvatar avatar, Vector3 fromPos, float duration)
    {
        if (prefabFly == null)
        {
            prefabFly = Resources.Load<SoulFly>("SoulFly");
        }

        SoulResurect soul = null;

        if (avatar.soulResurect)
        {
            soul = avatar.soulResurect;
        }
        else
        {
            soul = (SoulResurect)Singleton<EnvPoolHolder>.Instance.Get(prefabFly);
            avatar.soulResurect = soul;
        }

        soul.Shoot(avatar, fromPos, duration);

        if (soul.soulCore)
        {
            soul.soulCore.ownerID = avatar.photonID;
        }

        return soul;
    }

    public virtual void Shoot(CharAvatar avatar, Vector3 resurectPos, float duration)
    {
        // The bobbing point sits shift above resurectPos, while the transform starts at the
        // unshifted point.
        this.resurectPos = resurectPos + shift;
        this.maxDuration = duration;
        // For example, a duration of 1.5 gives END at 1.5 and FADE at 1.65.
        this.endDuration = duration + 0.15f;
        target = avatar;

        transform.position = resurectPos;
        enabled = true;

        // The random offset differs per shot, so that several souls do not overlap.
        resurectRndShift = new Vector3(UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.2f, 0.2f), 0f);

        Refresh();       
        SetColor(avatar);

        // Runs one step at once, adding this frame's deltaTime.
        Update();
    }

    protected void SetColor(CharAvatar avatar)
    {
        foreach ( var p in ps)
        {
            p.startColor = avatar.photonLobbyData.color;
            p.GetComponent<ParticleSystemRenderer>().material.color = avatar.photonLobbyData.color;
        }

        if ( coreRenderer != null )
        {
            coreRenderer.material.color = avatar.photonLobbyData.color;
        }
    }

    protected void Refresh()
    {
        time = 0;
        playMode = PlayMode.NONE;

        // Restarts every child that has an SC_Duration.
        foreach (Transform child in transform)
        {
            SC_Duration dur = child.GetComponent<SC_Duration>();
            if (dur != null)
            {
                dur.Activate();
            }

        }
        foreach ( var p in ps)
        {
            p.Play();
        }
    }

    void Update()
    {
        time += Time.deltaTime;

        // Checks run from the latest stage first, so a large time jump goes straight to the latest
        // stage that applies.
        if (time >= endDuration && playMode != PlayMode.FADE)
        {
            playMode = PlayMode.FADE;

            foreach(var p in ps)
            {
                p.Stop();
            }

            // Clears the link only if the avatar still points at this soul.
            if(target && target.soulResurect == this)
            {
                target.soulResurect = null;
            }
        }
        else if (time >= maxDuration && playMode != PlayMode.END && playMode != PlayMode.FADE)
        {
            playMode = PlayMode.END;
        }
        else if (time >= growUpDelay && playMode == PlayMode.NONE)
        {
            playMode = PlayMode.MOVETO;

            if(target)
            {
                // Snaps to the target, offset by (0.1, 0.5), when MOVETO begins.
                transform.position = target.transform.position + new Vector3(0.1f, 0.5f, 0);
            }
        }

        switch (playMode)
        {
            case PlayMode.NONE:
                break;
            case PlayMode.MOVETO:
                
                Vector3 resPos = resurectPos + resurectRndShift;
                resPos.y += hPeriod * Mathf.Cos(time * hSpeed);

                transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one, 0.2f);

                // The lerp factor is 0.01 plus progress, with progress capped at 0.065; for
                // example, with growUpDelay 0.5, maxDuration 1.5 and time 1.0, progress is 0.5, it
                // is capped, and the factor is 0.075.
                transform.position = Vector3.Lerp(transform.position, resPos, 0.01f + Mathf.Min(0.065f, (time - growUpDelay) / (maxDuration - growUpDelay)));
                break;
            case PlayMode.END:
                if (target != null)
                {
                    // The factor reaches 1.01 at endDuration; for example, with maxDuration 1.5,
                    // endDuration 1.65 and time 1.575, it is 0.51.
                    transform.position = Vector3.Lerp(transform.position, target.transform.position + folowShift, 0.01f + (time - maxDuration) / (endDuration - maxDuration));
                }
                break;
            case PlayMode.FADE:
                transform.localScale = Vector3.Lerp(transform.localScale, Vector3.zero, 0.2f);

                // Shrinking from scale 1 at 20% per frame drops x below 0.1 after 11 frames,
                // because 0.8 to the 11th power is about 0.086.
                if (transform.localScale.x < 0.1f)
                {
                    Singleton<EnvPoolHolder>.Instance.ReturnToPool(this);
                    enabled = false;
                }
                break;
        }
    }
}
