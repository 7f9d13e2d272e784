/*
 * Destroys its own GameObject the given number of seconds after ToDestroy is called.
 */
using UnityEngine;

public class PSelfDestroy : MonoBehaviour
{

    public void ToDestroy(float t)
    {
        Invoke("_toDestroy", t);
    }

    public void _toDestroy()
    {
        Destroy (gameObject);
    }

}
