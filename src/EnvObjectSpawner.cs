/*
 * Level spawner that hides its children, then makes a seeded roll offset by its own x. If the roll
 * passes, it picks one candidate object. A candidate that is already a child is re-enabled and
 * spawned in place. Otherwise an instance is taken from that prefab's pool, moved to the spawner's
 * x and y with its own z kept, spawned with the same seed and flagged to auto-destroy.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EnvObjectSpawner : EnvObject {

    [SerializeField]
    protected EnvObject[] envObjects;
    [SerializeField]
    protected int[] chances;

    public EnvObject GetPrefab(long seed)
    {
        double rs = PseodoRandom.NoiseX01(seed, PseodoRandom.SeedID.SEED_PLATFORM);
        if (chances.Length == 0)
        {
            int envID = (int)((rs * envObjects.Length) % envObjects.Length);
            return envObjects[envID];
        }
        else
        {
            // With chances filled, each entry names a candidate index, so repeating an index
            // raises its odds; e.g. chances {0, 0, 1} picks object 0 two times in three.
            int envIDBase = (int)((rs * chances.Length) % chances.Length);
            return envObjects[chances[envIDBase] % envObjects.Length];
        }
    }

    protected void DisableChildEnvInstance()
    {
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(false);
        }
    }

    public override void Spawn(int seed)
    {
        DisableChildEnvInstance();

        seed += (int)(transform.position.x);

        if (spawnChance >= PseodoRandom.NoiseX01(seed, PseodoRandom.SeedID.SEED_SPAWN))
        {
            // Multiplying the seed makes the pick roll differ from the spawn roll.
            EnvObject envObjectInWorldPrefab = GetPrefab(seed * 47);
            EnvObject envObjInstBase = null;

            if (envObjectInWorldPrefab.transform.parent == transform)
            {
                envObjInstBase = envObjectInWorldPrefab;
                envObjInstBase.gameObject.SetActive(true);
                envObjInstBase.Spawn(seed);
            }
            else
            {
                envObjInstBase = envObjectInWorldPrefab.GetFromPool();

                envObjInstBase.transform.position = new Vector3(transform.position.x, transform.position.y, envObjInstBase.transform.position.z);
                envObjInstBase.Spawn(seed);
                envObjInstBase.autoDestroy = true;
            }
        }
    }
    void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawSphere(transform.position, 0.3f);
    }
}
