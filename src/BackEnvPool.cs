/*
 * Builds pooled storage for every background piece listed on its own or inside a set, then hands
 * out instances by set ID and seed or by prefab, and takes them back. Awake must run before any
 * Get or ReturnToPool call. It creates the holder object, the ID-to-pieces map and the PoolList
 * that every other method reads.
 */
using UnityEngine;
using Pools;
using System.Collections.Generic;

public class BackEnvPool : MonoBehaviour
{
    [SerializeField]
    BackEnvObject[] backEnvObjects;

    [SerializeField]
    BackEnvSet[] backEnvSets;

    [System.NonSerialized]
    public GameObject backEnvPoolHolder;

    PoolList<BackEnvObjectPool, BackEnvObject> backEnvObjectPool;

    Dictionary<int, List<BackEnvObject>> backEnvSByIDs = new Dictionary<int, List<BackEnvObject>>();

    void Awake()
    {
        backEnvPoolHolder = new GameObject("BackEnvPoolHolder");
        backEnvPoolHolder.transform.SetParent(transform);

        // The HashSet drops duplicates, so a prefab listed both on its own and in a set, or in two
        // sets, is passed to PoolList only once.
        HashSet<BackEnvObject> allObj = new HashSet<BackEnvObject>();

        foreach (var one in backEnvObjects)
        {
            allObj.Add(one);
        }

        foreach (var backEnvSet in backEnvSets)
        {
            // A later set with the same setID overwrites the list of an earlier one.
            backEnvSByIDs[backEnvSet.setID] = new List<BackEnvObject>(backEnvSet.backEnvObjects);
            foreach (var one in backEnvSet.backEnvObjects)
            {
                allObj.Add(one);
            }
        }

        var arrAllObj = new BackEnvObject[allObj.Count];
        allObj.CopyTo(arrAllObj);

        backEnvObjectPool = new PoolList<BackEnvObjectPool, BackEnvObject>(arrAllObj, backEnvPoolHolder, 1, 5);
    }

    // Use this for initialization
    void Start()
    {
    }

    public BackEnvObject Get(int group, int seed)
    {
        // A group of -1 lets the seed pick the set; for example, seed 7 with 3 sets gives key 1.
        // This works as a key only when set IDs run from 0 to the number of sets minus one.
        if (group == -1)
            group = seed % backEnvSByIDs.Count;

        List<BackEnvObject> availEnv = backEnvSByIDs[group];

        // The same seed always picks the same piece; with 4 pieces, seed 10 gives index 2.
        int rndIndex = seed % availEnv.Count;
        BackEnvObjectPool pool = backEnvObjectPool.GetPoolByPrefab(availEnv[rndIndex]);
        BackEnvObject obj = pool.GetObject(backEnvPoolHolder.transform);
        obj.SetFromPool(true);
        return obj;
    }

    public BackEnvObject Get(BackEnvObject prefab)
    {
        // Any exception from finding the prefab's pool or taking an object is swallowed and null
        // is returned, so callers must handle a null result.
        try
        {
            BackEnvObjectPool pool = backEnvObjectPool.GetPoolByPrefab(prefab);
            BackEnvObject obj = pool.GetObject(backEnvPoolHolder.transform);
            obj.SetFromPool(true);
            return obj;
        }
        catch (System.Exception)
        {
            return null;
        }
    }

    public void ReturnToPool(BackEnvObject obj)
    {
        // The pool is found from the object itself, so the piece returns to the pool it came from.
        BackEnvObjectPool pool = backEnvObjectPool.GetPoolByObject(obj);
        pool.AddToPool(obj);
    }
}
