/*
 * Places coins along the rail's animation curve when a seeded noise roll passes spawnChance. Spawn
 * registers the rail with the level to get the previous coin rail. GenerateCoin may then carry on
 * that rail's pattern, bridging the gap with a straight tail, and walks local x up to duration in
 * railSpawnStep increments. At each step the current CoinPatern decides whether a coin is placed.
 * When it declines, ComputeCoinPeriods skips a noise-driven gap and picks a new pattern. lastY and
 * lastSpawnedDuration stay behind for the next rail to blend from.
 */
using UnityEngine;

public class RailCoin : RailAbstract
{
    [SerializeField]
    [Tooltip("only line pattern with no voidPeriod will be generated")]
    private bool                 linePaternOnly;
    private float lastSpawnedDuration;
    private float                lastY;
    private int                  randomPeriod;
    [SerializeField]
    [Tooltip("this rail will start as previous rail end")]
    private bool                 blendWithPrevRail = true;
    [Tooltip("last rail point will be not rail end, but rail last spawned coin")]
    [SerializeField]
    private bool                 useLastSpawnAsEnd = true;
    private float                paternFactor = .9f;
    private CoinPatern           coinPatern = CoinPatern.linePatern;

    public static float          railSpawnStep     = .5f;
    public static float          periodRange       = 5;
    public static float          maxRailBlendDst   = 5;
    public static int            maxPeriodsPerPatern = 3;

    override public  float End
    {
        // With useLastSpawnAsEnd, End is the world x tied to the last coin step instead of the
        // rail's full length. The next rail measures its blend gap from it.
        get { return transform.position.x + (useLastSpawnAsEnd ? lastSpawnedDuration : duration); }
    }
    public override void Spawn(int seed)
    {
        // Mixing the truncated position into the seed gives each rail location its own repeatable
        // roll against spawnChance.
        if (spawnChance >= PseodoRandom.NoiseX01(seed + ((int)transform.position.x * 1000) + ((int)transform.position.y), PseodoRandom.SeedID.SEED_COIN))
        {
            RailCoin prev = null;
            Singleton<GameController>.Instance.level.SetLastRail(this, out prev);
            GenerateCoin(prev);
        }
    }
    #region COIN_GENERATOR
    public void GenerateCoin(RailCoin prevRail)
    {
        coinPatern = linePaternOnly ? new CoinInfinityLinePatern() : null;
        randomPeriod = 0;
        Vector3 pos = transform.position;
        float x = 0;
        //if rail should be blended with previous rail join Coins in single line
        if (blendWithPrevRail && prevRail != null && pos.x - prevRail.End < maxRailBlendDst)
        {
            if (!linePaternOnly || prevRail.coinPatern == CoinPatern.linePatern)
            {
                x = pos.x;
                if (prevRail.End + railSpawnStep > x)
                    x = prevRail.End;
                else
                    x = prevRail.End;
                // x becomes a local offset, negative when the previous End lies left of this rail.
                // For example, End 98 and pos.x 100 give x = -2, so the tail covers -2, -1.5, -1
                // and -0.5.
                x -= pos.x;
                coinPatern = prevRail.coinPatern;
                paternFactor = prevRail.paternFactor;
                ComputeTailPatern(ref x, prevRail);
            }
        }
        if (x <= duration)
        {
            Vector3 spawnPos = new Vector3(x + pos.x, animCurve.Evaluate(x) + pos.y, 0);
            //if defined patern shift is false - compute coin periods
            if (coinPatern==null || !coinPatern.YShift(ref spawnPos, paternFactor))
                ComputeCoinPeriods(ref x);
        }
        
        while (x <= duration)
        {
            ComputePatern(ref x);
            x += railSpawnStep;
        }
        // The walk stops past duration, so one step is taken back before storing the offset that
        // End reads.
        lastSpawnedDuration = x-railSpawnStep;
    }
    /// <summary>
    /// Computes patern and periods if needed
    /// </summary>
    private void ComputeCoinPeriods(ref float x)
    {
        float worldX=0;
        double offset;
        float endX;
        Vector3 railPos = transform.position;
        worldX = railPos.x;
        // Pre-incrementing randomPeriod changes the seed, so repeated calls at the same x draw
        // different noise.
        offset = PseodoRandom.NoiseX01(1894063518 - (int)x - (++randomPeriod), PseodoRandom.SeedID.SEED_COIN);
        endX = x + worldX + (float)offset * periodRange;
        x = endX - worldX;
        offset = (PseodoRandom.NoiseX01((int)x - (++randomPeriod), PseodoRandom.SeedID.SEED_COIN));
        offset = (int)(offset * 100);
        // The scaled noise chooses the pattern, and its remainder gives the period count; for
        // example, 47 gives 47 % 3 + 1 = 3.
        coinPatern = CoinPatern.GetPatern((int)offset, endX, paternFactor, (int)(offset % maxPeriodsPerPatern + 1));
    }
    /// <summary>
    /// Determine rail has periods and actually spawn coins from spawn rate if no periods should be spawned
    /// </summary>
    private void ComputePatern(ref float x)
    {
        Vector3 pos = new Vector3();
        Vector3 railPos = transform.position;
        while (x <= duration) { 
            pos.x = x + railPos.x;
            pos.y = lastY = animCurve.Evaluate(x) + railPos.y;
            // YShift may move pos.y; a false result means the pattern is spent and a gap plus a
            // new pattern are computed.
            if (coinPatern.YShift(ref pos, paternFactor))
            {
                SpawnCoin(pos);
            }
            else
                ComputeCoinPeriods(ref x);
            x += railSpawnStep;
        }
    }
    private void ComputeTailPatern(ref float x, RailCoin prevRail)
    {
        Vector3 pos = new Vector3();
        Vector3 railPos = transform.position;
        float railDst = -x;
        float firstY = prevRail.lastY;
        float endY = animCurve.Evaluate(0) + railPos.y;
        // The tail ends at this rail's start, where ComputePatern follows the curve on.
        while (x < 0)
        {
            pos.x = x + railPos.x;
            // At x = -railDst the blend weight is 1, giving the previous rail's lastY, and it
            // moves toward this curve's start as x nears 0. With railDst 2, x = -1 lands midway.
            pos.y = lastY = Mathf.Lerp(endY, firstY, -x / railDst);
            if (coinPatern.YShift(ref pos, paternFactor))
            {
                SpawnCoin(pos);
            }
            else
                break;
            x += railSpawnStep;
        }
    }
    private void SpawnCoin(Vector3 pos)
    {
        Coin coin;
        // Only the position of the coin from CoinController is set here.
        coin = Singleton<CoinController>.Instance.GenerateCoin(Coin.CoinLevel.COIN);
        coin.transform.position = pos;
        
    }
    #endregion
}
