/*
 * Relays 2D trigger contacts to a CharBot as typed stimuli. Each stimulus passes this sensor so
 * the bot can tell which one fired.
 */
using UnityEngine;

public class BotStimulator : MonoBehaviour
{
    public CharBot charBot;

    void Awake()
    {
        // Uses a CharBot on this object first and falls back to Utils.FindParent, so the sensor
        // can sit on a child object.
        charBot = GetComponent<CharBot>();
        if (charBot == null)
            charBot = Utils.FindParent<CharBot>(transform);
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // Checks run in order and only the first match fires, so a fall area wins over an obstacle
        // or platform on the same collider.
        if (other.GetComponent<FallDownArea>())
        {
            charBot.ReceiveFallStimul();
        }
        else if(other.GetComponent<Obstacles>() || other.GetComponent<ObstacleHit>() || (other.transform.parent != null && other.transform.parent.GetComponent<Obstacles>()))
        {
            // The distance is measured between the two transforms' pivots, not between collider
            // edges.
            charBot.ReceiveObstacleStimul(this, Vector3.Distance(transform.position, other.transform.position));
        }
        else if (other.GetComponent<CharSuppColliderData>())
        {
            charBot.ReceiveEnemyStimul(this);
        }
        else if (other.GetComponent<AbilitySpawner>() || other.GetComponent<Platform>() || (other.transform.parent != null && other.transform.parent.GetComponent<Platform>()))
        {
            charBot.ReceivePlatformStimul(this, other.transform);
        }
    }



}
