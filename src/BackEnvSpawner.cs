/*
 * Spawn point that places a background piece at its own position, rotation and scale when its
 * seeded roll is at or below spawnChance. If it has its own prefab list, it picks from that list
 * and instantiates the prefab when the level returns none. Otherwise it asks the level for a piece
 * from the sets by envSetID.
 */
using UnityEngine;

public class BackEnvSpawner : EnvObject
{
    [SerializeField]
    BackEnvObject[] backEnvPrefabs;

    [SerializeField]
    int envSetID = -1;

    [SerializeField]
    bool isIntersected = true;

    public bool IsIntersected => isIntersected;

    public override void Spawn(int seed)
    {
        // Mixing in the x position gives spawners at different x positions different seeds; for
        // example, x = 10 adds 17.
        seed += (int)(transform.position.x * 1.754f);

        if (PseodoRandom.NoiseX01(seed + (int)(transform.position.x * 1.754f), PseodoRandom.SeedID.SEED_ABILITY) <= spawnChance)
        {
            BackEnvObject backEnvObject = null;

            if (backEnvPrefabs.Length > 0)
            {
                // The same seed gives the same choice on every client; left of the origin the seed
                // is negative, so its magnitude picks.
                int index = Mathf.Abs(seed) % backEnvPrefabs.Length;
                backEnvObject = Singleton<GameController>.Instance.level.GetBackEnvFromPool(backEnvPrefabs[index]);
                if (backEnvObject == null)
                {
                    backEnvObject = GameObject.Instantiate(backEnvPrefabs[index]);
                }
            }
            else
            {
                // envSetID defaults to -1, which BackEnvPool.Get treats as letting the seed choose
                // the set as well.
                backEnvObject = Singleton<GameController>.Instance.level.GetRndBackEnv(envSetID, Mathf.Abs(seed));
            }

            if (backEnvObject != null)
            {
                backEnvObject.transform.position = transform.position;
                backEnvObject.transform.localRotation = transform.localRotation;
                backEnvObject.transform.localScale = transform.localScale;
            }
        }
    }
}
