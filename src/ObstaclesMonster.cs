/*
 * Obstacle variant that takes its own 2D trigger entries and keeps the base hit behavior
 * unchanged.
 */
using UnityEngine;

public class ObstaclesMonster : Obstacles
{
    void Awake()
    {
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        TryToHitObstacle(other);
    }

    public override void HitObstacle(CharAvatar chartAvatar)
    {
        base.HitObstacle(chartAvatar);
    }
}
