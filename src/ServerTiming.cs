/*
 * Keeps a running UTC clock in a singleton and fetches a time value from a server on request.
 * Awake sets the clock from the device and registers the instance, and Update advances it by each
 * frame's delta. CheckTime stores one callback and starts a request; its result sets _timer and
 * isError and then invokes that callback once.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class ServerTiming : Singleton<ServerTiming> {

    public delegate void TimeReciveCallback (bool isOk);

    private string phpController = "https://time-server.example/servertimeSR.php";
    public bool isError = false;
    public IntEnc _timer = IntEnc.IntEncZero;
    public DateTime utcDateTime;
    protected TimeReciveCallback timeReciveCallback;

    public override void AfterInitInstance() {

    }
	
    void Awake () {
        utcDateTime = DateTime.UtcNow;
        InitInstance();
	}

    void Start () {
	}

    public void CheckTime(TimeReciveCallback timeReciveCallback)
    {
        // A second call before the first request ends replaces the stored callback, and whichever
        // request finishes first invokes it.
        this.timeReciveCallback = timeReciveCallback;
        StartCoroutine(Check());
    }

	void Update () {
        utcDateTime = utcDateTime.AddSeconds(Time.deltaTime);
    }

    public static DateTime FromUnixTime(long unixTime)
    {
        return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixTime);
    }

    public static long ToUnixTime(DateTime date)
    {
        var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // Convert.ToInt64 rounds to the nearest second, halves to even: 1.5 s gives 2 and 2.5 s
        // gives 2.
        return Convert.ToInt64((date - epoch).TotalSeconds);
    }

    private IEnumerator Check()
    {
        WWW request = new WWW(phpController);
        yield return request;

        if(!string.IsNullOrEmpty(request.error))
        {
            print("There was an error: " + request.error);
            isError = true;
        }
        else
        {
            utcDateTime = DateTime.UtcNow;
            // A non-numeric body counts as an error and leaves _timer as it was.
            int serverTime;
            isError = !int.TryParse(request.text, out serverTime);
            if (!isError)
                _timer = serverTime;
        }
        request.Dispose();

        if (timeReciveCallback != null)
        {
            var cached = timeReciveCallback;
            // The field is cleared before the call, so the callback can start another check
            // without its new callback being wiped.
            timeReciveCallback = null;
            cached(!isError);
        }
    }
}
