using UnityEngine;
using Pools;

public class EnvPoolHolder : Singleton<EnvPoolHolder> {
	GameObject envHolder;

	private PoolList<EnvObjectPool, EnvObject> backEnvObjectPool;

	public override void AfterInitInstance ()
	{
		this.backEnvObjectPool = new PoolList<EnvObjectPool, EnvObject> ();
		this.envHolder = new GameObject ("EnvHolder");
		this.envHolder.transform.SetParent(GameController.Instance.transform);
	}

	void Awake(){
		InitInstance ();
	}

	public void Clear(){
		backEnvObjectPool.Clear ();

		// Pooled instances live under envHolder, so destroying its children also removes any
		// objects still handed out.
		foreach (Transform obj in envHolder.transform) {
			Destroy (obj.gameObject);
		}
	}

	public EnvObject Get(EnvObject prefab){
		EnvObjectPool pool = this.backEnvObjectPool.GetPoolByPrefab (prefab);
		if (pool == null) {
			// The first request for a prefab creates its pool, parented to EnvHolder, with a
			// starting size of 3.
			pool = this.backEnvObjectPool.AddPool (prefab, this.envHolder, 3);
		}
		EnvObject obj = pool.GetObject (this.envHolder.transform);
		return obj;
	}

	public void ReturnToPool(EnvObject obj){
		// The object must have come from Get. No null check is made on the pool found here.
		EnvObjectPool pool = this.backEnvObjectPool.GetPoolByObject (obj);
		pool.AddToPool (obj);
	}
}
