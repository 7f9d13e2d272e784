// Stand-in for the Unity engine's Object (UnityEngine), for running the game's scripts off-engine.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] string m_Name;
        [NonSerialized] internal bool destroyed;

        public string name
        {
            get { return this is Component c && !ReferenceEquals(c.gameObject, null) ? c.gameObject.name : m_Name; }
            set { if (this is Component c && !ReferenceEquals(c.gameObject, null)) c.gameObject.name = value; else m_Name = value; }
        }

        // Unity's null: a destroyed object equals null and converts to false.
        public static bool operator ==(Object x, Object y)
        {
            bool xNull = ReferenceEquals(x, null) || x.destroyed, yNull = ReferenceEquals(y, null) || y.destroyed;
            return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) { return !(x == y); }
        public static implicit operator bool(Object exists) { return exists != null; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && this == null; }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        /// <summary>
        /// Only the one-argument form exists here; Unity also has Destroy(obj, t), which waits t
        /// seconds before destroying.
        /// </summary>
        public static void Destroy(Object obj) { Engine.QueueDestroy(obj); }


        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in Engine.objects)
            {
                if (go.destroyed || go.IsAsset || !go.activeInHierarchy) continue;
                if (go is T g) return g;
                T c = go.components.OfType<T>().FirstOrDefault(x => !x.destroyed);
                if (c != null) return c;
            }
            return null;
        }

        public static Object Instantiate(Object original) { return Cloner.Clone(original, null, null); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, position, rotation);
        }

        internal Object CloneRaw() { return (Object)MemberwiseClone(); }
    }
}
