using UnityEngine;
using System.Collections.Generic;
using ExitGames.Client.Photon;

/// <summary>
/// The Photon side of the game: connection and room, every avatar in the room (players and bots,
/// by photonID), the local avatar and lobby data, the race start and the race events.
/// </summary>
public class PhotonController : Singleton<PhotonController>
{
    /// <summary>
    /// Travels on the same event channel as PhotonConstEvent, so the values start at 100.
    /// </summary>
    public enum EventCode : byte
    {
        RUN_END = 100
    }

    public Dictionary<int, CharAvatar> players = new Dictionary<int, CharAvatar>();
    [System.NonSerialized]
    public CharAvatar myAvatar;
    public PhotonLobbyData photonLobbyData = new PhotonLobbyData();
    public NetworkTest networkTest;
    public bool offlineMode = false;
    /// <summary>
    /// Set when the game plays against bots while looking online.
    /// </summary>
    public bool ccuMode = false;
    public int roomSize = 0;
    public int roomSizeAtStart = 0;

    [SerializeField]
    private string gameVersion = "1.0";

    void Awake()
    {
        InitInstance();
    }

    public override void AfterInitInstance()
    {
        photonLobbyData.DeSerialize();
        PhotonNetwork.playerName = photonLobbyData.userNameText;
        PhotonNetwork.OnEventCall = OnEvent;
    }

    public void LoadMyLobbyDataFromPlayerInfo()
    {
        photonLobbyData.DeSerialize();
        photonLobbyData.deviceName = 1;
        photonLobbyData.characterID = Singleton<PlayerInfo>.Instance.currentCharacter;
        photonLobbyData.trophy = Singleton<PlayerInfo>.Instance.trophy;
        photonLobbyData.level = Singleton<PlayerInfo>.Instance.level;
        photonLobbyData.skinParts = Singleton<PlayerInfo>.Instance.GetSkinParts();
    }

    #region connection
    /// <summary>
    /// Connects, then joins a random room or creates one of PlayerInfo.roomSize seats
    /// (OnConnectedToMaster, OnPhotonRandomJoinFailed, OnJoinedRoom).
    /// </summary>
    public void MakeRandomConnection()
    {
        roomSize = Singleton<PlayerInfo>.Instance.roomSize;
        if (PhotonNetwork.offlineMode || PhotonNetwork.room != null)
        {
            PhotonNetwork.Disconnect();
        }
        if (PhotonNetwork.connectionStateDetailed == ClientState.PeerCreated)
        {
            PhotonNetwork.ConnectUsingSettings(gameVersion);
        }
        else if (PhotonNetwork.connectionStateDetailed == ClientState.ConnectedToMaster)
        {
            PhotonNetwork.JoinRandomRoom();
        }
    }

    private void OnConnectedToMaster()
    {
        PhotonNetwork.JoinRandomRoom();
    }

    private void OnPhotonRandomJoinFailed()
    {
        PhotonNetwork.CreateRoom(null, new RoomOptions() { MaxPlayers = (byte)roomSize }, null);
    }

    /// <summary>
    /// The lobby seated the local character as a bot until now; in the room it runs as the real
    /// avatar. The master writes the level choice to room property "C0".
    /// </summary>
    private void OnJoinedRoom()
    {
        foreach (CharAvatar avatar in new List<CharAvatar>(players.Values))
        {
            if (avatar && avatar.isBot && avatar.photonLobbyData == photonLobbyData)
            {
                players.Remove(avatar.photonID);
                Destroy(avatar.gameObject);
            }
        }
        if (!myAvatar)
        {
            LoadMyLobbyDataFromPlayerInfo();
            myAvatar = Singleton<GameController>.Instance.LoadAvatar(photonLobbyData.characterID);
            myAvatar.photonLobbyData = photonLobbyData;
        }
        if (PhotonNetwork.isMasterClient)
        {
            PhotonNetwork.room.SetCustomProperties(new Hashtable() { { "C0", Singleton<GameController>.Instance.LevelSceneID } });
        }
    }

    /// <summary>
    /// Offline or debug play: without a room an offline one is made, which Photon joins at once.
    /// </summary>
    public void ForceOnJoinedRoom()
    {
        if (PhotonNetwork.room != null)
        {
            OnJoinedRoom();
            return;
        }
        PhotonNetwork.Disconnect();
        PhotonNetwork.offlineMode = true;
        PhotonNetwork.CreateRoom("offline", new RoomOptions() { MaxPlayers = Singleton<PlayerInfo>.Instance.roomSize }, null);
    }

    public void DisonectFromPhoton()
    {
        ClearData();
        PhotonNetwork.Disconnect();
    }

    /// <summary>
    /// Destroys every avatar; the lobby seats new ones.
    /// </summary>
    public void ClearData()
    {
        foreach (CharAvatar avatar in players.Values)
        {
            if (avatar)
            {
                Destroy(avatar.gameObject);
            }
        }
        players.Clear();
        myAvatar = null;
    }
    #endregion

