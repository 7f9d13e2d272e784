/*
 * Picks one of three shared coin-pattern instances by ID, sets its start, factor, period count and
 * end point, and returns it. Its YShift may raise a coin position and reports whether that x is
 * still inside the pattern. The instances are static and reused, so each GetPatern call overwrites
 * the range set by the previous call on the same pattern.
 */
using UnityEngine;

abstract class CoinPatern
{
    public static CoinLinePatern linePatern = new CoinLinePatern();

    /// <summary>
    /// Index 0 must stay the line pattern, because GetLinePatern asks for ID 0.
    /// </summary>
    protected static CoinPatern[] CoinPaternArray = { linePatern, new CoinWavePatern(), new CoinStepsPatern() };

    protected float beginPeriodPoint;
    protected float endPeriodPoint;
    protected float factor = 1.0f;
    protected int periods = 1;

    public static CoinPatern GetPatern(int paternID, float beginPeriodPoint, float factor, int periods)
    {
        // The modulo wraps the ID; e.g. ID 4 over three patterns picks index 1, the wave.
        CoinPatern patern = CoinPaternArray[paternID % CoinPaternArray.Length];
        patern.ComputePeriodData(beginPeriodPoint, factor, periods);
        return patern;
    }

    public static CoinPatern GetLinePatern(float beginPeriodPoint, float factor, int periods)
    {
        return CoinPatern.GetPatern(0, beginPeriodPoint, factor, periods);
    }

    protected float ShifterByBeginPeriod(float x)
    {
        return x - beginPeriodPoint;
    }

    public abstract bool YShift(ref Vector3 p, float factor);
    
    protected virtual void ComputePeriodData(float beginPeriodPoint, float factor, int periods) {
        this.beginPeriodPoint = beginPeriodPoint;
        this.factor = factor;
        this.periods = periods;
        this.endPeriodPoint = beginPeriodPoint + factor * periods;
    }

    public virtual float EndPeriodPoint() {
        return this.endPeriodPoint;
    }

}
