/*
 * Soul variant that flies from a start point to its target avatar, following the avatar as it
 * moves. Its position is a straight lerp over endDuration plus a vertical offset sampled from a
 * randomly chosen fly curve at a random phase. That offset is damped to zero in the last 0.1
 * seconds. At endDuration it tells the target to show the portal end, then it shrinks for 0.35
 * seconds and destroys itself instead of returning to the pool.
 */
using UnityEngine;
using System;

public class SoulFly : SoulResurect
{
    [SerializeField]
    AnimationCurve[] flyCurves;
    AnimationCurve curve;
    Vector3 from;
    Vector3 to;
    float rndShift;
    public bool forceSpeed = false;
    float timeRate = 1f;

    public override void Shoot(CharAvatar avatar, Vector3 resurectPos, float duration)
    {
        // A curve is picked at random on each shot.
        curve = flyCurves[UnityEngine.Random.Range(0, flyCurves.Length)];

        target = avatar;
        transform.position = from;
        enabled = true;
        transform.localScale = Vector3.zero;
        // Unlike the base Shoot, no extra time is added to endDuration; Refresh resets time to 0.
        endDuration = duration;

        from = resurectPos;
        to = avatar.transform.position + shift;
        // A random phase from 0 to 2 is added to the curve time.
        rndShift = UnityEngine.Random.Range(0f, 2f);
        timeRate = 1;

        Refresh();

        playMode = PlayMode.MOVETO;

        SetColor(avatar);
    }

    void Update()
    {
        if(forceSpeed)
        {
            // Moves the time rate 10% of the way toward 5 each frame, so the flight finishes
            // early.
            timeRate = Mathf.Lerp(timeRate, 5f, 0.1f);
        }

        if (target == null)
        {
            Destroy(gameObject);
            return;
        }
        to = target.transform.position + shift;

        time += Time.deltaTime * timeRate;

        transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one, 0.2f);

        transform.position = Vector3.Lerp(from, to, time / endDuration);

        // The curve time wraps at the last key's time, so the wobble loops over long flights.
        float sinY = curve.Evaluate((rndShift + time / endDuration) % curve.keys[curve.length - 1].time);
        if (time >= endDuration - 0.1f)
        {
            // For example, with endDuration 1 and time 0.95, t is 0.5 and the offset is halved; it
            // reaches 0 at the end.
            float t = Mathf.Clamp01((endDuration - time) / 0.1f);
            sinY *= t;
        }
        Vector3 pos = transform.position;
        transform.position = new Vector3(pos.x, pos.y + sinY, pos.z);

        if (playMode == PlayMode.MOVETO)
        {
            if (time >= endDuration)
            {
                target.ShowEndFromPortal();
                playMode = PlayMode.FADE;
            }
        }
        else if (playMode == PlayMode.FADE)
        {
            transform.localScale = Vector3.Lerp(transform.localScale, Vector3.zero, 0.3f);

            // Destroys the object 0.35 seconds after arrival, while shrinking 30% of the remaining
            // scale each frame.
            if (time >= endDuration + 0.35f)
            {
                playMode = PlayMode.END;
                target.soulResurect = null;
                enabled = false;
                Destroy(gameObject);
            }
        }
    }
}