    #region players
    public void AddPlayer(CharAvatar avatar)
    {
        players[avatar.photonID] = avatar;
        if (avatar.isLocalPlayer)
        {
            myAvatar = avatar;
        }
    }

    /// <summary>
    /// Called from the avatar's OnDestroy, so a newer avatar under the same id is kept.
    /// </summary>
    public void RemovePlayer(CharAvatar avatar)
    {
        CharAvatar registered = null;
        if (players.TryGetValue(avatar.photonID, out registered) && ReferenceEquals(registered, avatar))
        {
            players.Remove(avatar.photonID);
        }
    }

    public void RemoveNullPlayers()
    {
        foreach (int id in new List<int>(players.Keys))
        {
            if (players[id] == null)
            {
                players.Remove(id);
            }
        }
    }

    public CharAvatar GetAvatarByPhotonID(int photonID)
    {
        CharAvatar avatar = null;
        players.TryGetValue(photonID, out avatar);
        return avatar;
    }

    public bool HaveBoot()
    {
        foreach (CharAvatar avatar in players.Values)
        {
            if (avatar && avatar.isBot)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Frees a seat by destroying one bot chosen at random.
    /// </summary>
    public void RemoveRndBot()
    {
        List<CharAvatar> bots = new List<CharAvatar>();
        foreach (CharAvatar avatar in players.Values)
        {
            if (avatar && avatar.isBot)
            {
                bots.Add(avatar);
            }
        }
        if (bots.Count > 0)
        {
            CharAvatar bot = bots[Random.Range(0, bots.Count)];
            players.Remove(bot.photonID);
            Destroy(bot.gameObject);
        }
    }

    /// <summary>
    /// Once in the room, the bots pass to the local player, who runs them.
    /// </summary>
    public void ReLoadBots()
    {
        foreach (CharAvatar avatar in players.Values)
        {
            if (avatar)
            {
                avatar.RefreshOwnership();
            }
        }
    }
    #endregion

    #region race
    /// <summary>
    /// A full room starts the race by itself; a forced start runs with whoever is seated. The
    /// number of runners at the start is kept for the trophy count.
    /// </summary>
    public void CheckIfWeCanStartLevel(bool force)
    {
        if (!myAvatar || Singleton<GameController>.Instance.gameState != GameController.GameState.GAME_LOBBY)
        {
            return;
        }
        if (!force && players.Count < roomSize)
        {
            return;
        }
        RemoveNullPlayers();
        roomSizeAtStart = players.Count;
        Singleton<GameController>.Instance.PlayLevel();
    }

    public void RaiseEvent(EventCode code, object content, ReceiverGroup receivers)
    {
        // Offline mode sends no events, so the handler is called here, as Finish does for its own.
        if (PhotonNetwork.offlineMode)
        {
            OnEvent((byte)code, content, PhotonNetwork.player.ID);
        }
        else
        {
            PhotonNetwork.RaiseEvent((byte)code, content, true, new RaiseEventOptions() { Receivers = receivers });
        }
    }

    private void OnEvent(byte eventCode, object content, int senderId)
    {
        switch (eventCode)
        {
            case (byte)PhotonConstEvent.START_FINISH_TIMER:
                StartFinishTimer(content);
                break;
            case (byte)PhotonConstEvent.PLAYER_FINISH_EVENT:
                OnFinishLevelEvent((object[])content);
                break;
            case (byte)EventCode.RUN_END:
                AddToFinishOrder((int)content);
                break;
        }
    }

    /// <summary>
    /// The master keeps the finish order in room property "fp", photonIDs from first place on.
    /// </summary>
    private void AddToFinishOrder(int photonID)
    {
        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }
        object value = null;
        List<int> order = PhotonNetwork.room.customProperties.TryGetValue("fp", out value) ? new List<int>((int[])value) : new List<int>();
        if (!order.Contains(photonID))
        {
            order.Add(photonID);
            PhotonNetwork.room.SetCustomProperties(new Hashtable() { { "fp", order.ToArray() } });
        }
    }

    public void StartFinishTimer(object data)
    {
        if (Singleton<GameController>.Instance.level != null)
        {
            Singleton<GameController>.Instance.level.ActivateFinishTimer();
        }
    }

    /// <summary>
    /// data is CharAvatar.GetFinishArrayInfo: photonID, souls, gems, kills, deaths, time.
    /// SetFinishData takes deaths before kills.
    /// </summary>
    public void OnFinishLevelEvent(object[] data)
    {
        CharAvatar avatar = GetAvatarByPhotonID((int)data[0]);
        if (avatar != null)
        {
            avatar.SetFinishData((int)data[1], (int)data[2], (int)data[4], (int)data[3], (float)data[5]);
        }
    }
    #endregion
}
