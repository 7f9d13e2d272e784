/*
 * Gives seedable integer-hash noise for repeatable values. Each function mixes its input with seed
 * values by shift, XOR and a polynomial, masks to 31 bits and maps the result to a double. SetSeed
 * swaps the seed table and derives two offsets from its first entry. SeedID picks a table entry
 * per use.
 */
using System;
using UnityEngine;

public class PseodoRandom
{

    protected static long upperSeed = 0;
    protected static long downSeed = 0;
    protected static int[] seeds = new int[] { 164, 5773, 5462, 9237, 3659, 2347, 134 };
    protected static long seed {
        get {
            return seeds[0];
        }
    }

    public static void SetSeed(int[] _seeds)
    {
        seeds = _seeds;
        upperSeed = seed % 100;
        // C# % keeps the dividend's sign, so if seeds[0] were 50, upperSeed is 50 and downSeed is
        // -50.
        downSeed = (seed - 100) % 100;
    }

    public static double UNoise01()
    {
        return UnityEngine.Random.value;
    }

    public static double NoiseX(long x)
    {

        // + binds tighter than ^, so the whole seeded sum is XORed with x.
        x = seed + (((downSeed + x) << 13) + upperSeed) ^ x;
        // The masked value m lies in [0, 2^31-1], so 1 - m/2^30 lies in (-1, 1].
        return (1.0 - ((x * (x * x * 15731 + 789221) + 1376312589) & 0x7fffffff)/1073741824.0);

    }

    public static double NoiseX01(long x)
    {     
        x = seed + (((downSeed + x) << 13) + upperSeed) ^ x;
        double v = (1.0 - ((x * (x * x * 15731 + 789221) + 1376312589) & 0x7fffffff) / 1073741824.0);
        v = v > 0 ? v : -v;
        // After the absolute value, v lies in [0, 1]. % 1 turns an exact 1 into 0, giving [0, 1).
        return v % 1;
    }

    public static double NoiseX01(long x, SeedID seedID)
    {
        // seedID indexes the table, so an array given to SetSeed needs at least six entries to
        // serve SEED_SPAWN.
        x = seeds[(int) seedID] + (((downSeed + x) << 13) + upperSeed) ^ x;
        double v = (1.0 - ((x * (x * x * 15731 + 789221) + 1376312589) & 0x7fffffff) / 1073741824.0);
        v = v > 0 ? v : -v;
        return v % 1;
    }

    public static double NoiseX01(long x, float from, float to)
    {
        double v = NoiseX01(x);
        double range = (to - from);
        double offset = range * v;
        // v is below 1, so offset is already below range, and % range changes nothing when
        // from < to. The result lies in [from, to).
        return from + offset % range;
    }

    //one parameter noise(x)
    public static double Noise1(long x)
    {
        x = (x << 13) ^ x;
        return (1.0 - ((x * (x * x * 15731 + 789221) + 1376312589) & 0x7fffffff)/1073741824.0);
    }

    //two parameter noise(x, y)
	public static double Noise(int x, int y)
	{		
	    long n = seed + (upperSeed + x) + ((downSeed + y) * 57);
	    n = (n << 13) ^ n;
	    var nn = (n * (n * n * 15731 + 789221) + 1376312589) & 0x7fffffff;
	    return (1.0 - nn/1073741824.0);
	}

    public static double Noise01(int x, int y)
    {
        long n = seed + (upperSeed + x) + ((downSeed + y) * 57);
        n = (n << 13) ^ n;
        var nn = (n * (n * n * 15731 + 789221) + 1376312589) & 0x7fffffff;
        double v = (1.0 - nn / 1073741824.0);
        return v > 0 ? v : -v;
    }

    public static int Noise100(int x, int y)
    {
        long n = seed + (upperSeed + x) + ((downSeed + y) * 57);
        n = (n << 13) ^ n;
        var nn = (n * (n * n * 15731 + 789221) + 1376312589) & 0x7fffffff;
        double v = (1.0 - nn / 1073741824.0);
        // Keeps two digits of v: 0.123456 gives 1234, and 1234 % 100 is 34. Abs turns -34 into 34,
        // so results run from 0 to 99.
        return Mathf.Abs((int)(v * 10000) % 100);
    }

    public enum SeedID {
        SEED_ROAD = 0,
        SEED_ABILITY = 1,
        SEED_COIN = 2,
        SEED_OBSTACLE = 3,
        SEED_PLATFORM = 4,
        SEED_SPAWN = 5
    }

}
