/*
 * Edits the player's lobby name and colour, which live in PhotonController's photonLobbyData. Open
 * snapshots the current values. Each edit writes straight to the lobby data and saves it with
 * Serialize, so changes take effect at once. Cancel writes the snapshot back and saves again; OK
 * only runs the base handler.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class PopUpPlayerSetting : PopUp {

    

    [SerializeField]
    private InputField iname;
    [SerializeField]
    private Image color;

    private string cachedName = string.Empty;
    private Color cachedColor;
    public void OnDebugModeChange()
    {
    }

    public override bool Open()
    {
        iname.text = cachedName = Singleton<PhotonController>.Instance.photonLobbyData.userNameText;
        color.color = cachedColor = Singleton<PhotonController>.Instance.photonLobbyData.
            color;
        return base.Open();
    }

    public void OnNameEndEdit()
    {
        string txt = iname.text;
        // The chained assignment sets the lobby data name, the input field and
        // PhotonNetwork.playerName to the same text before saving.
        PhotonNetwork.playerName = iname.text = Singleton<PhotonController>.Instance.
            photonLobbyData.userNameText = txt;
        Singleton<PhotonController>.Instance.photonLobbyData.Serialize();
    }

    public void OnColorChange()
    {
        // Random.Range with int bounds excludes the upper bound, so any index from 0 to Length-1
        // can come up, including the current colour.
        Color nCol = 
            Singleton<GameController>.Instance.lobbyColors[UnityEngine.Random.Range(0,
            Singleton<GameController>.Instance.lobbyColors.Length)];
        color.color = Singleton<PhotonController>.Instance.photonLobbyData.
            color = nCol;
        Singleton<PhotonController>.Instance.photonLobbyData.Serialize();
    }

    public override void CancelBtnPress()
    {
        // Restores all three name targets and the colour from the snapshot taken in Open, and
        // saves them before closing.
        PhotonNetwork.playerName = iname.text = Singleton<PhotonController>.Instance.photonLobbyData.userNameText=cachedName;
        color.color = Singleton<PhotonController>.Instance.photonLobbyData.
            color = cachedColor;
        Singleton<PhotonController>.Instance.photonLobbyData.Serialize();
        base.CancelBtnPress();
    }

    public override void OkBtnPress()
    {
        base.OkBtnPress();
    }

}
