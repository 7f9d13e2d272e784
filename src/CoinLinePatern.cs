/*
 * Two coin patterns that leave coin height unchanged: the infinity one never reports an end, while
 * the line one stops once x passes its end point.
 */
using UnityEngine;

class CoinInfinityLinePatern : CoinPatern {

    public override bool YShift(ref Vector3 p, float factor)
    {
        return true;
    }

}

class CoinLinePatern : CoinPatern
{
    protected float lineSize = 2.0f;

    public override bool YShift(ref Vector3 p, float factor)
    {
        return p.x <= endPeriodPoint;
    }

    protected override void ComputePeriodData(float beginPeriodPoint, float factor, int periods)
    {
        this.beginPeriodPoint = beginPeriodPoint;
        this.factor = factor;
        this.periods = periods;
        // The line spans two units per period, scaled by factor; e.g. begin 10, factor 1.5 and 2
        // periods end at 10 + 2*1.5*2 = 16.
        this.endPeriodPoint = beginPeriodPoint + lineSize * factor * periods;
    }

}
