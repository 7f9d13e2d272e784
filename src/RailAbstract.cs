/*
 * Rail whose height profile is an AnimationCurve in local x, offset by the transform position to
 * give world coordinates. Awake takes Duration from the time of the last key, and End adds it to
 * the rail's x. GetRoadY evaluates the curve at any world x. The Begin, Second and End getters
 * evaluate it at fixed key times. The editor gizmo draws the curve in 0.1 steps.
 */
using UnityEngine;

public class RailAbstract : EnvObject
{
    /// <summary>
    /// The holder of the curve of the current road
    /// </summary>
    public AnimationCurve animCurve;

    /// <summary>
    /// Stays 0 when the curve has no keys.
    /// </summary>
    protected float duration;

    public virtual float Duration
    {
        get
        {
            return this.duration;
        }
    }

    public virtual float End
    {
        get
        {
            // For example, a rail at x 10 whose last key is at time 25 ends at x 35; this matches
            // the curve's real span only if the first key is at time 0.
            return this.transform.position.x + this.duration;
        }
    }

    void Awake()
    {
        if(animCurve.length > 0)
        {
            this.duration = animCurve[animCurve.length - 1].time;
       }
    }

    /// <summary>
    /// Spawn the deco specific element that are dependant of the road seed.
    /// </summary>
    /// <param name="seed"> A deterministic seed shared across network used to get predictable results.</param>
    public override void Spawn(int seed)
    {
        base.Spawn(seed);
    }

    public bool GetRoadY(float x, out float y)
    {
        // Converts the world x to curve time by subtracting the rail's x, then adds the rail's y;
        // for example, a rail at (10, 2) queried at x 13 evaluates time 3 and adds 2. Always
        // returns true, even outside the key range, where the curve's wrap mode decides the value.
        y = this.animCurve.Evaluate(x - transform.position.x);
        y = y + transform.position.y;
        return true;
    }
	
    public Vector2 GetRoadBegin()
    {
        return new Vector2{
                    x = transform.position.x + this.animCurve.keys[0].time,
                    y = transform.position.y + this.animCurve.Evaluate(this.animCurve.keys[0].time)
            };
    }

    public Vector2 GetSecondPoint()
    {
        Vector2 result = new Vector2();
        // Requires at least two keys.
        float akeysTime = this.animCurve.keys[1].time;
        result.x = transform.position.x + akeysTime;
        result.y = transform.position.y + this.animCurve.Evaluate(akeysTime);
        return result;
    }

    /// <summary>
    /// Gets the absolute end position of the road.
    /// </summary>
    /// <returns>The road end.</returns>
    public Vector2 GetRoadEnd()
    {
        Vector2 result = new Vector2();
        float keysTime = this.animCurve.keys[this.animCurve.keys.Length - 1].time;
        result.x = transform.position.x + keysTime;
        result.y = transform.position.y + this.animCurve.Evaluate(keysTime);

        return result;
    }

    void OnDrawGizmos ()
    {        
        if(this.animCurve != null && animCurve.length > 0)
        {
            float i = 0;
            float initialX = transform.position.x;
            
            Gizmos.color = new Color(0f, 0.15f, 0.95f, 1f);
            float step = 0.1f;

            // Drawing starts at curve time 0, not at the first key's time.
            Vector3 from = new Vector3(0, this.animCurve.Evaluate(0), 0);

            float end = animCurve[animCurve.length - 1].time;
            // Float stepping can stop short of the last key time, so the line after the loop
            // closes the drawing exactly at the end.
            for (float t = step; t <= end; t+=step)
            {
                i = t;
                Vector3 to = new Vector3(i, this.animCurve.Evaluate(t), 0);

                from.z = -1;
                to.z = -1;
                Gizmos.DrawLine(from + transform.position, to + transform.position);
                from = to;
            }
            i = animCurve[animCurve.length - 1].time;

            Vector3 to2 = new Vector3(i, this.animCurve.Evaluate(i), 0);
            from.z = -1;
            to2.z = -1;
            Gizmos.DrawLine(from + transform.position, to2 + transform.position);
        }
    }
}
