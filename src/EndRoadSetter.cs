/*
 * On spawn, writes into the enclosing RoadBlock's blockInfo the point where the block ends, in the
 * block's local space. That point is the top-right corner of this object's renderer bounds at this
 * object's depth, or this object's position when it has no renderer.
 */
using UnityEngine;

public class EndRoadSetter : EnvObject
{
    private RoadBlock cachedParentRoad;

    public override void Spawn(int seed)
    {
        base.Spawn(seed);

        // The parent lookup runs only until a RoadBlock is found, then the cached one is reused on
        // later spawns.
        var parentRoadBlock = cachedParentRoad != null ? cachedParentRoad : Utils.FindParent<RoadBlock>(transform);
        if (parentRoadBlock != null)
        {
            cachedParentRoad = parentRoadBlock;
            var renderer = GetComponent<Renderer>();
            if (renderer != null)
            {
                var bounds = renderer.bounds;
                parentRoadBlock.blockInfo.endPoint = new Vector3(bounds.max.x, bounds.max.y, transform.position.z);
                parentRoadBlock.blockInfo.endPoint = parentRoadBlock.transform.worldToLocalMatrix.MultiplyPoint3x4(parentRoadBlock.blockInfo.endPoint);
            }
            else
            {
                parentRoadBlock.blockInfo.endPoint = parentRoadBlock.transform.worldToLocalMatrix.MultiplyPoint3x4(transform.position);
            }
        }
    }
}
