/*
 * Turns the panel on only when every avatar in the Photon controller's player map is in the FINISH
 * state, and leaves it on when there are no players.
 */
using UnityEngine;

public class FinishPanel : MonoBehaviour {

    [SerializeField]
    private RectTransform panel;

    void Awake() {
    }

    void OnShowCheck() {
        var showPanel = true;
        foreach (var player in Singleton<PhotonController>.Instance.players) {
            var avatar = player.Value;
            if (avatar.characterState != CharAvatar.CharacterState.FINISH) {
                showPanel = false;
                break;
            }
        }
        panel.gameObject.SetActive(showPanel);
    }
}
