// Stand-in for the Photon PUN classic client (PhotonNetwork and its small types), for running the game's scripts off-engine.
// There is no game server here: the one room lives on this machine, with this client alone in it as master.
// Online calls answer a frame later through PhotonHandler; offline mode answers at once, as PUN does.
using System.Collections.Generic;
using UnityEngine;

public enum ClientState { PeerCreated, ConnectingToMasterserver, ConnectedToMaster, Joining, Joined }

public enum PhotonTargets { All, Others, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

public enum ReceiverGroup { Others, All, MasterClient }

public class RaiseEventOptions
{
    public ReceiverGroup Receivers;
}

public class RoomOptions
{
    public byte MaxPlayers;
}

public class TypedLobby
{
}

public static class PhotonNetwork
{
    public delegate void EventCallback(byte eventCode, object content, int senderId);
    public static EventCallback OnEventCall;

    public static ClientState connectionStateDetailed { get; private set; }
    public static Room room { get; private set; }
    public static PhotonPlayer player { get; } = new PhotonPlayer(-1);
    public static bool offlineMode { get; set; }
    // Alone in the room, this client is always its master.
    public static bool isMasterClient { get { return room != null; } }
    public static string playerName { get { return player.name; } set { player.name = value; } }

    // View ids as PUN hands them to the room's first player: 1001 on.
    static int lastViewID = 1000;
    static readonly Dictionary<int, object[]> instantiationData = new Dictionary<int, object[]>();

    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (offlineMode || connectionStateDetailed != ClientState.PeerCreated)
            return false;
        connectionStateDetailed = ClientState.ConnectingToMasterserver;
        PhotonHandler.Later(() => { connectionStateDetailed = ClientState.ConnectedToMaster; Engine.SendMessageToAll("OnConnectedToMaster"); });
        return true;
    }

    public static bool JoinRandomRoom()
    {
        if (connectionStateDetailed != ClientState.ConnectedToMaster)
            return false;
        // No room exists on this server but the ones this client makes, so none is there to join.
        PhotonHandler.Later(() => Engine.SendMessageToAll("OnPhotonRandomJoinFailed"));
        return true;
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        int maxPlayers = roomOptions != null ? roomOptions.MaxPlayers : 0;
        if (offlineMode && room == null)
        {
            EnterRoom(maxPlayers);
            return true;
        }
        if (offlineMode || connectionStateDetailed != ClientState.ConnectedToMaster)
            return false;
        connectionStateDetailed = ClientState.Joining;
        PhotonHandler.Later(() => EnterRoom(maxPlayers));
        return true;
    }

    static void EnterRoom(int maxPlayers)
    {
        room = new Room() { maxPlayers = maxPlayers };
        player.ID = 1;
        connectionStateDetailed = ClientState.Joined;
        Engine.SendMessageToAll("OnCreatedRoom");
        Engine.SendMessageToAll("OnJoinedRoom");
    }

    public static bool LeaveRoom(bool becomeInactive = true)
    {
        if (room == null)
            return false;
        room = null;
        player.ID = -1;
        connectionStateDetailed = ClientState.ConnectedToMaster;
        Engine.SendMessageToAll("OnLeftRoom");
        return true;
    }

    public static void Disconnect()
    {
        PhotonHandler.Clear();
        LeaveRoom();
        bool wasConnected = connectionStateDetailed != ClientState.PeerCreated;
        offlineMode = false;
        connectionStateDetailed = ClientState.PeerCreated;
        if (wasConnected)
            Engine.SendMessageToAll("OnDisconnectedFromPhoton");
    }

    public static void SendOutgoingCommands()
    {
    }

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
    {
        return Spawn(prefabName, position, rotation, data, player.ID);
    }

    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
    {
        return Spawn(prefabName, position, rotation, data, 0);
    }

    static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, object[] data, int ownerId)
    {
        GameObject prefab = room != null ? Resources.Load<GameObject>(prefabName) : null;
        if (prefab == null)
        {
            Debug.Log("PhotonNetwork: can't instantiate " + prefabName + (room == null ? ": not in a room" : ": no such resource"));
            return null;
        }
        PhotonView[] views = prefab.GetComponentsInChildren<PhotonView>();
        if (views.Length == 0)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Prefab must have a PhotonView component.");
            return null;
        }
        // The clone's Awake already reads its ids, so they are set on the prefab for the copy, then cleared.
        foreach (PhotonView view in views)
        {
            view.viewID = ++lastViewID;
            view.ownerId = ownerId;
            view.instantiationId = views[0].viewID;
        }
        instantiationData[views[0].viewID] = data;
        GameObject clone = Object.Instantiate(prefab, position, rotation);
        foreach (PhotonView view in views)
            view.viewID = view.ownerId = view.instantiationId = 0;
        return clone;
    }

    internal static object[] GetInstantiationData(int instantiationId)
    {
        object[] data = null;
        instantiationData.TryGetValue(instantiationId, out data);
        return data;
    }

    public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
    {
        // Offline mode sends no event, not even back to this client.
        if (room == null || offlineMode)
            return false;
        if (options != null && options.Receivers != ReceiverGroup.Others && OnEventCall != null)
            OnEventCall(eventCode, eventContent, player.ID);
        return true;
    }
}
