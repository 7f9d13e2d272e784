/*
 * Named set of platform prefabs from which a seeded roll picks one; e.g. a roll of 0.62 over 4
 * platforms gives index 2.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PlatformGroup : MonoBehaviour {

    [SerializeField]
    public string Name;

    [SerializeField]
    protected Platform[] platforms;


    public Platform GetPrefabePlane(long seed)
    {
        double rs = PseodoRandom.NoiseX01(seed, PseodoRandom.SeedID.SEED_PLATFORM);
        int platformID = (int)((rs * platforms.Length) % platforms.Length);
        return platforms[platformID];
    }

}
