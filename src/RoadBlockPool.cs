/*
 * Pool type for RoadBlock instances that adds nothing to its generic base.
 */
using UnityEngine;

public class RoadBlockPool : Pools.PoolObject<RoadBlock> {		
}
