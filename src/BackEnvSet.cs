/*
 * Inspector container that groups background pieces under a numeric setID; BackEnvPool keys them
 * by that ID.
 */
using UnityEngine;

public class BackEnvSet : MonoBehaviour
{
    [SerializeField]
    public BackEnvObject[] backEnvObjects;

    [SerializeField]
    public int setID;
}
