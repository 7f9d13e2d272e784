/*
 * Fills a loading bar while a fixed scene loads asynchronously, at most once per process because a
 * static flag blocks later loads. Awake schedules the start after a serialized delay; the
 * coroutine begins the load; Update copies its progress into the bar and destroys this object once
 * progress reaches 1.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadMenu : MonoBehaviour
{
    private AsyncOperation async;

    [SerializeField]
    private LoadingBar loadingBar;

    [SerializeField]
    private float delay;

    private bool isManiMenuShow = false;

    private string level = "0_InitMenu";

    private static bool wasLoaded = false;

    private void Awake()
    {
        loadingBar.SetProgress(0f);
        // Cancelling first leaves only one pending call, even if one was already queued.
        CancelInvoke("StartLoadAsyncMainMenu");
        Invoke("StartLoadAsyncMainMenu", delay);
    }

    private void StartLoadAsyncMainMenu()
    {

        // The flag is static and never reset, so any later instance skips loading.
        if (wasLoaded)
        {
            return;
        }

        wasLoaded = true;
        
        StartCoroutine("LoadMainMenuLevel");
    }

    private void LoadMainMenu()
    {
        if(isManiMenuShow)
        {
            return;
        }

        isManiMenuShow = true;
    }

    void Update()
    {
        if (async != null)
        {
            loadingBar.SetProgress(async.progress);

            if (async.progress >= 1f)
            {
                Destroy(this.gameObject);
            }
        }
    }

    private void OnDestroy()
    {
        
    }

    private IEnumerator LoadMainMenuLevel()
    {
        if (level != string.Empty)
        {
            Debug.Log("start fist loading");
            if (async == null)
            {
                async = SceneManager.LoadSceneAsync(level);
                // Clearing the name makes a rerun of this coroutine skip the load.
                level = string.Empty;
                LoadMainMenu();
                yield return async;
            }
            else
            {
                yield return 0;
            }
        }

        Debug.Log("loading end : " + async.isDone);
        LoadMainMenu();
        
        // Destroys this object once the awaited load has finished.
        Destroy(this.gameObject);
    }
}
