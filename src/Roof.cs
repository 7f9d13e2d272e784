/*
 * Component that requires a BoxCollider2D on its object; all of its Unity callbacks have empty
 * bodies.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class Roof : MonoBehaviour {

	void Awake () {
	}
	
	void OnCollisionStay2D(Collision2D coll) {

	}

    void LateUpdate()
    {
        
    }
}
