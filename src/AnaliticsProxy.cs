using UnityEngine;

/// <summary>
/// The game's analytics facade. No analytics service is linked in, so events only go to the log.
/// </summary>
public static class AnaliticsProxy
{
    public static void StartRace(int race)
    {
        Debug.Log("Analitics StartRace race=" + race);
    }

    public static void EndRace(int place, int souls, int gems, int trophy, int level)
    {
        Debug.Log("Analitics EndRace place=" + place + " souls=" + souls + " gems=" + gems + " trophy=" + trophy + " level=" + level);
    }

    public static void SendUseAbility()
    {
        Debug.Log("Analitics UseAbility");
    }

    public static void SendCardTap(string cardType, string itemName)
    {
        Debug.Log("Analitics CardTap " + cardType + " " + itemName);
    }
}
