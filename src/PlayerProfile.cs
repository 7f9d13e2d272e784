using UnityEngine;

/// <summary>
/// Leaderboard facade. No leaderboard service is linked in, so scores only go to the log.
/// </summary>
public class PlayerProfile : Singleton<PlayerProfile>
{
    void Awake()
    {
        InitInstance();
    }

    public void PostScore(int score, bool showLeaderboard)
    {
        Debug.Log("PostScore " + score + " showLeaderboard=" + showLeaderboard);
    }
}
