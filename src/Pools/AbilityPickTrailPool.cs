/*
 * Pools AbilityPickTrail instances by specializing the generic PoolObject.
 */
namespace Pools
{
	public class AbilityPickTrailPool : PoolObject<AbilityPickTrail> {}
}
