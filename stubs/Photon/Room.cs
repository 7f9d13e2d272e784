// Stand-in for Photon PUN classic's RoomInfo, Room, PhotonPlayer and ExitGames' Hashtable, for running the game's scripts off-engine.
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class RoomInfo
{
    public Hashtable customProperties { get; } = new Hashtable();
}

public class Room : RoomInfo
{
    public int maxPlayers { get; set; }

    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        foreach (KeyValuePair<object, object> property in propertiesToSet)
            customProperties[property.Key] = property.Value;
    }
}

public class PhotonPlayer
{
    public int ID { get; internal set; }
    public string name { get; set; } = string.Empty;

    internal PhotonPlayer(int id)
    {
        ID = id;
    }
}

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
    }
}
