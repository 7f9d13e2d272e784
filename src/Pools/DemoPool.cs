/*
 * Demonstrates a pool round trip: build a PoolList, take an object from a pool, find its owning
 * pool through the PrefabRef the pool attached, and return the object. It does this first with
 * several prefabs, then with one.
 */
using UnityEngine;

using Pools;

namespace Pools
{
    public class AnyTypePool : PoolObject<AnyType> { }
}

public class DemoPool : MonoBehaviour
{
    public AnyType[] manyPrefabs;

    public GameObject poolTempHolder;

    // Use this for initialization
    void Start()
    {
        // Each pool starts with 10 inactive instances and keeps at most 10.
        PoolList<AnyTypePool, AnyType> poolList = new PoolList<AnyTypePool, AnyType>(manyPrefabs, poolTempHolder, 10, 10);

        AnyTypePool pool = poolList.GetRandomPool();
        AnyType obj = pool.GetObject(this.transform);
            AnyTypePool revertPool = poolList.GetPoolByObject(obj);
        revertPool.AddToPool(obj);


        PoolList<AnyTypePool, AnyType> onePoolList = new PoolList<AnyTypePool, AnyType>(manyPrefabs[0], poolTempHolder, 10, 10);

        AnyTypePool onepool = onePoolList.GetPool(); // get default pool
        obj = onepool.GetObject(this.transform);
            AnyTypePool oneRevertPool = onePoolList.GetPoolByObject(obj);
        oneRevertPool.AddToPool(obj);
    }
}
