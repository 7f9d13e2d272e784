/*
 * Photon RPC relay for the EnvSyncObject on the same object: each PunRPC method forwards its
 * arguments to the matching Recive method, and Awake attaches that object to the level's road
 * holder.
 */
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class EnviromentSync : Photon.MonoBehaviour {
	protected EnvSyncObject envSyncObject;

	void Awake(){
		this.envSyncObject = this.GetComponent<EnvSyncObject>();
		GameController.Instance.level.AttachToRoadHolder(this.envSyncObject.transform);
	}

	void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info){
	}

	[PunRPC]
	protected void SyncStart(Vector3 pos, int seed){
		this.envSyncObject.ReciveSyncStart(pos, seed);
	}

	[PunRPC]
	protected void SyncState(int state){
		this.envSyncObject.ReciveSyncState(state);
	}

	[PunRPC]
	protected void SyncCharacter(Vector3 pos, int photonID, int state){
		this.envSyncObject.ReciveSyncCharacter(pos, photonID, state);
	}

	void OnDestroy(){
		// Only the master client tells the other clients to destroy their copies when this one is
		// destroyed.
		if (PhotonNetwork.isMasterClient) {
			photonView.RPC ("SyncEnd", PhotonTargets.Others, new object[]{ transform.position });
		}
	}

	[PunRPC]
	protected void SyncEnd(Vector3 pos){
		this.envSyncObject.ReciveSyncEnd(pos);
	}
}
