/*
 * Records which prefab a pooled instance was cloned from, so its pool can be found.
 */
using UnityEngine;

public class PrefabRef : MonoBehaviour
{
    public Component prefab;
}
