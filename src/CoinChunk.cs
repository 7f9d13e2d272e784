/*
 * A Platform that only adds a serialized coin level. Building is left to Platform.
 */
using UnityEngine;

public class CoinChunk : Platform {
    [SerializeField]
    private Coin.CoinLevel coinLevel;

    public Coin.CoinLevel CoinLevel {
        get {
            return coinLevel;
        }
    }

    public override void Build(bool isAutoDestroy) {
        base.Build(isAutoDestroy);
    }
}
