/*
 * Shows a purchase state by swapping the child image's sprite and tinting that image and the child
 * text the same colour. Awake looks up both references, so SetPurchaseStatus relies on Awake
 * having run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class PaidStatusBar : MonoBehaviour {

    [SerializeField]
    Sprite[] statusIcons;

    public enum Status
    {
        OWNED,
        INAPP,
        LOCKED
    }
    Image icon;
    Text part;
    [SerializeField]
    Color[] statusColors;

    void Awake()
    {
        icon = GetComponentInChildren<Image>();
        part = GetComponentInChildren<Text>();
    }

    public void SetPurchaseStatus(Status status)
    {
        // On an inactive object the call returns early and keeps the previous look.
        if (!gameObject.activeSelf)
            return;

        switch (status)
        {
            case Status.OWNED: 
                icon.sprite = statusIcons[1];
                icon.color = statusColors[1];
                part.color = statusColors[1];
                break;
            case Status.INAPP: 
                icon.sprite = statusIcons[0];
                icon.color = statusColors[0];
                part.color = statusColors[0];
                break;
            // LOCKED reuses sprite slot 1 like OWNED and differs only by colour slot 2, so
            // statusColors needs at least three entries.
            case Status.LOCKED:
                icon.sprite = statusIcons[1];
                icon.color = statusColors[2];
                part.color = statusColors[2];
                break;
            default: break;
        }

        // Resizes the image to the pixel size of the sprite just assigned.
        icon.SetNativeSize();
    }
}
