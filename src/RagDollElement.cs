/*
 * Connects a visible body part to its RagDollShadow physics body. Start records the shadow's local
 * pose, and MakeShadow restores that pose, inactive and kinematic. EnableShadow then zeroes the
 * shadow's velocity, makes it dynamic and activates it.
 */
using UnityEngine;

public class RagDollElement : MonoBehaviour 
{
	public RagDollShadow shadow;

    private Vector3 ragDollLocalPos;
    private Quaternion ragDollLocalAngle;
	
	void Start()
	{
		// The back-reference lets the shadow's LateUpdate drive this element.
		shadow.ragDollElement = this;
		shadow.gameObject.SetActive(false);
        ragDollLocalPos = shadow.transform.localPosition;
        ragDollLocalAngle = shadow.transform.localRotation;
    }

    public void MakeShadow()
    {
        shadow.gameObject.SetActive(false);
        shadow.myRigitBody.isKinematic = true;
        shadow.transform.localPosition = ragDollLocalPos;
        shadow.transform.localRotation = ragDollLocalAngle; 
	}
	
	/// <summary>
	/// The shadow is briefly parented here so it can be placed at the negated compensation in this
	/// element's space. Its parent is then restored and its joint anchors are refitted.
	/// </summary>
	public void RePosShadow()
	{
		Transform shadowParent = shadow.transform.parent;
		shadow.transform.SetParent(transform);
		shadow.transform.localPosition = -shadow.positionCompensation;
		shadow.transform.localRotation = Quaternion.Euler(shadow.rotateInitial);
		shadow.transform.SetParent(shadowParent);
		shadow.FixAnchor();
	}
	
	public void EnableShadow()
	{
		// Without a Rigidbody2D, the shadow is still activated.
		if (shadow.myRigitBody != null)
		{
			shadow.myRigitBody.velocity = Vector2.zero;
			shadow.myRigitBody.isKinematic = false;
		}
		
		shadow.gameObject.SetActive(true);
	}

    public void DisableShadow() {
        shadow.gameObject.SetActive(false);
    }
}
