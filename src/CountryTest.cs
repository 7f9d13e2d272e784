/*
 * Decides whether a feature is available: the device system language is checked first, and if no
 * allowed language matches, a web request is polled to see whether its redirect Location header
 * holds an allowed country string. StartCountryCheck starts the process and schedules restart,
 * which runs the GetHtmlFromUri coroutine. A positive result schedules another check three seconds
 * later. A negative result calls EndNetworkCheck, which cancels pending invokes and stops the
 * cycle.
 */
using UnityEngine;
using System.Collections;

public class CountryTest : MonoBehaviour
{
    [SerializeField]
    string[] allowedCountry;
    [SerializeField]
    SystemLanguage[] allowedLanguage;
    public bool isCountryAwailable
    {
        get;
        protected set;
    }

    void Start()
    {
        isCountryAwailable = false;

    }
    IEnumerator GetHtmlFromUri(string resource, string contain)
    { 
        WWW web = new WWW(resource);
        while (!web.isDone)
            yield return null;
        // The page counts only if it is longer than 80 characters and the marker appears within
        // its first 80 characters; any other response clears the flag.
        if (web.text.Length > 80 && web.text.Substring(0, 80).Contains(contain))
        {
            // A repeat check with no matching redirect header turns the feature off again.
            isCountryAwailable = false;
            string redirection = null;
            if (web.responseHeaders.TryGetValue("LOCATION", out redirection))
            {
                Debug.Log("redirection: " + redirection);
                foreach (var country in allowedCountry)
                {
                    if (redirection.Contains(country))
                    {
                        isCountryAwailable = true;
                        break;
                    }
                }
            }
        }
        else
            isCountryAwailable = false;
        web.Dispose();
        Debug.Log("isCountryAwailable : " + isCountryAwailable);
        // Cancels any pending restart first, so at most one invoke is queued when the next one is
        // scheduled.
        CancelInvoke();
        if (isCountryAwailable)
        {
            Invoke("restart", 3f);
        }
        else
            EndNetworkCheck();
    }
    public void StartCountryCheck()
    {
        SystemLanguage language = Application.systemLanguage;
        foreach (var sysLanguage in allowedLanguage)
        {
            if (language == sysLanguage)
            {
                isCountryAwailable = true;
                Debug.Log("countryTag: " +language);
                break;
            }
        }
        // A language match sets the flag and skips the network check entirely.
        if (!isCountryAwailable)
            Invoke("restart", 1f);
    }

    public void EndNetworkCheck()
    {
        CancelInvoke();
    }
    void restart()
    {
        StartCoroutine(GetHtmlFromUri("http://google.com", "schema.org/WebPage"));
    }


}
