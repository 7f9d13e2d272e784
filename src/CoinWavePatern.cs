/*
 * Coin pattern that raises coins along |sin(offset * factor)| and ends after the last half-wave,
 * where the curve starts to climb again.
 */
using UnityEngine;

class CoinWavePatern : CoinPatern
{
    private float prevY;

    public override bool YShift(ref Vector3 p, float factor)
    {
        float currentX = ShifterByBeginPeriod(p.x);
        float addendum = Mathf.Abs( Mathf.Sin(currentX * factor) );
        p.y += addendum;
        // Past the end point, the first coin that is not lower than the previous one ends the
        // pattern.
        if (p.x > endPeriodPoint && addendum >= prevY)
            return false;
        prevY = addendum;

        return true;
    }

    protected override void ComputePeriodData(float beginPeriodPoint, float factor, int periods)
    {
        // prevY lives on a shared instance, so it is reset with each new range.
        prevY = 0;

        this.beginPeriodPoint = beginPeriodPoint;
        this.factor = factor;
        this.periods = periods;
        this.endPeriodPoint = beginPeriodPoint + periods * (Mathf.PI / factor);
    }
}
