/*
 * Spawns a platform chain deterministically from a seed, walking chain cells with a moving
 * pointer. Platforms marked for environment sync are not created locally but announced to all
 * clients over a Photon RPC.
 */
using UnityEngine;


public class SyncPlatformChain : PlatformChain
{
    int seed;

    public override void Spawn(int seed)
    {
        // The field keeps the original seed for RPCs, while the parameter is incremented per
        // platform below.
        this.seed = seed;
        // The chain is skipped entirely when its noise roll at this x exceeds spawnChance.
        if (chain.Length == 0 || PseodoRandom.NoiseX01(seed + (int)transform.position.x,
                PseodoRandom.SeedID.SEED_PLATFORM) > spawnChance)
            return;
        var targetPos = (Vector2)transform.position;
        targetPos = new Vector2((int)targetPos.x, Mathf.Floor(targetPos.y));
        Vector2 pointer = targetPos;
        int i = 0;
        ChainCellInfo cell = chain[i++ % chain.Length];
        Platform lastPlatform = null;

        // Unlooped, this places chain.Length cells, as i runs from 1 to Length; either way,
        // maxChainLenght caps the count.
        while ((isItLooped || i <= chain.Length) && i <= maxChainLenght)
        {
            var platformPrefab = cell.platformGroup.GetPrefabePlane(seed++ * 67);
            SpawnInCell(platformPrefab, pointer, lastPlatform, cell.isCentered);

            cell = chain[i++ % chain.Length];
            // Local cells offset from the previous cell, and others from the chain origin.
            if (cell.local)
                pointer += cell.cellID;
            else
                pointer = targetPos + cell.cellID;
        }
    }

    protected override Platform SpawnInCell(Platform platformPrefab, Vector2 chainPointer, Platform prevPlatform,
        bool isCentered)
    {
        if (platformPrefab.GetComponent<EnviromentSync>() != null)
        {
            Vector2 spawnPos;
            if (isCentered)
                spawnPos = new Vector2(Utils.RoundToHalf(chainPointer.x - platformPrefab.startPoint.x),
                    Utils.RoundToHalf(chainPointer.y - platformPrefab.startPoint.y));
            else
                spawnPos = new Vector2(Utils.RoundToHalf(chainPointer.x), Utils.RoundToHalf(chainPointer.y));

            // Each synced spawn takes a fresh global counter id, and no local instance is
            // returned.
            var counterID = EnvSyncSpawner.globalCounterID++;

            Singleton<PhotonController>.Instance.myAvatar.photonView.RPC("SpawEnv", PhotonTargets.AllViaServer,
                platformPrefab.name, seed, counterID, spawnPos, null);
            return null;
        }

        return base.SpawnInCell(platformPrefab, chainPointer, prevPlatform, isCentered);
    }
}
