/*
 * Base for seeded level pieces. GetFromPool takes an instance from EnvPoolHolder and flags it as
 * pooled. Enabling autoDestroy starts a repeating check that, once the piece is left of the
 * player's view, hands it back to the pool, or destroys it if it never came from one.
 */
using UnityEngine;


[ExecuteInEditMode]
public class EnvObject : MonoBehaviour {
	protected bool isPoolElement = false;

	private bool _autoDestroy = false;
	public bool autoDestroy{
		get { return _autoDestroy; }
		set {
			_setAutoDestroy(value);
		}
	}

	[SerializeField]
	protected float spawnChance = 0.5f;
	
	//！！！important для работы рандома
	public virtual void Spawn(int seed){
	}

	public virtual void Clear(){
	}

	public EnvObject GetFromPool(){
		EnvObject obj = EnvPoolHolder.Instance.Get (this);
		obj.isPoolElement = true;
		return obj;
	}

	protected virtual void _setAutoDestroy(bool value){
		// Cancelling first stops repeated sets from stacking timers. Checks start after 3 seconds
		// and then run once per second.
		this.CancelInvoke ("CheckDisabler");
		if (value == true) {
			this.InvokeRepeating ("CheckDisabler", 3f, 1f);	
		}
		_autoDestroy = value;
	}

	protected virtual void CheckDisabler(){
		Rect vRectObjs = GameController.Instance.level.playerViewRect;

		if (transform.position.x <= vRectObjs.xMin) {
			ReturnToPool ();
		}
	}

	protected virtual void ReturnToPool(){
		CancelInvoke ();

		if (isPoolElement) {
			EnvPoolHolder.Instance.ReturnToPool (this);
		} else {		
			Destroy (gameObject);
		}
	}
}
