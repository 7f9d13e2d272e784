/*
 * Singleton that keeps one pool per EnvObject prefab, created on the first request for that
 * prefab. Every pooled instance is parented under a single EnvHolder object attached to the game
 * controller.
 */
using UnityEngine;
using Pools;

public class EnvPoolHolder : Singleton<EnvPoolHolder> {
	GameObject envHolder;

	private PoolList<EnvObjectPool, EnvObject> envObjectPool;

	public override void AfterInitInstance ()
	{
		this.envObjectPool = new PoolList<EnvObjectPool, EnvObject> ();
		this.envHolder = new GameObject ("EnvHolder");
		this.envHolder.transform.SetParent(GameController.Instance.transform);
	}

	void Awake(){
		InitInstance ();
	}

	public void Clear(){
		envObjectPool.Clear ();

		// Pooled instances live under envHolder, so destroying its children removes them from the
		// scene as well as emptying the pools.
		foreach (Transform child in envHolder.transform) {
			Destroy (child.gameObject);
		}
	}

	public EnvObject Get(EnvObject prefab){
		EnvObjectPool pool = this.envObjectPool.GetPoolByPrefab (prefab);
		if (pool == null) {
			pool = this.envObjectPool.AddPool (prefab, this.envHolder, 3);
		}
		return pool.GetObject (this.envHolder.transform);
	}

	public void ReturnToPool(EnvObject obj){
		EnvObjectPool pool = this.envObjectPool.GetPoolByObject (obj);
		pool.AddToPool (obj);
	}
}
