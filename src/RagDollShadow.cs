/*
 * Physics body that drives a RagDollElement's visible transform. LateUpdate pulls the element
 * toward this body's position plus positionCompensation, and copies this body's rotation plus
 * rotateCompensation. Both follow with a factor that grows each frame after enabling. FixAnchor
 * refits the hinge and distance joint anchors so each joint starts at the body's current pose.
 */
using UnityEngine;

public class RagDollShadow : MonoBehaviour
{
    [System.NonSerialized]
	public RagDollElement ragDollElement;
	public Vector3 positionCompensation;
	public Vector3 rotateCompensation;
	public Vector3 rotateInitial;

    public Rigidbody2D myRigitBody;
    public RagDoll ragDoll;

    private DistanceJoint2D myDstJoint;
    private HingeJoint2D myHingeJoint;

	private float lerpFactor = 0.05f;
	private float startLerpFactor = 0.05f;
	
	
	void Start()
	{
        myRigitBody = GetComponent<Rigidbody2D>();
        myDstJoint = GetComponent<DistanceJoint2D>();
        myHingeJoint = GetComponent<HingeJoint2D>();
	}

    void OnEnable()
    {
		lerpFactor = startLerpFactor;
    }

    void OnDisable()
    {
        lerpFactor = 0f;
    }

    /// <summary>
    /// Joints are fetched here too, since this can be called before Start has run.
    /// </summary>
    public void FixAnchor() {
	    if (myDstJoint == null)
	    {
	        myDstJoint = GetComponent<DistanceJoint2D>();
	    }
	    if (myHingeJoint == null)
	    {
	        myHingeJoint = GetComponent<HingeJoint2D>();
	    }

        if (myHingeJoint != null)
        {
            // The anchor's world point is converted into the connected body's space. This makes
            // the joint start unstretched, and a body with no collider is first moved onto this
            // transform.
            Vector3 anchorPosition = myHingeJoint.transform.TransformPoint(myHingeJoint.anchor);

            if(myHingeJoint.connectedBody.GetComponent<Collider2D>() == null)
            {
                myHingeJoint.connectedBody.transform.position = myHingeJoint.transform.position;
            }

            myHingeJoint.connectedAnchor = myHingeJoint.connectedBody.transform.InverseTransformPoint(anchorPosition);
        }

        if (myDstJoint != null)
        {
            // With a zero anchor, the distance joint attaches at this transform's origin.
            myDstJoint.anchor = Vector2.zero;
            Vector3 anchorPosition = myDstJoint.transform.TransformPoint(myDstJoint.anchor);

            if (myDstJoint.connectedBody.GetComponent<Collider2D>() == null)
            {
                myDstJoint.connectedBody.transform.position = myDstJoint.transform.position;
            }

            myDstJoint.connectedAnchor = myDstJoint.connectedBody.transform.InverseTransformPoint(anchorPosition);
        }
	}

	/// <summary>
	/// Does nothing until RagDollElement.Start sets ragDollElement. The rotation is copied from
	/// this body, then turned by rotateCompensation in local space.
	/// </summary>
	void LateUpdate()
	{
		// check nulls
		if (ragDollElement == null) 
			return;

		// set position
		ragDollElement.transform.position = Vector3.Lerp(
			ragDollElement.transform.position, 
			transform.position + positionCompensation,
			lerpFactor);

		// cache ragdoll element rotation
		Quaternion beforeRagDollElemRotation = ragDollElement.transform.rotation;
		
		// erase transorm rotation in accorance with shadow elem rotation
		ragDollElement.transform.rotation = Quaternion.Euler(transform.rotation.eulerAngles);

        // apply rotation compensation to rotation in acc with outside factors (simulation rotation direction because we use different physics)
        ragDollElement.transform.Rotate(rotateCompensation); 
 
		// lerp ragdoll elem smoothly
        if (lerpFactor < 1f)
        {
            Quaternion afterRagDollElemRotation = ragDollElement.transform.rotation;

            // Blends from the element's previous rotation toward the new one. The factor starts at
            // 0.05 on enable.
            ragDollElement.transform.rotation = Quaternion.Lerp(beforeRagDollElemRotation, afterRagDollElemRotation,
                lerpFactor);
            // After 8 steps the factor reaches 1.05 and is clamped to 1. From then on the element
            // snaps to this body.
            lerpFactor += 0.125f;
            if (lerpFactor > 1)
            {
                lerpFactor = 1f;
            }
        }
	}
}
