// Stand-in for the Unity engine's SceneManager (UnityEngine.SceneManagement): scenes come from a registry of build actions.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public class SceneManager
    {
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();

        public static void Register(string name, Action build) { scenes[name] = build; }

        internal static void Clear() { scenes.Clear(); }

        /// <summary>
        /// Only loading by name exists here; Unity also loads by build index and has LoadScene and
        /// GetActiveScene.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (!scenes.TryGetValue(sceneName, out Action build))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var op = new AsyncOperation();
            Engine.loads.Add(new KeyValuePair<AsyncOperation, Action>(op, build));
            return op;
        }
    }
}
