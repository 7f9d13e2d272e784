/*
 * Obstacle that records its FallDownArea on the avatar before asking the avatar to die. The area
 * comes from the serialized field, or else from the parent transform.
 */
using UnityEngine;

public class ObstaclesVertical : Obstacles
{
    [SerializeField]
    FallDownArea fallDownArea;

    void Awake()
    {
        if(fallDownArea == null && transform.parent != null)
        {
            fallDownArea = transform.parent.GetComponent<FallDownArea>();
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        TryToHitObstacle(other);
    }

    public override void HitObstacle(CharAvatar chartAvatar)
    {
        // Only acts when the avatar has no recorded fall area, so an avatar already tied to an
        // area is not hit again.
        if(chartAvatar.lastFallDownArea == null)
        {    
            // The area is assigned before DieAction so that DieAction can see it; if the death is
            // refused, the saved value is put back, and under this guard that value is null.
            FallDownArea tmpFallDownArea = chartAvatar.lastFallDownArea;

            chartAvatar.lastFallDownArea = fallDownArea;

            if(chartAvatar.DieAction(deathType))
            {
                chartAvatar.lastFallDownArea = fallDownArea;
                chartAvatar.charStatistic.AddDeathByAbility(obstacleName.Length == 0 ? deathType.ToString() : obstacleName);
            }
            else
            {
                chartAvatar.lastFallDownArea = tmpFallDownArea;
            }
        }
    }
}
