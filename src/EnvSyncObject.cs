/*
 * Networked variant of the bucket. Spawn does nothing locally; it sends a SyncStart RPC through
 * the sibling EnviromentSync, whose RPC handlers call back into the Recive methods on every
 * client. Auto-destroy is switched on in Awake and uses the view rect covering all players,
 * shifted by addUnDeleteTreshold. Only the owning client destroys the object itself; other copies
 * are destroyed by ReciveSyncEnd when a SyncEnd RPC arrives.
 */
using UnityEngine;

[RequireComponent(typeof(EnviromentSync))]
public class EnvSyncObject : EnvObjectBucket {
	protected EnviromentSync enviromentSync;
	protected int state = 0;

	[SerializeField]
	protected bool isSendSpawnToChildren = false;

	[SerializeField]
	protected float addUnDeleteTreshold = 0f;

	void Awake(){
		this.enviromentSync = this.GetComponent<EnviromentSync> ();
		autoDestroy = true;
	}

	void Start(){
		OnStart ();
	}

	protected virtual void OnStart(){
	}

    public override void Spawn(int seed){
		// AllBufferedViaServer lets clients that join later also receive the position and seed.
		enviromentSync.photonView.RPC("SyncStart", PhotonTargets.AllBufferedViaServer, new object[]{transform.position, seed});
    }

    public virtual void MakeAction(){
		gameObject.SetActive (true);
	}

	protected override void _setAutoDestroy(bool value)
	{
		base._setAutoDestroy (value);
	}

	protected override void CheckDisabler()
	{
		Rect vRectObjs = GameController.Instance.level.allPlayersViewRect;

		if (transform.position.x <= vRectObjs.xMin + addUnDeleteTreshold) {
			ReturnToPool ();
		}
	}

	protected override void ReturnToPool(){
		if (enviromentSync.photonView.isMine) {
			CancelInvoke ();

			Destroy (gameObject);
		}
	}

	void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info){
	}

	protected void SendState(int nextState){
		enviromentSync.photonView.RPC("SyncState", PhotonTargets.AllViaServer, new object[]{nextState});
	}

	public virtual void ReciveSyncStart(Vector3 pos, int seed){
		transform.position = pos;
		if (isSendSpawnToChildren) {
			// Children spawn only when the flag is set, using EnvObjectBucket's seeded spawn
			// rather than this class's RPC.
			base.Spawn (seed);
		}
	}

	public virtual void ReciveSyncState(int state){
		this.state = state;
	}

	public virtual void ReciveSyncEnd(Vector3 pos){
		Destroy (gameObject);
	}

	public virtual void ReciveSyncCharacter(Vector3 pos, int photonID, int state){
	}
}
