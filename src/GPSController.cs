/*
 * Singleton that calls InitInstance in Awake; its other methods have empty bodies.
 */
using UnityEngine;

public class GPSController : Singleton<GPSController>
{
    public override void AfterInitInstance()
	{
	}

    void Awake()
    {
        InitInstance();
    }

    public void Authorize(bool silent)
    {


    }



    void Update()
    {

    }

}
