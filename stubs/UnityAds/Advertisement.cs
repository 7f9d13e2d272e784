// Stand-in for the Unity Ads SDK (UnityEngine.Advertisements), for running the game's scripts off-engine.
// There is no ad network here: no ad is ready unless a test's own call says so.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        static bool ready;
        static ShowResult testResult = ShowResult.Finished;

        public static bool isSupported { get { return true; } }
        public static void Initialize(string appId, bool testMode)
        {
        }

        public static bool IsReady()
        {
            return ready;
        }

        // An ad shows only when ready; it is used up and the callback gets the result.
        public static void Show(string placementId, ShowOptions showOptions)
        {
            if (!ready)
                return;
            ready = false;
            if (showOptions != null && showOptions.resultCallback != null)
                showOptions.resultCallback(testResult);
        }

        // Test-only: makes one ad ready (or none), and chooses how its showing ends.
        public static void SetTestAdReady(bool isReady, ShowResult result = ShowResult.Finished)
        {
            ready = isReady;
            testResult = result;
        }
    }
}
