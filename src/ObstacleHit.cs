/*
 * Forwards 2D trigger entries on this object to an assigned Obstacles component, so a separate
 * collider can trigger that obstacle.
 */
using UnityEngine;

public class ObstacleHit : MonoBehaviour {

    [SerializeField]
    Obstacles obstacle;

    public Obstacles attachObstacle
    {
        get
        {
            return obstacle;
        }
    }

	void OnTriggerEnter2D(Collider2D other)
    {
        obstacle.TryToHitObstacle(other);
    }
}
