/*
 * Runs the pre-match lobby: counts down waitDuration, tops empty seats up with bots on random
 * timers while this client is master, swaps between online and offline panels as the Photon
 * connection changes, and shows the level, its difficulty and rotating challenge messages. Show
 * resets the timers and schedules the invoke chains; Update advances the timers each frame, forces
 * the start when the wait runs out and rebuilds the player card grid; OnDisable cancels every
 * invoke and destroys the cards and message.
 */
using UnityEngine;
using Photon;
using UnityEngine.UI;
using System.Collections.Generic;

public class LobbyMenu : AbstractMenu {
	public LobbyInfoPanel lobbyInfoPanelPrefab;
	[SerializeField]
	protected float panelW = 190;
	[SerializeField]
	protected float panelH = 190;
	[SerializeField]
	private Text connectedCounterText;
	[SerializeField]
	private Text WaitText;
	[SerializeField]
	private Text levelName;
	[SerializeField]
	private Image levelPreview;
	[SerializeField]
	private Button forcePlayBtn;
	
	protected Dictionary<int,LobbyInfoPanel> panels = new Dictionary<int,LobbyInfoPanel>();
	/// <summary>
	/// Scratch set rebuilt each frame: it starts with every panel key, keys that get laid out are
	/// removed, and what remains is destroyed.
	/// </summary>
	private Dictionary<int,int> unusedPanels = new Dictionary<int,int>(20);

	/// <summary>
	/// Seconds waited in the lobby, frozen once the forced start fires;
	/// SetOfflineModeMenuActive(true) zeroes it, so the countdown does not run down while the
	/// offline panel is shown.
	/// </summary>
	private float time = 0;
	private float endUpTimer = 0;
	private float disconnecTime = 0;

	[SerializeField]
	private RectTransform offlineModeMenu;
	[SerializeField]
	private RectTransform onlineModeMenu;

	[SerializeField]
	private Image difficultImage;
	[SerializeField]
	private Text difficultText;

    private bool callForceplay = false;

	private string waitTail = string.Empty;
	private string connectText = "Wait";

	[SerializeField]
	private float waitDuration = 12f;
	private bool isBotReloaded = false;
	private bool cachedOfflineState = false;
	/// <summary>
	/// Grace window set to 0.5 s by TryToRecconect and drained in Update; while positive, requests
	/// to hide the offline panel are ignored.
	/// </summary>
	private float reconnecting = 0;
	private float cachedWaitDuration = 0;

	[SerializeField]
	private Vector2 addBotTresholdRange = new Vector2(1f,4f);

	/// <summary>
	/// Countdown value at the last start check; Update checks again whenever the countdown moves
	/// more than 2 away from it.
	/// </summary>
	private int prevTime = 0;
	/// <summary>
	/// For the first 5 s of a lobby the panel switch waits, unless debug or offline mode applies at
	/// once.
	/// </summary>
	private bool firstSwitch = true;

	[SerializeField]
	private float shiftCards = 175;

	public override void OnAwake() {
		base.OnAwake ();
		cachedWaitDuration = waitDuration;
	}

	private int showBanerEvery = 1;
	public override void Show() {
		CommercialController.Instance.EndUpAllCommercial ();
		// Pre-increment: with showBanerEvery 1 the first Show brings counter to 1 and skips, the
		// second reaches 2, shows the banner and resets, so it appears on every second lobby.
		if( (++counter) > showBanerEvery ) {
			counter = 0;
			CommercialController.Instance.ShowBanner ();
		}

		challangeCount = 0;
		if( lastMess != null ) {
			Destroy( lastMess.gameObject );
		}
		lastMess = null;
		CancelInvoke("ShowChallange");
		Invoke("ShowChallange", 0.1f);

		levelPreview.color = Color.gray;
		levelPreview.sprite = null;

		SetOfflineModeMenuActive (false);
		waitDuration = cachedWaitDuration;
		base.Show ();

		isBotReloaded = false;

		CancelInvoke("RefreshWaitText");
		InvokeRepeating("RefreshWaitText", 0.5f, 0.5f);
		levelName.text = string.Empty;
		levelPreview.gameObject.SetActive (false);
        callForceplay = false;
		firstSwitch = true;

		time = disconnecTime = endUpTimer = 0;

		// Seeds the local character as a placeholder bot when no players exist, then adds opening
		// bots after 2, 3 or 4 s, since the integer Random.Range excludes 5.
		AddTmpMainCharAsBot ();
		CancelInvoke ("AddVirtualRandomPlayer");
		CancelInvoke ("AddStartPlayers");
		Invoke ("AddStartPlayers", Random.Range (2, 5));

		Singleton<PhotonController>.Instance.networkTest.StartNetworkCheck ();
		forcePlayBtn.interactable = true;
	}

