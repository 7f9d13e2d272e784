/*
 * Gem pickup that stays hidden on every client once collected. It writes a key built from its x
 * position into the room's custom properties, and on enable hides itself if that key is already
 * present. It is collected by a player's support collider or by a Player-tagged avatar, and adds
 * its cost to that avatar as gems.
 */
using UnityEngine;

public class Gems : Coin
{
    void OnEnable()
    {
        // Drops any ShowUpPickedCoin call still pending from an earlier pickup.
        CancelInvoke();

        autoDestroy = true;
        var properties = PhotonNetwork.room.customProperties;
        object c = null;

        // The key uses x times ten, truncated; e.g. x 3.47 gives "G34", so gems within the same
        // tenth share one key.
        if (properties.TryGetValue("G" + (int)(transform.position.x * 10), out c))
        {
            this.gameObject.SetActive(false);
        }
    }
    // Override some methods

    protected override void ShowUpPickedCoin()
    {
        // gems don't need special green backglare
    }

    /// <summary>
    /// Helper to send event to other clients
    /// </summary>
    void hideGemsThrowNetwork()
    {
        var serverState = new ExitGames.Client.Photon.Hashtable();

        serverState.Add("G" + (int)(transform.position.x * 10), 1);

        PhotonNetwork.room.SetCustomProperties(serverState);
    }

    void OnTriggerEnter2D(Collider2D other)
    {

        CharSuppColliderData charSuppData = other.GetComponent<CharSuppColliderData>();

        if (charSuppData != null)
        {
            charSuppData.myCharAvatar.AddGems(cost);
            hideGemsThrowNetwork();
            this.gameObject.SetActive(false);
            // Runs the overridden no-op after 0.75 seconds.
            Invoke("ShowUpPickedCoin", 0.75f);
        }
        else
        {
            if (other.CompareTag("Player"))
            {
                CharAvatar trgChar = other.GetComponent<CharAvatar>();
                if (trgChar != null)
                {
                    trgChar.AddGems(cost);
                    hideGemsThrowNetwork();
                    this.gameObject.SetActive(false);
                    Invoke("ShowUpPickedCoin", 0.75f);
                }
            }
        }
    }
}
