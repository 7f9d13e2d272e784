/*
 * Falling block that a local player or bot triggers by entering its trigger. The SHOOT state goes
 * out over RPC, and every client receiving it plays the block's animation. Each client that played
 * it sends NONE two seconds later, which re-arms the block.
 */
using UnityEngine;

public class FallBlock : EnvSyncObject {
	private enum STATE{
		NONE = 0, SHOOT = 1
	}

	[SerializeField]
	private Transform fallBlock;

	private Animation fallBlockAnim;

	private bool isTrigered = false;

	new void Start(){
		this.fallBlockAnim = fallBlock.GetComponent<Animation>();
		this.fallBlockAnim.Stop();
	}

	void Shoot(){
		if (this.isTrigered) {
			return;
		}
		isTrigered = true;

		if (this.fallBlockAnim != null) {
			this.fallBlockAnim.Play ();
		}
		this.Invoke ("InitFallBlock", 2f);
	}

	void InitFallBlock(){
		SetState(STATE.NONE);
	}

	void SetState(STATE nextState){
		this.enviromentSync.photonView.RPC("SyncState", PhotonTargets.AllViaServer, new object[]{(int)nextState});
	}

	public override void ReciveSyncState (int state)
	{
		// A repeated state is ignored, so a duplicate SHOOT does not replay the animation.
		if (this.state != state) {
			STATE choiceState = (STATE)state;
			switch(choiceState){
				case STATE.NONE:
				isTrigered = false;
				break;
				case STATE.SHOOT:
				this.Shoot();
				break;
			}
		}
		base.ReciveSyncState (state);
	}

	void OnTriggerEnter2D(Collider2D other){
		if (isTrigered) {
			return;
		}
		CharSuppColliderData charSupp = other.GetComponent<CharSuppColliderData> ();
		if (charSupp != null) {
			if (charSupp.myCharAvatar.isLocalPlayer || charSupp.myCharAvatar.isBot) {
				SetState (STATE.SHOOT);
			}
		}
	}
}
