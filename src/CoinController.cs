/*
 * Holds one coin pool per prefab loaded from Resources and groups those pools by CoinLevel.
 * GenerateCoin picks one pool of the requested level with a seeded noise value and hands out a
 * prepared coin. Coins come back through ReturnToPool, and ClearAllCoin empties everything.
 */
using UnityEngine;
using System.Collections.Generic;
using Pools;

public class CoinController : Singleton<CoinController> {
    private int localSeed;
    private Coin[] coinPrefabs;

    private PoolList<CoinPool, Coin> coinsPools;
    private Dictionary<Coin.CoinLevel, List<CoinPool>> coinsPoolsByCoinlevel = new Dictionary<Coin.CoinLevel, List<CoinPool>>();

    override public void AfterInitInstance() {
        coinPrefabs = Resources.LoadAll<Coin>("Coins/CoinsHolder");

        coinsPools = new PoolList<CoinPool, Coin>(coinPrefabs, gameObject, 3, 400);

        // END serves as the level count, so every level gets a list, even one no prefab uses.
        for (int i = 0; i < (int)Coin.CoinLevel.END; i++) {
            coinsPoolsByCoinlevel.Add((Coin.CoinLevel)i, new List<CoinPool>());
        }
        foreach (Coin c in coinPrefabs) {
            List<CoinPool> levelPools = null;
            if (coinsPoolsByCoinlevel.TryGetValue(c.coinLevel, out levelPools)) {
                levelPools.Add(coinsPools.GetPoolByPrefab(c));
            }
        }
    }

    void Awake() {
        InitInstance();
    }

    public void ReturnToPool(Coin coin) {
        coin.transform.SetParent(this.transform);
        coin.enabled = true;
        if (coinsPools != null) {
            coinsPools.GetPoolByObject(coin).AddToPool(coin);
        }
    }

    public Coin GenerateCoin(Coin.CoinLevel coinLevel) {
        List<CoinPool> coinsPoolsInCoinLevel = coinsPoolsByCoinlevel[coinLevel];

        double rndD = PseodoRandom.NoiseX01(localSeed++, PseodoRandom.SeedID.SEED_COIN);
        // Adding 0.5 and then clamping and truncating picks the index. With 3 pools, noise 0.9
        // gives 3.2, which is clamped to 2, while noise 0.1 gives 0.8, which is index 0.
        float rnd = (float)rndD * coinsPoolsInCoinLevel.Count + 0.5f;
        int choice = (int)Mathf.Clamp(rnd, 0f, coinsPoolsInCoinLevel.Count - 1);

        CoinPool selectedPool = coinsPoolsInCoinLevel[choice];
        Coin newCoin = selectedPool.GetObject(this.transform);
        newCoin.PrepareCoin();
        return newCoin;
    }

    public void ClearAllCoin() {
        // Without includeInactive, GetComponentsInChildren finds only active coins. These are
        // returned to their pools before the pools are cleared, and the second pass destroys
        // whatever active coins remain.
        Coin[] allActiveCoins = GetComponentsInChildren<Coin>();
        foreach (Coin c in allActiveCoins) {
            c.FreeResources();
        }

        this.coinsPools.Clear();

        Coin[] allPooledCoins = GetComponentsInChildren<Coin>();
        foreach (Coin c in allPooledCoins) {
            Destroy(c.gameObject);
        }
    }
}
