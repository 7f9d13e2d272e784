/*
 * Pool type for Obstacles that adds nothing to its generic base.
 */
using UnityEngine;

public class ObstaclePool : Pools.PoolObject<Obstacles> {
}
