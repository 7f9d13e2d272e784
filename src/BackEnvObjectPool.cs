/*
 * Concrete pool type for BackEnvObject, used as the pool class of BackEnvPool's PoolList.
 */
using Pools;

public class BackEnvObjectPool : PoolObject<BackEnvObject>
{
}
