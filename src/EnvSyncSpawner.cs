/*
 * Spawner whose result is sent to all clients. Each Spawn takes the next global counter value as
 * its ID and mixes that ID and its x into the seed. If the roll passes, it sends a SpawEnv RPC
 * through the local avatar's photon view with the chosen object's name, the seed, the ID and the
 * position. ClearCounter empties the ID dictionary and restarts IDs from zero.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class EnvSyncSpawner : Platform
{
    static public int globalCounterID;

    static public Dictionary<int, int> spawnedIDs = new Dictionary<int, int>();

    static public void ClearCounter() {
        spawnedIDs.Clear();
        globalCounterID = 0;
    }

    protected int networkCachedID;

    public override void Spawn(int seed)
    {
        // IDs follow call order, so the same spawn order yields the same IDs.
        networkCachedID = globalCounterID++;

        // E.g. x 12.7 and ID 3 add (int)(12.7 + 234) = 246 to the seed.
        seed += (int)(transform.position.x + networkCachedID * 78);

        if (spawnChance >= PseodoRandom.NoiseX01(seed, PseodoRandom.SeedID.SEED_SPAWN))
        {
            // A single candidate skips the roll; adding the ID makes this roll differ from the
            // spawn roll.
            int envID = envObjects.Length == 1 ? 0 : (int)((PseodoRandom.NoiseX01(seed + networkCachedID, PseodoRandom.SeedID.SEED_SPAWN) * envObjects.Length)) % envObjects.Length;

            string envObjectStr = envObjects[envID].name;

            Singleton<PhotonController>.Instance.myAvatar.photonView.RPC(
                "SpawEnv", PhotonTargets.AllViaServer,
                envObjectStr,
                seed,
                networkCachedID,
                new Vector2(transform.position.x, transform.position.y),
                null);
        }
    }

    void OnDrawGizmos()
    {
        // The gizmo colour shows a spawner's only candidate type: red for FallBlock, blue for
        // Jumper, gray for MovePlatform, white otherwise.
        if (envObjects.Length == 1 && envObjects[0].GetComponent<FallBlock>()) {
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(transform.position, 0.3f);
        }

        else if (envObjects.Length == 1 && envObjects[0].GetComponent<Jumper>()) {
            Gizmos.color = Color.blue;
            Gizmos.DrawSphere(transform.position, 0.3f);
        }
        else if (envObjects.Length == 1 && envObjects[0].GetComponent<MovePlatform>())
        {
            Gizmos.color = Color.gray;
            Gizmos.DrawSphere(transform.position, 0.3f);
        }
        
        else {
            Gizmos.color = Color.white;
            Gizmos.DrawSphere(transform.position, 0.3f);
        }
    }
}
