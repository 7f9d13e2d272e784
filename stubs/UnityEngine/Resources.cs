// Stand-in for the Unity engine's Resources (UnityEngine): assets come from a registry filled by the Player or a test.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly List<KeyValuePair<string, Object>> assets = new List<KeyValuePair<string, Object>>();

        public static void Register(string path, Object asset)
        {
            path = path.Trim('/');
            assets.RemoveAll(a => a.Key == path);
            assets.Add(new KeyValuePair<string, Object>(path, asset));
        }

        internal static void Clear() { assets.Clear(); }

        /// <summary>
        /// Unity also has Load(path, Type), LoadAsync and UnloadUnusedAssets; only the path and
        /// generic forms exist here.
        /// </summary>
        public static Object Load(string path)
        {
            path = path.Trim('/');
            foreach (var a in assets) if (a.Key == path) return a.Value;
            return null;
        }

        public static T Load<T>(string path) where T : Object { return As<T>(Load(path)); }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            path = path.Trim('/');
            var list = new List<T>();
            foreach (var a in assets)
            {
                int slash = a.Key.LastIndexOf('/');
                T t = (slash < 0 ? "" : a.Key.Substring(0, slash)) == path ? As<T>(a.Value) : null;
                if (t != null) list.Add(t);
            }
            return list.ToArray();
        }

        static T As<T>(Object o) where T : Object
        {
            if (o == null) return null;
            if (o is T t) return t;
            if (o is GameObject go) return go.GetComponent(typeof(T)) as T;
            if (o is Component c && typeof(T) == typeof(GameObject)) return c.gameObject as T;
            return null;
        }
    }
}
