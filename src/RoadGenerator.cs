/*
 * Builds an endless side-scrolling road out of pooled block prefabs, streaming blocks in ahead of
 * the player's view rectangle and recycling those left behind until a finish block closes the
 * road. Awake resets shared spawn state, builds the pools and a per-prefab info table, and
 * computes the total road length. Start places the start block. Each Update then drops blocks that
 * have scrolled out on the left and appends new ones on the right. New blocks come either from
 * scheduled cell flows, once progress reaches their showAt share of the road, or from the last
 * block's own chain rule. The chain, the build pointer and the flow index persist between frames,
 * and building stops once isEndRich is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RoadGenerator : MonoBehaviour
{
    [NonSerialized]
    public RailCoin lastRail;
    [SerializeField]
    protected RoadBlock[] roadBlocksPrefabs;
    [SerializeField]
    protected RoadBlock[] roadPreloadPrefabs;
    [SerializeField]
    protected RoadBlock startPrefab;
    [SerializeField]
    protected FinishBlock finishPrefab;
    [SerializeField]
    protected RoadBlock defaultPrefab;
    /// <summary>
    /// Pools keyed by prefab; prefabs met later without a pool get one lazily in
    /// GetRoadFromRoadPool.
    /// </summary>
    private Pools.PoolList<RoadBlockPool, RoadBlock> roadPool;
    private FinishBlock finishBlock;
    [SerializeField]
    private RoadCellFlow roadCellFlow;
    /// <summary>
    /// Index into the sorted cellFlows of the next flow still to be placed; it only moves forward.
    /// </summary>
    private int roadCellFlowID;
    [SerializeField]
    protected float rectExpand = 8f;
    /// <summary>
    /// Live blocks in left-to-right order; the last one's end point is where the next block starts.
    /// </summary>
    LinkedList<RoadBlock> roadChain = new LinkedList<RoadBlock>();
    /// <summary>
    /// Each entry's index is the id passed to MakeBlockInfo, so GetBlockInfo resolves
    /// prefab.blockInfoID by position and entries must never be reordered.
    /// </summary>
    List<RoadBlock.BlockInfo> blockInfos = new List<RoadBlock.BlockInfo>();
    public float defaultRoadSize = 300;


    public GameObject roadPoolHolder { get; protected set; }
    public bool isEndRich { get; protected set; }
    public FinishBlock FinishBlock { get { return finishBlock; } }
    public float roadSize { get; protected set; }
    public float RectExpand { get { return rectExpand; } }
    /// <summary>
    /// Конструирует сцену после загрузки. Стартовые и финишные блоки , созданет нужное число блоков. 
    /// </summary>
    private void Awake()
    {
        // Global counters, coins and environment pools are reset so a reloaded scene starts from
        // clean shared state.
        EnvSyncSpawner.ClearCounter();
        Singleton<CoinController>.Instance.ClearAllCoin();
        Singleton<EnvPoolHolder>.Instance.Clear();
        isEndRich = false;

        roadPoolHolder = new GameObject("RoadPoolHolder");
        roadPoolHolder.transform.SetParent(transform);

        roadPool = new Pools.PoolList<RoadBlockPool, RoadBlock>(roadBlocksPrefabs, roadPoolHolder, 4, 10);

        foreach (var prefab in roadPreloadPrefabs)
        {
            roadPool.AddPool(prefab, roadPoolHolder, 4);
            BuildBlockInfo(prefab);
        }

        foreach (var prefab in roadBlocksPrefabs)
        {
            BuildBlockInfo(prefab);
        }

        // Start, finish and default prefabs are not pooled but still need info entries, since they
        // are built through BuildBlock too.
        BuildBlockInfo(startPrefab);
        BuildBlockInfo(finishPrefab);
        BuildBlockInfo(defaultPrefab);

        // A single finish instance is parked far to the left and hidden until IsFinishBuild reuses
        // it, so the finish can be placed only once.
        finishBlock = Instantiate(finishPrefab);
        finishBlock.transform.SetParent(roadPoolHolder.transform);
        finishBlock.transform.position = new Vector3(-5000, 0, 0);
        finishBlock.gameObject.SetActive(false);
        if (roadCellFlow != null && roadCellFlow.cellFlows.Count > 0)
        {
            foreach (var cell in roadCellFlow.cellFlows)
            {
                for (int i = 0; i < cell.roadsPrefabs.Length; ++i)
                {
                    // A prefab shared by several flows, or already pooled, is skipped so it gets
                    // one pool and one info entry.
                    if (roadPool.GetPoolByPrefab(cell.roadsPrefabs[i]) == null)
                    {
                        roadPool.AddPool(cell.roadsPrefabs[i], roadPoolHolder, cell.poolFillCount);
                        BuildBlockInfo(cell.roadsPrefabs[i]);
                    }
                }
            }

            // Sorting puts the last flow at the end; roadSize adds the width of its first prefab.
            // For example, totalSize 1000 with a block from x 0 to 40 gives 1040.
            roadCellFlow.Sort();
            var lastFlow = roadCellFlow.cellFlows[roadCellFlow.cellFlows.Count - 1];
            var firstPrefab = lastFlow.roadsPrefabs[0];
            var blockDist = firstPrefab.BlockEndPoint.x - firstPrefab.BlockStartPoint.x;
            roadSize = roadCellFlow.totalSize + blockDist;
        }
        else
        {
            roadSize = defaultRoadSize;
        }
    }

    private void BuildBlockInfo(RoadBlock roadBlock)
    {
        // The current count becomes the id, so the info lands at exactly that index.
        blockInfos.Add(roadBlock.MakeBlockInfo(blockInfos.Count));
    }

    private void OnDestroy()
    {
        foreach (var roadBlock in blockInfos)
            roadBlock.Clear();
        blockInfos.Clear();
    }

    public void Clear()
    {
        foreach (var roadbase in roadChain)
        {
            roadbase.Clear();
        }
        roadChain.Clear();

        foreach (var roadBlock in blockInfos)
            roadBlock.Clear();
        blockInfos.Clear();
        isEndRich = false;
    }

    /// <summary>
    /// Заполняет число дорожных блоков в количестве достаточном для заполненения области видимости игрока 
    /// </summary>
    private void Start()
    {
        RoadInitStart(Singleton<GameController>.Instance.level.GetPlayerViewRect());

        CancelInvoke();
    }

    /// <summary>
    /// Заполняет число дорожных блоков в количестве достаточном для заполненения области видимости игрока 
    /// </summary>
    private void RoadInitStart(Rect rect)
    {
        var road = Instantiate(startPrefab);

        road.transform.SetParent(roadPoolHolder.transform);
        // The start block begins at the origin and its x is forced back to 0 after building,
        // anchoring the whole road at x = 0.
        Vector2 pos = new Vector2(0, 0);
        road.BuildBlock(this, startPrefab, ref pos);
        road.transform.position = new Vector3(0, road.transform.position.y, road.transform.position.z);
        roadChain.AddLast(road);
    }

    /// <summary>
    /// Добавление блоков дороги вместо удаленных
    /// </summary>
    private void RoadBuild(Rect rect)
    {
        if (isEndRich)
            return;

        // The pointer resumes from the last block's world end point; with an empty chain it keeps
        // its stored value.
        if (roadChain.Count != 0)
        {
            var lastPos = (Vector2)roadChain.Last.Value.transform.position;
            var endp = lastPos + roadChain.Last.Value.BlockEndPoint;
            blockPointPos = endp;
        }

        // Snapping to whole units keeps the noise seeds, which are derived from x, stable across
        // frames.
        blockPointPos.x = (int)blockPointPos.x;
        blockPointPos.y = Mathf.FloorToInt(blockPointPos.y);

        // Termination depends on BuildBlock advancing blockPointPos by reference each time a block
        // is placed.
        while (blockPointPos.x <= rect.xMax)
        {
            if (IsFinishBuild(blockPointPos, rect))
                return;

            if (roadCellFlowID < roadCellFlow.cellFlows.Count)
            {
                // A flow fires once road progress reaches its showAt fraction; for example, x 520
                // with roadSize 1040 gives 0.5.
                if (blockPointPos.x / roadSize >= roadCellFlow.cellFlows[roadCellFlowID].showAt)
                {
                    var xPos = blockPointPos.x;
                    RoadCellFlow.CellFlow nextCell;
                    float progress;
                    do
                    {
                        var currCell = roadCellFlow.cellFlows[roadCellFlowID];
                        // The noise value is scaled to an int and wrapped; for example, 0.4567
                        // gives 456, which is 0 modulo 3 prefabs.
                        var roadPrefab = currCell.roadsPrefabs[(int)(PseodoRandom.NoiseX01((long)(blockPointPos.x * 18), PseodoRandom.SeedID.SEED_ROAD) * 1000) % currCell.roadsPrefabs.Length];
                        var nextRoad = GetRoadFromRoadPool(roadPrefab, ref blockPointPos);
                        ++roadCellFlowID;
                        if (roadCellFlowID >= roadCellFlow.cellFlows.Count)
                            break;
                        // Progress uses the x from before this burst, so every flow already due at
                        // that point is placed back to back, one block each.
                        progress = xPos / roadSize;
                        nextCell = roadCellFlow.cellFlows[roadCellFlowID];
                    }
                    while (progress >= nextCell.showAt);

                    // The loop restarts so the finish and xMax checks run against the advanced
                    // pointer.
                    continue;
                }
            }
            BuildRoadChain(ref roadChain, ref blockPointPos);
        }
    }

    private RoadBlock BuildRoadChain(ref LinkedList<RoadBlock> roadChain, ref Vector2 blockPointPos)
    {
        RoadBlock nextPrefab = null;
        if (roadChain.Count != 0)
        {
            nextPrefab = roadChain.Last.Value.GetNextChain((float)PseodoRandom.NoiseX01((long)(blockPointPos.x * 100), PseodoRandom.SeedID.SEED_ROAD));
        }

        // With an empty chain or no chained successor, the default prefab keeps the road
        // continuous.
        if (nextPrefab == null)
            nextPrefab = defaultPrefab;

        return GetRoadFromRoadPool(nextPrefab, ref blockPointPos);
    }

    private RoadBlock GetRoadFromRoadPool(RoadBlock prefab, ref Vector2 blockPointPos)
    {
        var pool = roadPool.GetPoolByPrefab(prefab);
        if (pool == null)
        {
            pool = roadPool.AddPool(prefab, roadPoolHolder, 4);
            BuildBlockInfo(prefab);
        }

        RoadBlock road = pool.GetObject(roadPoolHolder.transform);

        // BuildBlock positions the block and moves the pointer to its end; the block is then
        // appended to the field chain.
        road.BuildBlock(this, prefab, ref blockPointPos);
        roadChain.AddLast(road);
        return road;
    }

    private void RemoveRoadChain(ref LinkedList<RoadBlock> roadChain, ref Rect rect)
    {
        if (roadChain.Count > 0)
        {
            RoadBlock rblock = roadChain.First.Value;
            // At least two blocks always stay, and a block goes only once its right end, position
            // plus BlockEndPoint.x, is left of the view.
            while (roadChain.Count > 2 && rblock != null && rblock.transform.position.x + roadChain.First.Value.BlockEndPoint.x < rect.xMin)
            {
                {
                    roadChain.RemoveFirst();
                    // Pooled blocks carry a PrefabRef naming their pool; blocks without one are
                    // destroyed instead.
                    var idRef = rblock.GetComponent<PrefabRef>();
                    if (idRef != null)
                    {
                        var pool = roadPool.GetPoolByPrefab((RoadBlock)idRef.prefab);
                        pool.AddToPool(rblock);
                    }
                    else
                    {
                        Destroy(rblock.gameObject);
                    }
                }

                if (roadChain.Count == 0)
                    break;
                rblock = roadChain.First.Value;
            }
        }
    }

    bool IsFinishBuild(Vector2 blockPointPos, Rect rect)
    {
        // Past roadSize, the finish is built at the pointer and isEndRich halts all further
        // building and updates.
        if (blockPointPos.x > roadSize)
        {
            isEndRich = true;
            finishBlock.gameObject.SetActive(true);
            RoadBlock finishNext = finishBlock;
            finishNext.BuildBlock(this, finishPrefab, ref blockPointPos);
            roadChain.AddLast(finishNext);
            return true;
        }
        return false;
    }

    private void RoadUpdate()
    {
        Rect cachedVisionRect = Singleton<GameController>.Instance.level.playerViewRect;
        // Removing first returns blocks to their pools before building in the same frame.
        RemoveRoadChain(ref roadChain, ref cachedVisionRect);
        RoadBuild(cachedVisionRect);
    }

    private void Update()
    {
        if (isEndRich)
            return;
        RoadUpdate();
    }

    public RoadBlock GetRndRoad(float rand)
    {
        if (roadBlocksPrefabs.Length > 0)
            return roadBlocksPrefabs[(int)(rand * roadBlocksPrefabs.Length) % roadBlocksPrefabs.Length];
        return null;
    }

    /// <summary>
    /// Where the next block will start; it persists between frames.
    /// </summary>
    Vector2 blockPointPos = new Vector2();

    public RoadBlock.BlockInfo GetBlockInfo(RoadBlock prefab)
    {
        return blockInfos[prefab.blockInfoID];
    }

    void OnDrawGizmos()
    {
    }

    public void BuildFinish()
    {
        var r = Singleton<GameController>.Instance.level.playerViewRect;
        // Moving the rect far right makes xMax huge, so RoadBuild keeps adding blocks until the
        // pointer passes roadSize and the finish is placed.
        r.center = new Vector2(100000, r.y);
        RoadBuild(r);
    }
}
