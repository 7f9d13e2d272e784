/*
 * Soul ball that, when destroyed, hides itself and plays a break effect before the base
 * destruction runs. It sends a hit over Photon when it touches another character that can be shot
 * at. The isDestroyed flag makes DestroyMe run its effects only once, whatever calls it.
 */
using UnityEngine;

public class SoulBallWeak : SoulBall
{
    int DefaultLayerID;
    [SerializeField]
    protected ParticleSystem ps;
    [SerializeField]
    protected GameObject mesh;

    //CachedData
    bool isDestroyed;

    protected override void OnStart()
    {
        base.OnStart();
        DefaultLayerID = LayerMask.NameToLayer("Default");
    }

    public override void DestroyMe()
    {
        if (isDestroyed)
            return;

        isDestroyed = true;
        isSyncShoot = false;
        // Disabling the collider and hiding the mesh first stops further hits while the particle
        // effect plays.
        GetComponent<Collider2D>().enabled = false;
        mesh.SetActive(false);

        PlaySound(2);

        // The particles and the 1.05 s delay are used only inside the player's view; off screen
        // the base destruction runs at once.
        if (Singleton<GameController>.Instance.level.IsInPlayerViewRect(transform.position.x))
        {
            ps.gameObject.SetActive(true);
            Invoke("FinalDelete", 1.05f);
        }
        else
            FinalDelete();
    }

    void FinalDelete()
    {
        base.DestroyMe();
    }

    void OnTriggerEnter2D(Collider2D collider2D)
    {
        CharSuppColliderData charSuppColliderData = collider2D.GetComponent<CharSuppColliderData>();
        if (charSuppColliderData != null && owner != charSuppColliderData.myCharAvatar)
        {
            // The hit is sent when the ability allows triggering or the touched avatar is the
            // local player or a bot. SendOutgoingCommands pushes the RPC out immediately.
            if (IsAbilityCanTrigered() || charSuppColliderData.myCharAvatar.isLocalPlayer || charSuppColliderData.myCharAvatar.isBot)
            {
                if (charSuppColliderData.myCharAvatar.IsCanBeShotAt())
                {
                    abilitySync.photonView.RPC("SyncEnd", PhotonTargets.All, new object[] { transform.position, charSuppColliderData.myCharAvatar.photonID, (int)ReciveHitState.DO_HIT });
                    PhotonNetwork.SendOutgoingCommands();
                }
            }
        }
    }
}
