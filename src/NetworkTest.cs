/*
 * Polls a web page on a timer and exposes whether the network seems reachable through
 * isNetworkAwailable. StartNetworkCheck enables checking and schedules restart, which runs the
 * download coroutine; each finished check reschedules itself unless polling stops. EndNetworkCheck
 * disables checking and cancels pending invokes. A failed check during online ccu-mode gameplay
 * forces offline mode and returns to the main menu.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Net.NetworkInformation;

public class NetworkTest : MonoBehaviour
{

    public bool isNetworkAwailable { get; protected set; }

    bool checking = false;

    void Start()
    {
        // The network counts as available until a check fails.
        isNetworkAwailable = true;

    }

    #region Get HTML via WWW

    IEnumerator GetHtmlFromUri(string resource, string contain)
    {
        // A check started before EndNetworkCheck does nothing, and one in flight when it runs
        // drops its result.
        if (checking)
        {
            WWW web = new WWW(resource);

            while (!web.isDone)
            {
                yield return null;
            }
            if (!checking)
            {
                web.Dispose();
                yield break;
            }

            // A response of 80 characters or fewer counts as a failure, and the marker must appear
            // within the first 80 characters.
            if (web.text.Length > 80 && web.text.Substring(0, 80).Contains(contain))
            {
                isNetworkAwailable = true;
            }
            else
            {
                isNetworkAwailable = false;
                if (
                    Singleton<PhotonController>.Instance.ccuMode &&
                    Singleton<GameController>.Instance.gameState == GameController.GameState.GAME_PLAY &&
                    (!Singleton<PhotonController>.Instance.offlineMode)
                )
                {
                    Singleton<PhotonController>.Instance.offlineMode = true;
                    Singleton<PhotonController>.Instance.DisonectFromPhoton();
                    Singleton<GameController>.Instance.ToMainMenu();
                }
            }
            web.Dispose();

            Debug.Log("isNetworkAwailable : " + isNetworkAwailable);
            // Cancels every pending Invoke on this component, including a queued restart, so only
            // the one scheduled below remains.
            CancelInvoke();

            // Outside ccu mode, a check finishing during gameplay stops polling; otherwise the
            // next check runs after 3 seconds.
            if (
                      (!Singleton<PhotonController>.Instance.ccuMode) &&
                     Singleton<GameController>.Instance.gameState == GameController.GameState.GAME_PLAY
                )
            {
                EndNetworkCheck();
            }
            else
            {
                Invoke("restart", 3f);
            }
        }
    }

    #endregion

    public void StartNetworkCheck()
    {
        isNetworkAwailable = true;
        checking = true;
        // The first check runs one second after starting.
        Invoke("restart", 1f);
    }

    public void EndNetworkCheck()
    {
        checking = false;
        isNetworkAwailable = true;
        CancelInvoke();
    }

    void restart()
    {
        StartCoroutine(GetHtmlFromUri("http://google.com", "schema.org/WebPage"));
    }
}
