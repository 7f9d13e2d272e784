/*
 * Pools Ability instances by specializing the generic PoolObject.
 */
namespace Pools
{
	public class AbilityPool : PoolObject<Ability> {}
}
