/*
 * Rotates a portal material by writing the sine and cosine of a time-scaled angle to it each
 * frame. On destroy it resets them to angle zero, which is sine 0 and cosine 1.
 */
using UnityEngine;

public class Portal : MonoBehaviour {

    [SerializeField]
    private Material portalMaterial;

    private float cachedTime = 0;
    private float time;

    [SerializeField]
    private float timeScale = 1;

    // Use this for initialization
	void Start ()
    {
    }

    // Update is called once per frame
    void Update()
    {
        time += Time.deltaTime;
        cachedTime += Time.deltaTime * timeScale;
        portalMaterial.SetFloat("_RotateSin", Mathf.Sin(cachedTime));
        portalMaterial.SetFloat("_RotateCos", Mathf.Cos(cachedTime));
    }

    void OnDestroy()
    {
        portalMaterial.SetFloat("_RotateSin", Mathf.Sin(0));
        portalMaterial.SetFloat("_RotateCos", Mathf.Cos(0));
    }
}
