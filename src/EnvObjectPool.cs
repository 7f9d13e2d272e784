/*
 * Concrete pool type for EnvObject, closing the generic Pools.PoolObject over EnvObject.
 */
using UnityEngine;

public class EnvObjectPool : Pools.PoolObject<EnvObject> {

}
