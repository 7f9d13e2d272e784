/*
 * A pool of Coin objects with nothing beyond PoolObject.
 */
using UnityEngine;

namespace Pools {
    public class CoinPool : PoolObject<Coin> {
    }
}
