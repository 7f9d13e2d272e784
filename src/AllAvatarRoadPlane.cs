/*
 * Draws a progress track with one marker per networked player during gameplay. Each marker's
 * horizontal position follows its avatar's world x as a fraction of the level size. Update creates
 * a player's marker the first frame that player is seen and positions it on later frames.
 * OnDisable destroys all markers, so they are rebuilt after the next enable.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class AllAvatarRoadPlane : MonoBehaviour {

    private RectTransform myRectTransform;

    [SerializeField]
    protected GameObject RoadAvatarLockPrefab;
    [SerializeField]
    private RectTransform parentCanvas;
    [SerializeField]
    private RectTransform back;
    [SerializeField]
    private float startAt = 55;

    [SerializeField]
    private float endAt;

    /// <summary>
    /// Update looks markers up by the players dictionary key, while CreateAvatar stores them under
    /// avatar.photonID.
    /// </summary>
    private Dictionary<int, RectTransform> characters = new Dictionary<int, RectTransform>();

    void Awake()
    {
        myRectTransform = GetComponent<RectTransform>();
    }

    void OnDisable()
    {
        foreach (var item in characters) {
            Destroy(item.Value.gameObject);
        }
        characters.Clear();
    }

    void CreateAvatar(CharAvatar avatar)
    {
        Sprite avatarSprite = avatar.Icon;

        GameObject marker = Instantiate(RoadAvatarLockPrefab);
        marker.transform.SetParent(transform, false);
        RectTransform markerRect = marker.GetComponent<RectTransform>();

        Image parentImg = marker.GetComponent<Image>();
        Image childBgImg = marker.transform.GetChild(0).GetComponent<Image>();

        parentImg.sprite = avatarSprite;
        childBgImg.color = avatar.photonLobbyData.color;
        if (avatar.isLocalPlayer)
        {
            // The local marker is mirrored and its background child moved down 65 units.
            marker.transform.localScale = new Vector3(-1, 1, 1);
            childBgImg.rectTransform.anchoredPosition = new Vector2(0, -65);
        }
        else
        {
            Vector3 scale = marker.transform.localScale;
            // Other markers have their current x scale flipped and go first among siblings, so
            // later siblings such as the local marker draw over them.
            marker.transform.localScale = new Vector3(-scale.x, scale.y, scale.z);
            marker.transform.SetAsFirstSibling();
        }

        characters.Add(avatar.photonID, markerRect);
        // Moved after each new marker so the background stays behind every marker.
        back.SetAsFirstSibling();
    }

    void Update()
    {
        if (GameController.Instance.gameState == GameController.GameState.GAME_PLAY)
        {
            foreach (var item in PhotonController.Instance.players)
            {
                var avatar = PhotonController.Instance.GetAvatarByPhotonID(item.Key);

                // For example, x = 50 with level size 200 gives 0.25; clamping pins players past
                // either end to 0 or 1.
                float progress = avatar.transform.position.x / GameController.Instance.level.size;

                progress = Mathf.Clamp01(progress);

                RectTransform marker = null;

                if (characters.TryGetValue(item.Key, out marker))
                {
                    // With progress 0.25, parent width 1000, own width 200 and endAt 100: 0.25 *
                    // 1100 + 55 = 330.
                    marker.anchoredPosition = new Vector2(progress * (parentCanvas.sizeDelta.x + myRectTransform.sizeDelta.x - endAt) + startAt, 0);
                }
                else
                {
                    CreateAvatar(avatar);
                }
            }


        }


    }
}
