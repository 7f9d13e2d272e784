/*
 * Each time this object is enabled, a shared static counter picks a 0, 1 or 2 second delay before
 * its animator turns on.
 */
using UnityEngine;

public class FinishPlace : MonoBehaviour 
{
	private Animator anim;

	private static int counter = 0;

	void Awake()
	{
		anim = GetComponent<Animator>();
	}

	void OnEnable()
	{
		float delay = ( counter++ % 3 ) * 1f;
		Invoke("runAnim", delay);
	}

	void OnDisable()
	{
		CancelInvoke();
		anim.enabled = false;
	}

	void runAnim()
	{
		anim.enabled = true;
	}
}