	private void AddTmpMainCharAsBot() {
		if( Singleton<PhotonController>.Instance.players.Count == 0 ) {
			Singleton<PhotonController>.Instance.LoadMyLobbyDataFromPlayerInfo();

			CharAvatar bot = Singleton<GameController>.Instance.LoadBot(Singleton<PhotonController>.Instance.photonLobbyData.characterID, false);
			if( bot != null ) {
				bot.gameObject.AddComponent<CharBot>();
				bot.isBot = true;
				bot.photonLobbyData = Singleton<PhotonController>.Instance.photonLobbyData;
				Singleton<PhotonController>.Instance.AddPlayer( bot );
			}
		}
	}

	private void AddStartPlayers() {
		// The 1 or 2 opening bots are only added past PeerCreated, with the online panel shown and
		// this client as master; passing false skips the game-state check. The recurring bot chain
		// is scheduled either way.
		if( PhotonNetwork.connectionStateDetailed != ClientState.PeerCreated ) {
			if( onlineModeMenu.gameObject.activeSelf && PhotonNetwork.isMasterClient ) {
				if(!Singleton<PhotonController>.Instance.offlineMode || (Singleton<PhotonController>.Instance.ccuMode && Singleton<PhotonController>.Instance.networkTest.isNetworkAwailable ) ) {
					int botCount = Random.Range(1, 3);
					for(int i = 0; i < botCount; i ++) {
						AddVirtualRandomPlayer(false);
					}
				}
			}
		}
		Invoke ("AddVirtualRandomPlayer", Random.Range (addBotTresholdRange.x, addBotTresholdRange.y) + 2 * Singleton<PhotonController>.Instance.players.Count);
	}

	private void AddVirtualRandomPlayer() {
		AddVirtualRandomPlayer (true);
	}

