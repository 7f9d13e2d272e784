// The start: plays the Unity player's part and no more. It fills the scene registry with the boot
// scene and "0_InitMenu" (see Scenes.cs), runs the frame loop for a few seconds of game time and
// prints the log. The game's logic is all in src/.
using System.Globalization;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 5f;
        Debug.Log("Player: saved progress in " + Application.persistentDataPath);
        WWW.redirectHost = WebHosts.Start();
        Scenes.Register();
        Scenes.BuildBoot();
        Engine.Run(seconds);
        PlayerInfo player = PlayerInfo.Instance;
        Debug.Log("Player: progress: level " + player.level + ", stars " + player.stars + ", souls " + player.souls
            + ", gems " + player.gems + ", trophies " + player.trophy);
        Debug.Log("Player: stopped after " + seconds + " s of game time");
    }
}
