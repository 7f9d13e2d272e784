using UnityEngine;

/// <summary>
/// Relays Photon RPCs and instantiation data to the Ability on the same object.
/// </summary>
[RequireComponent(typeof(PhotonView))]
public class AbilitySync : Photon.MonoBehaviour {

	protected Ability ability;
	//--------------------------------------------------------------------
	private int _ownerId;
	public bool atachToAvatar = true;
	//--------------------------------------------------------------------
	public int ownerId {
		get {
			return _ownerId;
		}
		set {
			SetOwnerId(value);
		}
	}
	//--------------------------------------------------------------------
	private void Awake() {
		ability = GetComponent<Ability>();
		object[] data = photonView.instantiationData;
		if (data != null && data.Length > 0) {
			// The first instantiation value is the owner's player ID; the setter binds the ability
			// to that avatar.
			ownerId = (int)data[0];
		}
	}
	//--------------------------------------------------------------------
	private void Start() {
	}
	//--------------------------------------------------------------------
	private void SetOwnerId(int value) {// intiobject serialize it
		_ownerId = value;

		// If the ID is not in the players list, owner is left null and nothing is attached.
		if (PhotonController.Instance.players.TryGetValue(ownerId, out ability.owner)) {
			// add it end store in avatar, here is not done yet!
			if (atachToAvatar) {
				// An avatar holds one slotted ability: the old one is destroyed before the new one
				// takes the slot.
				if (ability.owner.myAbility != null) {
					Destroy(ability.owner.myAbility.gameObject);
				}

				ability.owner.myAbility = ability;// may be not good
				// Parented to the level rather than the avatar while it waits in the slot.
				transform.SetParent(GameController.Instance.level.transform);

				if (ability.owner.isLocalPlayer) {
					((GameMenu)GUIController.Instance.GetMenu(AbstractMenu.MenuListID.GAME)).SetAbilityAvatar(ability);
				}
			}
		}
	}
	//--------------------------------------------------------------------
	private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {

	}
	//--------------------------------------------------------------------
	// species sync for player include object with owner, whenyou coll RPC on his object
	[PunRPC]
	protected void SyncStart(Vector3 pos) {// every custom class seting this method by himself  as ** protected **
		ability.ReciveSyncStart(pos);
	}
	//--------------------------------------------------------------------
	[PunRPC]
	protected void SyncEnd(Vector3 pos, int photonID, int additional) {// every custom class seting this method by himself  as ** protected **
		ability.ReciveSyncEnd(pos, photonID, additional);
	}
	//--------------------------------------------------------------------
	[PunRPC]
	protected void SyncCustom(int flag, object[] data) {
		ability.ReciveSyncCustom(flag, data);
	}
}