	private void AddVirtualRandomPlayer(bool lobbyCheck) {
		// Leaving the lobby cancels every invoke on this component, ending this chain together
		// with the wait-text and challenge timers.
		if ( Singleton<GameController>.Instance.gameState != GameController.GameState.GAME_LOBBY && lobbyCheck) {
			CancelInvoke();
			return;
		}

		bool skipAddBot = false;
		if (Singleton<PhotonController>.Instance.players.Count < Singleton<PhotonController>.Instance.roomSize) {
			if(PhotonNetwork.connectionStateDetailed != ClientState.PeerCreated) {
				if (Singleton<PhotonController>.Instance.networkTest.isNetworkAwailable) { 
					if(onlineModeMenu.gameObject.activeSelf && PhotonNetwork.isMasterClient) {
						if(!Singleton<PhotonController>.Instance.offlineMode || (Singleton<PhotonController>.Instance.ccuMode && Singleton<PhotonController>.Instance.networkTest.isNetworkAwailable ) ) {
							// With one seat left, the remaining wait rations the bot: under 10 s
							// without HaveBoot() the seat stays open; under 5 s otherwise a bot is
							// added, after a random bot is removed one time in four; earlier, a
							// random bot is removed one time in three and one added, and otherwise
							// five times in six none is added.
							if (Singleton<PhotonController>.Instance.players.Count >= Singleton<PhotonController>.Instance.roomSize - 1) {
								if( waitDuration - time < 10 && !Singleton<PhotonController>.Instance.HaveBoot() ) {
									skipAddBot = true;
								} else if (waitDuration - time < 5) {
									if(Random.Range(0, 4) == 0) {
										Singleton<PhotonController>.Instance.RemoveRndBot ();
									} else if(Random.Range(0, Mathf.Max( 1, (int)( waitDuration - time ) ) ) != 0) {
										skipAddBot = false;
									}
								} else {
									if(Random.Range(0, 3) == 0) {
										Singleton<PhotonController>.Instance.RemoveRndBot ();
									} else {
										if(Random.Range(0, 6) != 0) {
											skipAddBot = true;
										}
									}
								}
							}

							// The bot is added only when skipAddBot stays false; the flag set
							// above blocks adding.
							if( !skipAddBot ) {
								PhotonLobbyData lobbyData = new PhotonLobbyData( true, false );
								CharAvatar bot = Singleton<GameController>.Instance.LoadBot(lobbyData.characterID, false);
								if( bot != null ) {
									bot.gameObject.AddComponent<CharBot>();
									bot.isBot = true;
									bot.photonLobbyData = lobbyData;
									Singleton<PhotonController>.Instance.AddPlayer( bot );

									Singleton<PhotonController>.Instance.CheckIfWeCanStartLevel(false);	
								}
							}
						}
					}
				}
			}
		}
		// The chain reschedules itself on every call, including calls that add nothing, so bots
		// keep being tried until the game state leaves the lobby.
		Invoke ("AddVirtualRandomPlayer", Random.Range (addBotTresholdRange.x, addBotTresholdRange.y) + 2 * Singleton<PhotonController>.Instance.players.Count);
	}


	private void RefreshWaitText() {
		waitTail += ".";
		if( waitTail.Length > 3 ) {
			waitTail = string.Empty;
		}
		// Runs every 0.5 s; while joined, Update only sets connectText, so the countdown label
		// changes at this pace.
		WaitText.text = connectText;
	}

	private void SetOfflineModeMenuActive(bool isActive) {
		// Hide requests are ignored during the reconnect grace period so the offline panel set by
		// OnRecconectPress stays up.
		if (reconnecting > 0 && !isActive) {
			return;
		}

		if( Singleton<PhotonController>.Instance.ccuMode && Singleton<PhotonController>.Instance.networkTest.isNetworkAwailable) {
			isActive = false;
		}

		offlineModeMenu.gameObject.SetActive (isActive);
		onlineModeMenu.gameObject.SetActive (!isActive);
		if( isActive ) {
			// Update calls this every frame, so the data reset and re-seeding of the local bot are
			// limited to a state change, a 5 s wait or an empty player list, while the timers are
			// zeroed on every call.
			if( cachedOfflineState != isActive || time >= 5 || Singleton<PhotonController>.Instance.players.Count == 0) {
				Singleton<PhotonController>.Instance.ClearData();

				Singleton<PhotonController>.Instance.offlineMode = isActive;
				AddTmpMainCharAsBot();

				cachedOfflineState = isActive;
			}
			time = 0;
			endUpTimer = 0;
		}

	}

	private void TryToRecconect() {
		reconnecting = 0.5f;

			disconnecTime = 0;
			endUpTimer = 0;
			OnRecconectPress();
	}


	private void OnDisable() {
		if( lastMess != null ) {
			Destroy( lastMess.gameObject );
		}
		lastMess = null;

		if (CommercialController.IsExist) {
			CommercialController.Instance.HideBanner ();
		}
        reconnecting = 0;
		CancelInvoke();

		if (panels != null) {
			// Cards are destroyed and the map emptied, so the next Update recreates them from the
			// current players.
			foreach(KeyValuePair<int, LobbyInfoPanel> kvp in panels) {
				Destroy(kvp.Value.gameObject);
			}
			panels.Clear ();
		}
	}

