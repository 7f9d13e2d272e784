/*
 * Synced spawner that works like its base but also sends a movement path as the last RPC argument.
 * It shares the base's global ID counter, seed mixing and candidate roll. The path is two offsets
 * and a speed, and it is drawn as a gizmo.
 */
using UnityEngine;

public class FlyBlockSyncSpawner : EnvSyncSpawner {

	[SerializeField]
	private Vector3 moveFrom;
	[SerializeField]
	private Vector3 moveTo;

	[SerializeField]
	private float speed = 0.01f;

	public override void Spawn(int seed)
	{

		networkCachedID = globalCounterID++;

		// Same mix as the base, e.g. x 5 and ID 2 add 161 to the seed.
		seed += (int)(transform.position.x + networkCachedID * 78);

		if (spawnChance >= PseodoRandom.NoiseX01(seed, PseodoRandom.SeedID.SEED_SPAWN))
		{
			int envID = envObjects.Length == 1 ? 0 : (int)((PseodoRandom.NoiseX01(seed + networkCachedID, PseodoRandom.SeedID.SEED_SPAWN) * envObjects.Length)) % envObjects.Length;

			string envObjectStr = envObjects[envID].name;

			// The array order is from, to, speed, packed as plain objects for the RPC.
			object[] move = new object[] { moveFrom, moveTo, speed };
			Singleton<PhotonController>.Instance.myAvatar.photonView.RPC(
				"SpawEnv", PhotonTargets.AllViaServer,
				envObjectStr,
				seed,
				networkCachedID,
				new Vector2(transform.position.x, transform.position.y),
				move);
		}
	}
	
	void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
        

        // While editing outside play mode, the path is drawn relative to the spawner; during play
        // the endpoints are drawn as given.
        if (Application.isEditor && !Application.isPlaying) 
        {
            Gizmos.DrawLine(transform.position + moveFrom, transform.position + moveTo);
        }
        else 
        {
			Gizmos.DrawLine(moveFrom, moveTo);
        }
        
		// Same colour key as the base spawner: red FallBlock, blue Jumper, gray MovePlatform,
		// white otherwise.
		if (envObjects.Length == 1 && envObjects[0].GetComponent<FallBlock>()) {
			Gizmos.color = Color.red;
			Gizmos.DrawSphere(transform.position, 0.3f);
		}
		
		else if (envObjects.Length == 1 && envObjects[0].GetComponent<Jumper>()) {
			Gizmos.color = Color.blue;
			Gizmos.DrawSphere(transform.position, 0.3f);
		}
		else if (envObjects.Length == 1 && envObjects[0].GetComponent<MovePlatform>())
		{
			Gizmos.color = Color.gray;
			Gizmos.DrawSphere(transform.position, 0.3f);
		}
		
		else {
			Gizmos.color = Color.white;
			Gizmos.DrawSphere(transform.position, 0.3f);
		}
	}
}
