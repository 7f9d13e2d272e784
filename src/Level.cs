/*
 * Registers the level with GameController on Awake. Each frame it rebuilds three view rects from
 * avatar positions, ranks all players by x into places and runs the end-of-race countdown.
 * ActivateFinishTimer starts a 15-second countdown, and a race-end popup shows in its last 5
 * seconds. At zero, every unfinished avatar is moved into a finish slot and the finish menu opens.
 * Road, finish and background objects are reached through the required RoadGenerator and
 * BackEnvPool components, and coin cleanup goes through CoinController.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(RoadGenerator), typeof(BackEnvPool))]
public partial class Level : MonoBehaviour {
    [SerializeField]
    protected bool isInScene = false;
    [SerializeField]
    protected string sceneName;
    [SerializeField]
    public Sprite mapPreview;
    [SerializeField]
    protected int _difficult;

    protected RoadGenerator roadGenerator;
    [SerializeField]
    protected BackEnvPool backEnvPool;

    private float finishTime;
    private bool isFinishTimer;
    private bool isFinishAlarmTimer;
    [NonSerialized]
    public bool isStarted;
    private TimerPopUp tpp;
    [SerializeField]
    private float obstaclePeriod = 3;

    /// <summary>
    /// This is the next finish place handed out by GetAvailableFinishPlace, starting at 1.
    /// </summary>
    protected int availableFinishPlace = 1;
    /// <summary>
    /// The keys are negated x values, so ascending order lists the leader first.
    /// </summary>
    protected SortedDictionary<float, CharAvatar> sortedLeaders = new SortedDictionary<float, CharAvatar>();
    public List<int> placeFinalFix = new List<int>();

    public bool IsInScene {
        get {
            return isInScene;
        }
    }

    public int difficult {
        get {
            return _difficult;
        }
    }

    public float ObstaclePeriod {
        get {
            return obstaclePeriod;
        }
    }

    public string SceneName {
        get {
            return sceneName;
        }
    }

    public float size {
        get {
            return roadGenerator.roadSize;
        }
    }

    private void Awake() {
        roadGenerator = GetComponent<RoadGenerator>();
        backEnvPool = GetComponent<BackEnvPool>();
        // Components are cached before the level registers itself with GameController.
        GameController.Instance.SetLevel(this);
    }

    public Rect localplayerViewRect { get; protected set; }

    public Rect playerViewRect { get; protected set; }

    public Rect allPlayersViewRect { get; protected set; }

    public Rect GetAllPlayersViewRect() {
        // The bounds start at the opposite integer extremes so the first avatar sets both corners.
        // With no players, both corners are zero.
        Vector2 lowViewPoint = new Vector2(Int32.MaxValue, Int32.MaxValue);
        Vector2 topViewPoint = new Vector2(Int32.MinValue, Int32.MinValue);

        Dictionary<int, CharAvatar> instancePlayers = PhotonController.Instance.players;
        if (PhotonController.Instance.players.Count > 0) {
            foreach (KeyValuePair<int, CharAvatar> kv in instancePlayers) {

                Vector2 charPos = kv.Value.transform.position;
                if (charPos.x > topViewPoint.x) {
                    topViewPoint.x = charPos.x;
                }

                if (charPos.y > topViewPoint.y) {
                    topViewPoint.y = charPos.y;
                }

                if (charPos.x < lowViewPoint.x) {
                    lowViewPoint.x = charPos.x;
                }

                if (charPos.y < lowViewPoint.y) {
                    lowViewPoint.y = charPos.y;
                }
            }
        } else {
            lowViewPoint = Vector2.zero;
            topViewPoint = Vector2.zero;
        }

        return _BuildViewRect(ref lowViewPoint, ref topViewPoint);
    }

    public Rect GetPlayerViewRect() {
        Vector2 lowViewPoint = new Vector2(Int32.MaxValue, Int32.MaxValue);
        Vector2 topViewPoint = new Vector2(Int32.MinValue, Int32.MinValue);

        Dictionary<int, CharAvatar> instancePlayers = PhotonController.Instance.players;
        if (PhotonController.Instance.players.Count > 0) {
            foreach (KeyValuePair<int, CharAvatar> kv in instancePlayers) {
                // Only the local player and bots count. When soulResurect is set, its position
                // stands in for the avatar's.
                if (kv.Value.isLocalPlayer || kv.Value.isBot) {
                    Vector2 charPos = kv.Value.transform.position;
                    if (kv.Value.soulResurect) {
                        charPos = kv.Value.soulResurect.transform.position;
                    }
                    if (charPos.x > topViewPoint.x) {
                        topViewPoint.x = charPos.x;
                    }

                    if (charPos.y > topViewPoint.y) {
                        topViewPoint.y = charPos.y;
                    }

                    if (charPos.x < lowViewPoint.x) {
                        lowViewPoint.x = charPos.x;
                    }

                    if (charPos.y < lowViewPoint.y) {
                        lowViewPoint.y = charPos.y;
                    }
                }
            }
        } else {
            lowViewPoint = Vector2.zero;
            topViewPoint = Vector2.zero;
        }

        return _BuildViewRect(ref lowViewPoint, ref topViewPoint);
    }

    public Rect GetLocalPlayerViewRect() {
        Vector2 lowViewPoint = new Vector2(Int32.MaxValue, Int32.MaxValue);
        Vector2 topViewPoint = new Vector2(Int32.MinValue, Int32.MinValue);

        if (PhotonController.Instance.myAvatar) {
            // The one avatar position becomes both corners.
            Vector2 charPos = PhotonController.Instance.myAvatar.transform.position;
            if (charPos.x > topViewPoint.x) {
                topViewPoint.x = charPos.x;
            }

            if (charPos.y > topViewPoint.y) {
                topViewPoint.y = charPos.y;
            }

            if (charPos.x < lowViewPoint.x) {
                lowViewPoint.x = charPos.x;
            }

            if (charPos.y < lowViewPoint.y) {
                lowViewPoint.y = charPos.y;
            }
        }

        return _BuildViewRect(ref lowViewPoint, ref topViewPoint);
    }

    public void ActivateFinishTimer() {
        // Calls made while the timer runs do not restart it from 15 seconds.
        if (!this.isFinishTimer) {
            isFinishAlarmTimer = false;
            this.isFinishTimer = true;
            this.finishTime = 15;
        }
    }

    public void Clear() {
        // The road generator may be absent. Coins are cleared through CoinController either way.
        if (roadGenerator != null) {
            roadGenerator.Clear();
        }
        CoinController.Instance.ClearAllCoin();
    }

    public bool IsInPlayerViewRect(float x) {
        // Both edges are inclusive.
        return x >= playerViewRect.xMin && x <= playerViewRect.xMax;
    }

    private void OnDestroy() {

    }

    private void Update() {
        playerViewRect = GetPlayerViewRect();
        localplayerViewRect = GetLocalPlayerViewRect();
        allPlayersViewRect = GetAllPlayersViewRect();
        CharAvatar headAvatar = PhotonController.Instance.myAvatar;
        // Places are recomputed only while a local avatar exists.
        if (headAvatar != null) {
            sortedLeaders.Clear();
            // Avatars at x 12, 10 and 7 give keys -12, -10 and -7, so they get places 1, 2 and 3.
            // Two avatars at exactly the same x share a key, so only the one written last keeps an
            // entry and gets a place this frame.
            foreach (KeyValuePair<int, CharAvatar> kv in PhotonController.Instance.players) {
                sortedLeaders[-kv.Value.transform.position.x] = kv.Value;
            }
            int curPlace = 1;
            foreach (KeyValuePair<float, CharAvatar> kv in sortedLeaders) {
                kv.Value.place = curPlace;
                curPlace++;
            }
        }

        if (this.isFinishTimer) {
            this.finishTime -= Time.deltaTime;

            // Once the local avatar has finished, the popup is closed and the menu countdown is
            // stopped every frame until the timer runs out.
            if (PhotonController.Instance.myAvatar.characterState == CharAvatar.CharacterState.FINISH) {
                if (tpp != null) {
                    tpp.Close();
                }
                GameMenu gameMenu = (GameMenu)GUIController.Instance.GetMenu(AbstractMenu.MenuListID.GAME);
                gameMenu.StopLevelEndCountdown();
            } else {
                // The popup opens once, when 5 seconds or less remain, starting from the remaining
                // time.
                if (!isFinishAlarmTimer && finishTime <= 5) {
                    isFinishAlarmTimer = true;
                    tpp = (TimerPopUp)PopUpController.Instance.ShowPopUp("RaceEndPopUp", true);
                    tpp.time = finishTime;
                }

                if (finishTime <= 5) {
                    // In the last 5 seconds, the popup closes as soon as every player has
                    // finished.
                    bool everybodyFinish = true;
                    foreach (KeyValuePair<int, CharAvatar> kv in PhotonController.Instance.players) {
                        if (kv.Value.characterState != CharAvatar.CharacterState.FINISH) {
                            everybodyFinish = false;
                            break;
                        }
                    }

                    if (everybodyFinish && tpp != null) {
                        tpp.Close();
                    }
                }
            }

            // The timer is switched off here, so this block runs once.
            if (this.finishTime <= 0) {
                this.finishTime = 0;
                this.isFinishTimer = false;
                foreach (KeyValuePair<int, CharAvatar> kv in PhotonController.Instance.players) {
                    if (kv.Value.characterState != CharAvatar.CharacterState.FINISH) {
                        kv.Value.EndResurectAction();
                        kv.Value.SetForceFinishAction();
                        Vector3 newStart = this.SetIntoFinishPlace(kv.Value);
                        // Each unfinished avatar is set back from its finish slot by half a unit
                        // per place plus 5, so place 3 ends 6.5 units back. It stands at the
                        // height of the finish start.
                        newStart.x -= kv.Value.place * 0.5f + 5;
                        newStart.y = roadGenerator.FinishBlock.finish.GetStartPos().y;
                        kv.Value.transform.position = newStart;
                        if (kv.Value.isLocalPlayer) {
                            Vector3 cameraPos = GameController.Instance.GetMainCamera().transform.position;
                            // The camera keeps its x and z and moves to 3 units above the local
                            // avatar.
                            GameController.Instance.GetMainCamera().transform.position = new Vector3(cameraPos.x, kv.Value.transform.position.y + 3, cameraPos.z);
                        }
                    }
                }

                GameMenu gameMenu = (GameMenu)GUIController.Instance.GetMenu(AbstractMenu.MenuListID.GAME);
                gameMenu.ShowFinishMenu();
            }
        }
    }

    public CharAvatar GetLastOne() {
        CharAvatar charAvatar = null;
        // Iteration runs from the leader, so the last entry is the avatar with the smallest x. The
        // result is null before any ranking.
        foreach (KeyValuePair<float, CharAvatar> kv in this.sortedLeaders) {
            charAvatar = kv.Value;
        }

        return charAvatar;
    }

    public int GetAvailableFinishPlace() {
        // Post-increment: the first call returns 1, the next returns 2, and so on.
        return availableFinishPlace++;
    }

    public void AttachToRoadHolder(Transform otherTransform) {
        otherTransform.SetParent(roadGenerator.roadPoolHolder.transform);
    }

    public RoadBlock GetRndRoad(float rand) {
        return roadGenerator.GetRndRoad(rand);
    }

    public Vector3 SetIntoFinishPlace(CharAvatar charAvatar) {
        roadGenerator.BuildFinish();
        // The finish block is built before use, and the rail gets finishPlace minus one, so place
        // 1 maps to 0.
        return this.roadGenerator.FinishBlock.finish.PlayRail(charAvatar, charAvatar.finishPlace - 1);
    }

    public BackEnvObject GetRndBackEnv(int group, int seed) {
        return backEnvPool.Get(group, seed);
    }

    public BackEnvObject GetBackEnvFromPool(BackEnvObject prefab) {
        return backEnvPool.Get(prefab);
    }
    public void ReturnBackEnvToPool(BackEnvObject obj) {
        this.backEnvPool.ReturnToPool(obj);
    }

    public void SetLastRail(RailCoin railCoin, out RailCoin lastRail) {
        // Swaps the road generator's last rail: the previous one comes back through lastRail and
        // railCoin takes its place.
        lastRail = roadGenerator.lastRail;
        roadGenerator.lastRail = railCoin;
    }

    private void OnDrawGizmos() {

    }
}