	public void PlayWithNoChecking() {
		if(Singleton<PlayerInfo>.Instance.debugMode) {
			Singleton<PhotonController>.Instance.offlineMode = true;
		}

		// In debug or offline mode ForceOnJoinedRoom runs before the forced start check; the
		// button is then disabled so the start cannot be requested twice.
		if( Singleton<PlayerInfo>.Instance.debugMode || Singleton<PhotonController>.Instance.offlineMode ) {
			Singleton<PhotonController>.Instance.ForceOnJoinedRoom ();
		}
		Singleton<PhotonController>.Instance.CheckIfWeCanStartLevel(true);
		forcePlayBtn.interactable = false;
	}

	public void RunWithBots() {
		// Leaves the room and drops a live connection before switching Photon to offline mode,
		// then creates a local room sized by PlayerInfo.roomSize and forces the start.
		PhotonNetwork.LeaveRoom ();
        if (!PhotonNetwork.offlineMode) {
            PhotonNetwork.Disconnect();

        }
        PhotonNetwork.offlineMode = true;
        PhotonNetwork.CreateRoom("offline", new RoomOptions() { MaxPlayers = Singleton<PlayerInfo>.Instance.roomSize }, null);

		Singleton<PhotonController>.Instance.CheckIfWeCanStartLevel (true);
	}

	public void ToMainMenu() {
		Singleton<MTaskController>.Instance.OnEndRound ();

		var p = Singleton<PopUpController>.Instance.ShowPopUp ("Warning2", true);
		p.okBtnCallback = ToMainMenuNoCheck;

		Singleton<GUIController>.Instance.OnWarningPlay();
	}

	public void ToMainMenuNoCheck() {
		Singleton<MTaskController>.Instance.OnEndRound ();
		Singleton<PopUpController>.Instance.CloseFrontPopUp ();
		Singleton<PhotonController>.Instance.DisonectFromPhoton();
		Singleton<GameController>.Instance.ToMainMenu();
	}

	public void OnRecconectPress() {
		// The level label is saved and restored around the reconnect so its text survives the call
		// and the panel switch.
		string lvlname = levelName.text;
        
		Singleton<GameController>.Instance.ConnectToLvl(false);
		SetOfflineModeMenuActive (true);
		levelPreview.gameObject.SetActive (true);
		levelName.text = lvlname;
	}

	[SerializeField]
	private Text disconnectTimerText;
	[SerializeField]
	private Text disconnectStatusText;

	private int counter = 0;
	private int challangeCount = 0;

	[SerializeField]
	private TopPopChallangeMess messprefab;
	private TopPopChallangeMess lastMess = null;
	private void ShowChallange() {
		
		if( lastMess != null ) {
			Destroy( lastMess.gameObject );
		}
		lastMess = null;

		// Each call schedules the next while fewer than 2 have run, giving three messages at 0.1,
		// 5.6 and 11.1 s for indexes 0, 1 and 2; the first two last 5 s and the third 10 s.
		if (challangeCount < 2) {
			Invoke ("ShowChallange", 5.5f);
		}

		IMChallange challange = Singleton<MTaskController>.Instance.GetChallange (challangeCount ++);
		if (challange != null) {
			lastMess = Instantiate(messprefab);
			lastMess.willCached = false;
			challange.GenerateTopMess (lastMess, challangeCount <= 2 ? 5f : 10f);
		}
	}

