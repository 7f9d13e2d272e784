/*
 * Static registry of level reward boosts. A boost is built with a type, label, factor and target,
 * and Integrate records it in a static dictionary and in the static field for its type. The first
 * boost of each type stays in effect until Clear resets everything. BoostCoinsXFactor and
 * BoostTrophyAtPlaceFactor read those fields and return their input unchanged when no boost of
 * their type is registered.
 */
using System.Collections.Generic;

public class BoostsForLevel
{
    public enum Type
    {
        BOOST_XSOUL,
        BOOST_SOULS_FOR_PLACE,

        BOOST_GEMS_FOR_PLACE,
        BOOST_TROPHY_FOR_PLACE,

    }

    public delegate object BoostCallback(BoostsForLevel bfl, float currentFactor);

    public string text;
    public float factor;
    public float target;

    protected static BoostsForLevel boostCoinXFactor;
    protected static BoostsForLevel boostCoinAtPlaceFactor;

    protected static BoostsForLevel boostGemsAtPlaceFactor;
    protected static BoostsForLevel boostTrophyAtPlaceFactor;

    public BoostsForLevel(Type type, string text, float factor, float target)
    {
        this.type = type;
        this.text = text;
        this.factor = factor;
        this.target = target;
    }

    static Dictionary<Type, BoostsForLevel> boosts = new Dictionary<Type, BoostsForLevel>();

    public Type type { get; protected set; }

    public void Integrate()
    {
        BoostsForLevel boostForLevel = null;
        // A second boost of a type that is already registered is ignored, so the earlier one keeps
        // applying.
        if (!boosts.TryGetValue(type, out boostForLevel))
        {
            boosts.Add(type, this);

            switch (type)
            {
                case Type.BOOST_XSOUL:
                    boostCoinXFactor = this;
                    break;
                case Type.BOOST_SOULS_FOR_PLACE:
                    boostCoinAtPlaceFactor = this;
                    break;
                case Type.BOOST_GEMS_FOR_PLACE:
                    boostGemsAtPlaceFactor = this;
                    break;
                case Type.BOOST_TROPHY_FOR_PLACE:
                    boostTrophyAtPlaceFactor = this;
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// All boost state is static, so registered boosts persist across levels until this is called.
    /// </summary>
    public static void Clear()
    {
        boosts.Clear();

        boostCoinXFactor = null;
        boostCoinAtPlaceFactor = null;

        boostGemsAtPlaceFactor = null;
        boostTrophyAtPlaceFactor = null;
    }

    public virtual object _boostCallback(BoostsForLevel bfl, float currentFactor)
    {
        return null;
    }

    public static int BoostCoinsXFactor(int coin)
    {
        if (boostCoinXFactor == null)
            return coin;
        // The result is multiplied and then truncated toward zero; for example, factor 1.5 on 7
        // coins gives 10.
        return (int)(boostCoinXFactor.factor * coin);
    }

    public static float BoostCoinsAtPlaceFactor(int place)
    {
        return 0f;
    }

    public static float BoostGemsAtPlaceFactor()
    {
        return 0f;
    }

    public static float BoostTrophyAtPlaceFactor(float trophyReward, int place)
    {
        if (boostTrophyAtPlaceFactor == null)
            return trophyReward;

        // The boost applies only when place equals the target truncated to int. For example,
        // target 1, factor 5 and reward 20 at place 1 give 25, and any other place returns 20. The
        // sum is truncated, so a reward of 20.7 also gives 25.
        if (place == (int)boostTrophyAtPlaceFactor.target)
        {
            return (int)(boostTrophyAtPlaceFactor.factor + trophyReward);
        }
        return trophyReward;
    }
}
