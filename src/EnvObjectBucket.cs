/*
 * Forwards Spawn to each listed child with seed plus 1237 times its 1-based position, so seed 10
 * gives 1247, then 2484.
 */
using UnityEngine;


[ExecuteInEditMode]
public class EnvObjectBucket : EnvObject {
	[SerializeField]
	private EnvObject[] envObjects;

	public override void Spawn(int seed){
		base.Spawn (seed);
		int i = 0;
		foreach (EnvObject obj in envObjects) {
			obj.Spawn (seed + ((++i) * 1237));
		}
	}
}
