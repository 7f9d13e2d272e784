/*
 * Switches a character between animation and a physics ragdoll made of RagDollElement shadow
 * bodies. EnableDoll triggers the animator, detaches this object from its parent, resets and
 * activates every shadow, then sets their velocities. isDoll makes repeated calls do nothing.
 * DisableDoll reattaches the object to the parent cached in Start, recenters the doll and
 * deactivates the shadows.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class RagDoll : MonoBehaviour
{
	private Transform cachedParent;
    [SerializeField]
    private Animator relatedAnimator;
    [SerializeField]
    private Transform doll;
	[SerializeField]
	private List<RagDollElement> ragDollElements = new List<RagDollElement>();
    [SerializeField]
    public Rigidbody2D spine;
    [SerializeField]
    private Vector2 dieForce = new Vector2(3f, 5f);

    private bool isDoll;

	[System.Serializable]
	private struct RagPart
	{
		public string ragDollElemName;
		public RagDollShadow ragDollShadows;
	}
	
	void Start()
	{
		cachedParent = transform.parent;

		// The spine gets a RagDollHitEffect only once, with its avatar found by Utils.FindParent.
		if (spine.gameObject.GetComponent<RagDollHitEffect>() == null) {
			RagDollHitEffect rgDollHitEffect = spine.gameObject.AddComponent<RagDollHitEffect>();
			rgDollHitEffect.avatar = Utils.FindParent<CharAvatar>(transform);
		}
	}

    void Update()
    {
        // The whole ragdoll object is destroyed once its animator reference is gone.
        if (relatedAnimator == null)
            Destroy(gameObject);
    }

	public void EnableDoll(Vector2 forceDirect)
	{
	    if (isDoll)
	    {
	        return;
	    }

        isDoll = true;

		relatedAnimator.SetTrigger("RagDoll");
		transform.SetParent(null);
		// The loops that follow reset every shadow to its stored kinematic pose before any shadow
		// is made dynamic.
		transform.position = doll.position;
		
		// create all shadows
		foreach (var ragDollElem in ragDollElements)
			ragDollElem.MakeShadow();
		
		// enable all shadows
		foreach (var ragDollElem in ragDollElements)
			ragDollElem.EnableShadow();

        // A zero direction pushes the spine +4 on x and gives every other shadow a small random
        // jitter.
        if(forceDirect.x == forceDirect.y && forceDirect.x == 0f)
        {
            spine.velocity += new Vector2(4f, 0f);

            foreach (var ragDollElem in ragDollElements)
                if (ragDollElem.shadow.myRigitBody != spine)
                    ragDollElem.shadow.myRigitBody.velocity += new Vector2(Random.Range(-0.2f, 0.2f), Random.Range(-0.1f, 0.1f));
            return;
        }

        // x is the input's sign times a random value in 0.3 to 1 of dieForce.x. y is random but
        // capped by |forceDirect.y|. With the defaults and (-1, 2), x falls in -3 to -0.9 and y is
        // at most 2.
        Vector2 dForce = new Vector2(
            Mathf.Sign(forceDirect.x) * Random.Range(dieForce.x * 0.3f, dieForce.x),
            Mathf.Min(Random.Range(dieForce.y * 0.3f, dieForce.y), Mathf.Abs(forceDirect.y))
            );

        dForce.x = Mathf.Clamp(dForce.x, forceDirect.x == 0f ? -1.5f : -5f, 5f);
        // A negative y input still gives y ≥ 0, because the random value is never below 0.9.
        dForce.y = Mathf.Clamp(dForce.y, 0f, 9f);

        spine.velocity = dForce;

        foreach (var ragDollElem in ragDollElements)
            if (ragDollElem.shadow.myRigitBody != spine)
                ragDollElem.shadow.myRigitBody.velocity += new Vector2(Random.Range(-5f, 5f), Random.Range(1f, 5f));
	}
	
	/// <summary>
	/// The animator is switched off while the doll and the shadows are reset, and switched on again
	/// afterwards.
	/// </summary>
	public void DisableDoll()
    {
		transform.SetParent(cachedParent);
        isDoll = false;
        relatedAnimator.ResetTrigger("RagDoll");
		relatedAnimator.enabled = false;
		doll.transform.localPosition = Vector3.zero;
		
		// disable all shadows
		foreach (var ragDollElem in ragDollElements)
			ragDollElem.DisableShadow();

		relatedAnimator.enabled = true;
		Invoke("SecondClear", 0.001f);
	}
    
	
	private void SecondClear()
	{
	}
}
