/*
 * Level platform that spawns each child env object with seed 0 and activates itself when its
 * seeded roll passes, and deactivates itself when it fails. Its start and end points are offsets
 * from its position; chains use them to line up neighbours, and the editor draws them.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Platform : EnvObject {

    public enum Type
    {
        FLAT = 0,
        COINS = 1,
        EMPTY = 2
    }

    public Type type;
    public Vector2 startPoint = new Vector2();
    public Vector2 endPoint = new Vector2();

    [SerializeField]
    protected EnvObject[] envObjects;

	public override void Spawn(int seed)
	{
        seed += (int)(transform.position.x);

		if (spawnChance >= PseodoRandom.NoiseX01(seed, PseodoRandom.SeedID.SEED_SPAWN))
		{
			Build(false);
		} else
		{
            // if the platform is not spawn we want to disable it from global parent hierarchy

            gameObject.SetActive(false);
		}
	}

	public virtual void Build(bool isAutoDestroy)
	{
		foreach (EnvObject env in envObjects) {
			env.Spawn(0);
		}
        gameObject.SetActive(true);

        // Passing false leaves an earlier autoDestroy value as it is.
        if(isAutoDestroy)
        {
            this.autoDestroy = isAutoDestroy;
        }
    }

	protected override void _setAutoDestroy(bool value)
	{
        base._setAutoDestroy(value);
	}

	void OnDrawGizmos()
	{
        if (Application.isEditor && !Application.isPlaying) 
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(transform.position + new Vector3(startPoint.x, startPoint.y, -1), transform.position + new Vector3(endPoint.x, endPoint.y, -1));
        }
	}
}
