/*
 * Test driver that switches a RagDoll on and off on a timer.
 */
using UnityEngine;

public class DollTest : MonoBehaviour {

    [SerializeField]
    private RagDoll ragDoll;
    [SerializeField]
    private float delayRunShadow = 1f;
    [SerializeField]
    private float delayStopShadow = 10f;

    private void Start()
    {
        transform.position = Vector3.zero;
        // Both calls repeat every delayStopShadow + 1 seconds. With the defaults, enabling happens
        // at 1, 12, 23 s and disabling at 10, 21, 32 s.
        InvokeRepeating("Doll", delayRunShadow, delayStopShadow + 1f);
        InvokeRepeating("DollStop", delayStopShadow, delayStopShadow + 1f);
    }

    private void Doll()
    {
        // Vector2.one is not zero, so EnableDoll uses its randomized-force branch.
        ragDoll.EnableDoll(Vector2.one);

        Debug.LogError("");
    }

    private void DollStop()
    {
        ragDoll.DisableDoll();
    }

}
