/*
 * Provides object pooling for Unity components. PoolList adds one PoolObject component per prefab
 * to a holder GameObject, has it pre-instantiate instances, and maps each prefab to its pool.
 * Every instance a pool creates carries a PrefabRef naming its prefab, which GetPoolByObject
 * follows back to the owning pool. Stored instances are inactive; GetObject hands out a stored
 * one, reactivated, or a fresh clone, and AddToPool destroys returned objects beyond poolSize.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pools {
	public class PoolInterface : MonoBehaviour {
		/// <summary>
		/// Maximum number of stored objects; PoolList sets it before FillPool so the fill respects
		/// it.
		/// </summary>
		public int poolSize = 100;

		public PoolInterface () { }
		public PoolInterface (int size, Transform parent, Component prefab) { 

		}

		public virtual void FillPool(int size, Transform parent, Component prefab)
		{

		}

		public virtual void ClearPool(){
		}
	}

	public class PoolList<T, K> where T : PoolInterface where K : Component {
		List<T> poolList;
		Dictionary<K, T> dictPool;

		List<K> prefabs;

		//if you need various prefabs with default prefab for each pool 
		public PoolList(K[] prefabs, GameObject holder, int defpoolSize, int maxPoolSize) {
			this.prefabs = new List<K>(prefabs);
			dictPool = new Dictionary<K, T>();
			poolList = new List<T>(prefabs.Length);
			for (int i = 0; i < prefabs.Length; i++) {
				poolList.Add (holder.AddComponent<T> ());
				poolList [i].poolSize = maxPoolSize;
				poolList [i].FillPool (defpoolSize, holder.transform, prefabs [i]);
				// Prefabs must be distinct, because a repeated prefab makes Dictionary.Add throw.
				dictPool.Add(prefabs[i], poolList[i]);
			}
		}

		//if you need pool for one prefab
		public PoolList(K prefab, GameObject holder, int defpoolSize, int maxPoolSize) {
			this.prefabs = new List<K>();
			prefabs.Add (prefab);
			dictPool = new Dictionary<K, T>();
			poolList = new List<T>(prefabs.Count);
			for (int i = 0; i < prefabs.Count; i++) {
				poolList.Add (holder.AddComponent<T> ());
				poolList [i].poolSize = maxPoolSize;
				poolList [i].FillPool (defpoolSize, holder.transform, prefabs [i]);
				dictPool.Add(prefabs[i], poolList[i]);
			}
		}

		public PoolList() {
			this.prefabs = new List<K>();
			dictPool = new Dictionary<K, T>();
			poolList = new List<T>(prefabs.Count);
		}

		/// <summary>
		/// Makes a pool on the holder that no PoolList tracks.
		/// </summary>
		public static T Create(K prefab, GameObject holder, int defPoolSize, int maxPoolSize) {
			T pool = holder.AddComponent<T> ();
			pool.poolSize = maxPoolSize;
			pool.FillPool (defPoolSize, holder.transform, prefab);
			return pool;
		}

		public T AddPool(K prefab, GameObject holder, int maxPoolSize) {
			prefabs.Add (prefab);
			T pool = holder.AddComponent<T> ();
			poolList.Add (pool);
			pool.poolSize = maxPoolSize;
			// Starts with one instance. If the prefab is already present, its old pool stays in
			// poolList but the map now points to the new one.
			pool.FillPool (1, holder.transform, prefab);
			dictPool [prefab] = pool;
			return pool;
		}

		public T GetRandomPool() {
			// Random.Range with ints excludes the upper bound, so every pool can be picked; the
			// list needs at least one pool.
			int randomPool = Random.Range (0, poolList.Count);
			return dictPool[prefabs[randomPool]];
		}

		public T GetPool(int poolID) {
			return poolList [poolID];
		}

		public int Length() {
			return poolList.Count;
		}

		public T GetPool() {
			// Returns the first pair the dictionary enumerates, which is only well defined with
			// one pool; returns null when the list is empty.
			foreach (KeyValuePair<K,T> pair in dictPool) {
				return pair.Value;
			}
			return null;
		}

		public T GetPoolByPrefab(K prefab) {
			T pool = null;
			if (dictPool.TryGetValue (prefab, out pool)) {
				return pool;
			}
			return null;
		}

		public T GetPoolByObject(K obj) {
			// obj must have been created by one of these pools, since only those objects carry the
			// PrefabRef read here.
			PrefabRef prefRef = obj.GetComponent<PrefabRef>();
			return GetPoolByPrefab ((K)prefRef.prefab);
		}

		public int GetPoolIDByPrefab(K prefab) {
			int id = 0;
			foreach (K listed in prefabs) {
				if (listed == prefab) {
					return id;
				}
				id++;
			}
			// A prefab that is not found gives prefabs.Count, one past the last index.
			return id;
		}

		public void Clear(){
			// Destroys stored objects only; objects that were handed out and the pool components
			// stay.
			foreach(KeyValuePair<K,T> kv in dictPool){
				kv.Value.ClearPool ();
			}
		}
	}

	public class PoolObject<T> : PoolInterface where T : Component
    {
        public T prefab;
        List<T> pool;

        float defaultSize;
        bool isDefSizeSet;

        public PoolObject()
        {
            pool = new List<T>();
        }

        public PoolObject(int filledSize, Transform parent, Component prefab, int poolSize = 100)
        {
            this.poolSize = poolSize;
            pool = new List<T>();
            FillPool(filledSize, parent, prefab);
        }

        public static PoolObject<T> MakePool(int filledSize, Transform parent, Component prefab, int poolSize)
        {
            return new PoolObject<T>(filledSize, parent, prefab, poolSize);
        }

        void AddPrefabPref(T obj)
        {
            // An existing PrefabRef, such as one copied from the prefab, is reused and repointed
            // to this pool's prefab.
            PrefabRef pref = (obj.transform.gameObject.GetComponent<PrefabRef>());
            if (pref == null)
            {
                pref = obj.transform.gameObject.AddComponent<PrefabRef>();
            }
            pref.prefab = prefab;
        }

        public T GetObject(Transform parent)
        {
            if (pool.Count > 0)
            {
                // Objects are taken from the front; reused objects are reactivated, while fresh
                // clones keep the prefab's active state.
                T res = pool[0];
                pool.RemoveAt(0);
                res.transform.SetParent(parent);
                FixBeforeGet(res);
                return res;
            }
            else
            {
                T pooled = Instantiate(prefab);

                AddPrefabPref(pooled);

                pooled.transform.SetParent(parent);

                return pooled;
            }
        }

        public float GetDefaultSize()
        {
            if (!isDefSizeSet)
            {
                // The width of the prefab's Renderer bounds is read once on first use, so the
                // prefab needs a Renderer.
                defaultSize = prefab.GetComponent<Renderer>().bounds.size.x;
                isDefSizeSet = true;
            }
            return defaultSize;
        }

		public override void FillPool (int filledSize, Transform parent, Component prefab)
		{
			this.prefab = prefab as T;
			for (int i = 0; i < filledSize; i++)
            {
                // New clones go through AddToPool, so filling beyond poolSize destroys the extras:
                // filling 15 with poolSize 10 keeps 10.
                T pooledCell = Instantiate(prefab) as T;

                AddPrefabPref(pooledCell);

                pooledCell.transform.SetParent(parent);
                AddToPool(pooledCell);
            }
		}

		public void AddToPool(T obj)
        {
            if (pool.Count >= poolSize)
            {
                Destroy(obj.gameObject);
            }
            else
            {
                obj.transform.gameObject.SetActive(false);
                pool.Add(obj);
            }
        }

		public override void ClearPool() {
			foreach (T t in pool)
            {
                Destroy(t.gameObject);
            }
            pool.Clear();
		}

		void FixBeforeGet(T obj)
        {
            obj.transform.gameObject.SetActive(true);
        }

	}
}
