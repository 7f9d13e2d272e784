// Stand-in for the Unity engine's PlayerPrefs (UnityEngine): kept in memory and in PlayerPrefs.txt under
// Application.persistentDataPath, one "key<TAB>type<TAB>value" line each (escaped).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public sealed class PlayerPrefs
    {
        static Dictionary<string, object> data = new Dictionary<string, object>();
        static string loadedFrom;

        /// <summary>
        /// Unity keeps PlayerPrefs in a platform store, such as the registry on Windows or a plist
        /// on macOS, not in a file under persistentDataPath.
        /// </summary>
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, object> Data
        {
            get
            {
                if (loadedFrom != Application.persistentDataPath) Load();
                return data;
            }
        }

        internal static void Reload() { loadedFrom = null; }

        static void Load()
        {
            loadedFrom = Application.persistentDataPath;
            data = new Dictionary<string, object>();
            if (!File.Exists(FilePath)) return;
            foreach (string line in File.ReadAllLines(FilePath))
            {
                string[] p = line.Split('\t');
                if (p.Length != 3) continue;
                string key = Unescape(p[0]), v = Unescape(p[2]);
                if (p[1] == "i") data[key] = int.Parse(v, CultureInfo.InvariantCulture);
                else if (p[1] == "f") data[key] = float.Parse(v, CultureInfo.InvariantCulture);
                else data[key] = v;
            }
        }

        public static void Save()
        {
            var sb = new StringBuilder();
            foreach (var kv in Data)
            {
                string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                string v = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : string.Format(CultureInfo.InvariantCulture, "{0}", kv.Value);
                sb.Append(Escape(kv.Key)).Append('\t').Append(type).Append('\t').Append(Escape(v)).Append('\n');
            }
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, sb.ToString());
        }

        /// <summary>
        /// Each set rewrites the whole file at once, whereas Unity holds changes in memory until
        /// Save or quit. Unity also has GetFloat, SetFloat and HasKey, which are absent here.
        /// </summary>
        static void Set(string key, object value) { Data[key] = value; Save(); }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Data.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Data.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static void DeleteKey(string key) { if (Data.Remove(key)) Save(); }
        public static void DeleteAll() { Data.Clear(); Save(); }

        static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }
    }
}
