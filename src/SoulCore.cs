/*
 * Core of a soul that each character can touch at most once per activation. When a character other
 * than the owner touches it, and neither that character nor the owner is in the START state, the
 * enemy soul pickup is passed to AbilitiesController. Setting ownerID also records the owner as
 * having touched the core, so the owner never triggers it.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoulCore : MonoBehaviour
{
    public Renderer myRenderer;

    int _ownerID = -1;
    /// <summary>
    /// Photon IDs that have touched the core; it is cleared in OnEnable so a pooled reuse starts
    /// empty, and then the owner is added through the setter.
    /// </summary>
    List<int> collectedStats = new List<int>();

    public int ownerID
    {
        get
        {
            return _ownerID;
        }
        set
        {
            _ownerID = value;
            collectedStats.Add(ownerID);
        }
    }

    void OnEnable()
    {
        myRenderer = GetComponent<Renderer>();
        collectedStats.Clear();
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        CharSuppColliderData myCharSuppColliderData = other.GetComponent<CharSuppColliderData>();

        if (myCharSuppColliderData != null)
        {
            // A repeat touch by the same ID returns here.
            for (int i = 0; i < collectedStats.Count; i++)
            {
                if (collectedStats[i] == myCharSuppColliderData.myCharAvatar.photonID)
                {
                    return;
                }
            }

            // The ID is recorded before the owner and state checks, so a touch that does not pick
            // up the soul still uses up that character's one touch.
            collectedStats.Add(myCharSuppColliderData.myCharAvatar.photonID);

            if (ownerID != myCharSuppColliderData.myCharAvatar.photonID)
            {
                CharAvatar charAvatar = null;
                // If the owner is not among the players, nothing happens.
                if (Singleton<PhotonController>.Instance.players.TryGetValue(ownerID, out charAvatar))
                {
                    if (charAvatar.characterState != CharAvatar.CharacterState.START && myCharSuppColliderData.myCharAvatar.characterState != CharAvatar.CharacterState.START)
                        Singleton<AbilitiesController>.Instance.PickEnemySoul(this, myCharSuppColliderData.myCharAvatar);
                }
            }
        }
    }
}