	[SerializeField]
	private Color[] difficultColors;
	// Update is called once per frame
	void Update () {
		if (PhotonNetwork.connectionStateDetailed == ClientState.Joined && !isBotReloaded) {
			isBotReloaded = true;
			Singleton<PhotonController>.Instance.ReLoadBots();
		}

		reconnecting -= Time.deltaTime;

		if (!callForceplay) {
			time += Time.deltaTime;
		}
		// Once the wait runs out the start is forced a single time if joined with the online panel
		// shown; otherwise Photon is disconnected, and from 10 s later Disconnect is also called
		// every frame.
		if (time >= waitDuration) {
			endUpTimer += Time.deltaTime;
			if( endUpTimer >= 10 ) {
				PhotonNetwork.Disconnect();
			}

			if( onlineModeMenu.gameObject.activeSelf && PhotonNetwork.connectionStateDetailed == ClientState.Joined) {
                if (!callForceplay)
                {
                    callForceplay = true;
                    PlayWithNoChecking();
                }
			} else {
				Singleton<PhotonController>.Instance.DisonectFromPhoton();
			}
		}

		bool isDebug = Singleton<PlayerInfo>.Instance.debugMode || Singleton<PhotonController>.Instance.offlineMode;

		if( Singleton<PhotonController>.Instance.offlineMode ) {
			if( !Singleton<PhotonController>.Instance.ccuMode || !Singleton<PhotonController>.Instance.networkTest.isNetworkAwailable) {
				// Offline, a 10 s countdown runs before TryToRecconect resets it; at 3.2 s the
				// label shows Ceil(6.8) = 7.
				disconnecTime += Time.deltaTime;
				if( disconnecTime > 10 && !callForceplay) {
					TryToRecconect();
				}
				disconnectTimerText.text = ((int)Mathf.Ceil( 10 - disconnecTime )).ToString();
				
				if (PhotonNetwork.connectionStateDetailed == ClientState.Joined && disconnecTime >= 1 ) {
					disconnectStatusText.text = "game server\nlost connection...";
				} else {
					disconnectStatusText.text = "connecting...";
				}
			}
		}

		if (firstSwitch) {
			if (time >= 5 || isDebug ) {
				firstSwitch = false;
				SetOfflineModeMenuActive (PhotonNetwork.connectionStateDetailed == ClientState.PeerCreated || isDebug);
			}
		} else {
			SetOfflineModeMenuActive (PhotonNetwork.connectionStateDetailed == ClientState.PeerCreated || isDebug);
		}

		//label info
		object levelID = null;
		if( PhotonNetwork.room != null ) {
			// The room property "C0" supplies the level ID, falling back to the local scene ID;
			// the (int) casts below need it to hold a boxed int.
			PhotonNetwork.room.customProperties.TryGetValue("C0", out levelID );
		}
		if( levelID == null ) {
			levelID = Singleton<GameController>.Instance.LevelSceneID;
		}
		levelName.text = Singleton<LocalizationController>.Instance.GetStr( Singleton<GameController>.Instance.GetLevelNameByLevelID( (int)levelID ) );

		int difficult = Singleton<GameController>.Instance.GetLevelDifficultByLevelID( (int)levelID );
		// 1 is medium and 2 hard; any other value shows easy, so difficultColors needs at least
		// three entries.
		switch( difficult ) {
		case 1:
			difficultImage.color = difficultColors[1];
			difficultText.text = Singleton<LocalizationController>.Instance.GetStr( "MEDIUM" );	
			break;
		case 2:
			difficultImage.color = difficultColors[2];
			difficultText.text = Singleton<LocalizationController>.Instance.GetStr( "HARD" );	
			break;
		case 0:
		default:
			difficultImage.color = difficultColors[0];
			difficultText.text = Singleton<LocalizationController>.Instance.GetStr( "EASY" );	
			break;
		}

		levelPreview.gameObject.SetActive (true);
		levelPreview.sprite = Singleton<GameController>.Instance.GetLevelPreviewByLevelID ((int)levelID);
		if (levelPreview.sprite != null) {
			levelPreview.color = Color.white;
		} else {
			levelPreview.color = Color.gray;
		}

		int lastTimeRest = (int)Mathf.Ceil (waitDuration - time);
		if (lastTimeRest < 0) {
			lastTimeRest = 0;
		}

		if (PhotonNetwork.connectionStateDetailed == ClientState.Joined) {
			connectText = lastTimeRest.ToString ();
			// Checks run when the countdown has moved 3 or more from the last checked value, for
			// example at 12, 9, 6, 3 and 0.
			if (Mathf.Abs (lastTimeRest - prevTime) > 2) {
				prevTime = lastTimeRest;
				Singleton<PhotonController>.Instance.CheckIfWeCanStartLevel (false);
			}
		} else {
			connectText = lastTimeRest.ToString ();
			WaitText.text = connectText;
		}

		//UPDATE PANELS
		int _x = 0, _y = 0;
		float h = -shiftCards;

		// Seat count comes from the room's maxPlayers, else PlayerInfo.roomSize, and never falls
		// below the player count.
		int roomSize = PhotonNetwork.room != null && PhotonNetwork.room.maxPlayers > 0 ? PhotonNetwork.room.maxPlayers : Singleton<PlayerInfo>.Instance.roomSize;
		roomSize = Mathf.Max (roomSize, Singleton<PhotonController>.Instance.players.Count);
		if (roomSize <= 3) {
			h = -(shiftCards + 100);
		}

		// Up to 3 seats sit in one row lowered by 100; larger rooms put roomSize / 2 in the first
		// row and the rest in the second. shiftX centres each row: with roomSize 5 and panelW 190
		// the first row sits at x -95 and 95, the second at -190, 0 and 190.
		int PanelsInRow = roomSize <= 3 ? roomSize : roomSize / 2;
		float shiftX = (PanelsInRow - 1) / 2.0f * panelW;

		unusedPanels.Clear ();
		foreach(KeyValuePair<int, LobbyInfoPanel> kvp in panels) {
			unusedPanels.Add(kvp.Key, kvp.Key);
		}
		connectedCounterText.text = Singleton<PhotonController>.Instance.players.Count + "/" + roomSize;
		int counter = 0;
		foreach(KeyValuePair<int, CharAvatar> kvp in Singleton<PhotonController>.Instance.players) {
			LobbyInfoPanel panel = null;
			// Player cards are keyed by photonID and empty-seat cards by the negated seat index,
			// so a card is reused while its key persists.
			if (!panels.TryGetValue (kvp.Value.photonID, out panel)) {
				panel = Instantiate(lobbyInfoPanelPrefab);

				panels.Add(kvp.Value.photonID, panel);
				panel.transform.SetParent( transform, false );
			}

				panel.rectTransform.anchoredPosition = new Vector3 (_x * panelW - shiftX, -_y * panelH + panelH + h, 0);
			panel.SetData( kvp.Value.photonLobbyData, false, kvp.Key);

			unusedPanels.Remove(kvp.Value.photonID);

			// The _y == 0 test lets the grid wrap only once, so seats beyond the first row all go
			// to the second.
			if (++_x >= PanelsInRow && _y == 0) {
				_x = 0;
				_y ++;
				shiftX = (roomSize - PanelsInRow - 1) / 2.0f * panelW;
			}
			counter ++;
		}

		for (; counter < roomSize; counter ++) {
			LobbyInfoPanel panel = null;
			if (!panels.TryGetValue (-counter, out panel)) {
				panel = Instantiate(lobbyInfoPanelPrefab);

				panels.Add(-counter, panel);
				panel.transform.SetParent( transform, false );
			}

			panel.rectTransform.anchoredPosition = new Vector3 (_x * panelW - shiftX, -_y * panelH + panelH + h, 0);

			unusedPanels.Remove(-counter);
			if (++_x >= PanelsInRow && _y == 0) {
				_x = 0;
				_y ++;
				shiftX = (roomSize - PanelsInRow - 1) / 2.0f * panelW;
			}
		}


		#region Clean Unused Panels
		// Cards whose key was not used this frame, such as one for a departed player or a removed
		// seat, are destroyed.
		foreach(KeyValuePair<int, int> kvp in unusedPanels) {
			LobbyInfoPanel panel = null;
			if( panels.TryGetValue(kvp.Key, out panel)) {
				panels.Remove(kvp.Key);
				Destroy( panel.gameObject );
			}
		}
		#endregion

		BoostsForLevel.Clear ();
		for (int i = 0; i < Singleton<PhotonController>.Instance.photonLobbyData.boostsForLevel.Count; i ++) {
			Singleton<PhotonController>.Instance.photonLobbyData.boostsForLevel [i].Integrate ();
		}

	}
}
