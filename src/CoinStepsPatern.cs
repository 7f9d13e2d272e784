/*
 * Coin pattern that lifts coins in half-unit stairs based on their offset from the period start,
 * and ends where the line pattern would.
 */
using UnityEngine;

class CoinStepsPatern : CoinLinePatern
{
    private int steps = 3;

    public override bool YShift(ref Vector3 p, float factor)
    {
        float currentX = ShifterByBeginPeriod(p.x);
        // E.g. offset 4.7: 4.7 % 9 = 4.7, cast to 4, then 4 % 3 = 1, so y rises by 0.5.
        int step = (int) (currentX % (steps * 3)) % steps;


        float addendum = step * 0.5f;

        p.y += addendum;

        return p.x <= endPeriodPoint;
    }

    protected override void ComputePeriodData(float beginPeriodPoint, float factor, int periods)
    {
        this.beginPeriodPoint = beginPeriodPoint;
        this.factor = factor;
        this.periods = periods;
        this.endPeriodPoint = beginPeriodPoint + lineSize * factor * periods;
    }
}
