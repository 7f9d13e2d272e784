/*
 * Spins a coin, lets it fly toward a character, and on contact credits that character with cost,
 * hides the coin for 0.75 seconds, then shows it again at its cached spot. The flags set by
 * PrepareCoin and Spawn decide in ReturnToPool whether the coin goes to CoinController's pool, to
 * EnvPoolHolder or is destroyed. CheckDisabler compares the coin's x with the level's view rects:
 * coins left of the players' view are recycled, and coins left of the local player's view switch
 * to boostPerformance.
 */
using UnityEngine;

public class Coin : EnvObject {
    private float spawnedX;
    private float time;
    private CoinFollow coinFollow;
    /// <summary>
    /// Once set, Update skips spinning and following, and FollowToPlayer collects at once.
    /// </summary>
    private bool boostPerformance;
    /// <summary>
    /// Bit flags from State, and Clear leaves them untouched.
    /// </summary>
    private int coinState;
    [SerializeField]
    protected CoinLevel _coinLevel;

    [SerializeField]
    private float rotateFactor = 120f;

    public int cost = 1;

    private enum State {
        EMPTY,
        FROM_POOL,
        SPAWNED,
    }

    public CoinLevel coinLevel {
        get {
            return _coinLevel;
        }
    }

    private void Start() {
        if (GameController.Instance.gameState != GameController.GameState.GAME_PLAY) {
            this.ReturnToPool();
        }
    }

    public void PrepareCoin() {
        this.Clear();
        Utils.AddFlag(ref coinState, (int)State.FROM_POOL);
    }

    public override void Spawn(int seed) {
        base.Spawn(seed);
        Utils.AddFlag(ref coinState, (int)State.SPAWNED);
    }

    private void OnEnable() {
        this.CancelInvoke();
        autoDestroy = true;
        boostPerformance = false;
    }

    private void OnDisable() {
        // A coin disabled mid-flight goes back to the local position cached when its flight began.
        this.CancelInvoke();
        if (coinFollow != null) {
            this.transform.localPosition = coinFollow.cachedlocalPos;
            coinFollow = null;
        }
    }

    override protected void CheckDisabler() {
        Rect viewRect = GameController.Instance.level.playerViewRect;
        if (transform.position.x <= viewRect.xMin) {
            ReturnToPool();
        }

        // A coin that is only behind the local player is not recycled. It just stops animating.
        viewRect = GameController.Instance.level.localplayerViewRect;
        if (transform.position.x <= viewRect.xMin) {
            boostPerformance = true;
        }
    }

    override protected void ReturnToPool() {
        this.CancelInvoke();
        Clear();
        // FROM_POOL coins go back to CoinController. Other coins are destroyed if parented to
        // CoinController, or go back to EnvPoolHolder if they are pool elements.
        if (Utils.HasFlag(coinState, (int)State.FROM_POOL)) {
            CoinController.Instance.ReturnToPool(this);
        } else if (Utils.HasFlag(coinState, (int)State.SPAWNED)) {
            if (this.transform.parent == CoinController.Instance.transform) {
                Destroy(gameObject);
            } else {
                if (this.isPoolElement) {
                    EnvPoolHolder.Instance.ReturnToPool(this);
                }
            }
        } else {
            if (this.transform.parent == CoinController.Instance.transform) {
                Destroy(gameObject);
            } else {
                if (this.isPoolElement) {
                    EnvPoolHolder.Instance.ReturnToPool(this);
                } else {
                    Destroy(gameObject);
                }
            }
        }
    }

    protected virtual void ShowUpPickedCoin() {
        if (GameController.Instance.gameState != GameController.GameState.GAME_PLAY) {
            GameObject.Destroy(this.gameObject);
            return;
        }

        // OnEnable resets boostPerformance to false, so the value is saved around SetActive(true)
        // and restored after it.
        bool isEffected = boostPerformance;
        gameObject.SetActive(true);
        boostPerformance = isEffected;
        if (coinFollow != null) {
            this.transform.localPosition = coinFollow.cachedlocalPos;
            coinFollow = null;
        }
    }

    override public void Clear() {
        time = 0;
    }

    public void FreeResources() {
        ReturnToPool();
    }

    private void Update() {
        if (boostPerformance) {
            return;
        }

        time += Time.deltaTime;
        // The y angle is rotateFactor * time plus x * 50, so coins at different x are out of
        // phase: with rotateFactor 120, time 0.5 and x 2 it is 60 + 100 = 160 degrees.
        spawnedX = this.transform.position.x * distanceRotFactor;
        this.transform.localEulerAngles = new Vector3(0f, rotateFactor * time + spawnedX, 0);

        if (coinFollow != null && coinFollow.followTo != null) {
            // lerp grows by 0.01 each frame and is scaled by deltaTime * 60, so at 60 fps the
            // fraction is 0.02, then 0.03, and so on, and the coin closes in faster over time.
            coinFollow.lerp += 0.01f;
            this.transform.position = Vector3.Lerp(this.transform.position, coinFollow.followTo.transform.position, coinFollow.lerp * Time.deltaTime * 60f);
        }
    }

    public void FollowToPlayer(CharAvatar followTo) {
        if (boostPerformance) {
            TriggerCollect(followTo);
            return;
        }

        // Only the first call starts a flight. Later calls keep the first target and cached
        // position.
        if (coinFollow == null) {
            coinFollow = new CoinFollow();
            coinFollow.followTo = followTo;

            coinFollow.cachedlocalPos = this.transform.localPosition;
            coinFollow.lerp = 0.01f;
        }
    }
    private void OnTriggerEnter2D(Collider2D other) {
        CharSuppColliderData suppColData = other.GetComponent<CharSuppColliderData>();
        // A supporting collider counts as its character. Otherwise only Player-tagged objects with
        // a CharAvatar collect.
        if (suppColData != null) {
            TriggerCollect(suppColData.myCharAvatar);
        } else if (other.CompareTag("Player")) {
            CharAvatar charAvatar = other.GetComponent<CharAvatar>();
            if (charAvatar == null) {
                return;
            }
            TriggerCollect(charAvatar);
        }
    }

    private class CoinFollow {
        public CharAvatar followTo;
        public Vector3 cachedlocalPos;
        public float lerp;
    }

    private void TriggerCollect(CharAvatar charAvatar) {
        charAvatar.AddSouls(this.cost);
        // The coin is deactivated before the Invoke because OnDisable cancels invokes. Scheduling
        // ShowUpPickedCoin after that keeps it pending.
        gameObject.SetActive(false);
        Invoke("ShowUpPickedCoin", 0.75f);
    }

    private static float distanceRotFactor = 50f;

    public enum CoinLevel {
        COIN,
        COIN_BIG1,
        COIN_BIG2,
        BONUS,
        GEMS,
        END
    }
}
