/*
 * Placeable trap ability synced over Photon. MakeAction broadcasts SyncStart with the owner's
 * position, and every client places and arms the trap there. While armed, the trap removes itself
 * once it falls disableSelfTreshold units behind the avatar returned by GetLastOne. A qualifying
 * character that touches it causes a SyncEnd, and each client, once per arming, closes the trap,
 * records kill stats, hits the caught character and plays the close sound.
 */
using UnityEngine;

public class Trap : Ability
{
    private bool isSyncShoot;
    [SerializeField]
    private Animator myAnimator;

	public float disableSelfTreshold = 5f;

    private bool isTrigered;

    protected override void OnStart()
    {
    }

    public override void MakeAction()
    {
		// owner must be set before MakeAction, because it is read without a null check.
		Vector3 pos = owner.transform.position;
		abilitySync.photonView.RPC("SyncStart", PhotonTargets.All, new object[]
		{
			pos
		});
		PhotonNetwork.SendOutgoingCommands();
    }

    private void Update()
    {
		if (isSyncShoot)
		{
			CharAvatar lastOne = Singleton<GameController>.Instance.level.GetLastOne();
            if (lastOne != null)
            {
                // For example, with a threshold of 5 and the last avatar at x = 30, a trap left of
                // x = 25 is removed.
                if (transform.position.x < lastOne.transform.position.x - disableSelfTreshold)
                {
                    DestroyMe();
                }
            }
		}
		else
		{
			// While the trap is not armed, the base update runs instead.
			BaseUpdate();
		}
	}

	public override void DestroyMe()
    {
        isSyncShoot = false;
        base.DestroyMe();
    }

	public override void ReciveSyncStart(Vector3 pos)
	{
		base.ReciveSyncStart(pos);
        if (myAnimator == null)
        {
            myAnimator = GetComponent<Animator>();
        }
        // Re-enabling the collider and clearing isTrigered undo the previous SyncEnd, so a reused
        // trap can catch again.
        GetComponent<Collider2D>().enabled = true;
        isSyncShoot = true;
        isTrigered = false;
		transform.position = pos;
	}

	public override void ReciveSyncEnd(Vector3 pos, int photonID, int state)
	{
        // isTrigered makes the close run only once, even when several SyncEnd RPCs arrive, for
        // example from two characters touching the trap at the same moment.
        if (!isTrigered)
        {
            isTrigered = true;
            Debug.Log("ReciveSyncEnd");
            GetComponent<Collider2D>().enabled = false;
            if (myAnimator == null)
            {
                myAnimator = GetComponent<Animator>();
            }
            myAnimator.SetTrigger("CloseIt");
            Ability.SendKillStats(owner, 1, photonID, abilityInfo.name);

            if (audioFX == null)
            {
                audioFX = Singleton<SoundController>.Instance.CreateSceneAudio(gameObject);
            }
            // The sound call is told whether the caught character, or else the owner, is the local
            // player; it gets false when neither is found.
            CharAvatar characterByPhotonID = Singleton<PhotonController>.Instance.GetAvatarByPhotonID(photonID);
            if (characterByPhotonID != null)
            {
                characterByPhotonID.HitAction(CharAvatar.DeathType.NONE, photonID);
                Singleton<SoundController>.Instance.SetAbilityAudioBy(audioFX, abilityInfo.name, 2, characterByPhotonID.isLocalPlayer);
            }
            else if (owner != null)
            {
                Singleton<SoundController>.Instance.SetAbilityAudioBy(audioFX, abilityInfo.name, 2, owner.isLocalPlayer);
            }
            else
            {
                Singleton<SoundController>.Instance.SetAbilityAudioBy(audioFX, abilityInfo.name, 2, false);
            }
        }
	}

	void OnTriggerEnter2D(Collider2D collider2D)
    {
		CharSuppColliderData charSuppColliderData = collider2D.GetComponent<CharSuppColliderData>();
		if (charSuppColliderData != null && owner != charSuppColliderData.myCharAvatar)
		{
            // A hit is sent when the ability allows triggering or the touched avatar is the local
            // player or a bot, and only if that avatar can be shot at; the owner's own avatar is
            // excluded above.
            if (IsAbilityCanTrigered() || charSuppColliderData.myCharAvatar.isLocalPlayer || charSuppColliderData.myCharAvatar.isBot)
			{
				if (charSuppColliderData.myCharAvatar.IsCanBeShotAt())
				{
					abilitySync.photonView.RPC("SyncEnd", PhotonTargets.All, new object[]
					{
						transform.position,
						charSuppColliderData.myCharAvatar.photonID,
						0
					});
				}
			}
		}
    }
}
