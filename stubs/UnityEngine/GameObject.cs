// Stand-in for the Unity engine's GameObject (UnityEngine), for running the game's scripts off-engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Setting layer to any int is kept as is here, whereas Unity accepts only 0 to 31 and reports
    /// an error for other values.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool m_Active = true, asset;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false, typeof(Transform)) { }

        internal GameObject(string name, bool asset, Type transformType)
        {
            this.name = name;
            this.asset = asset;
            transform = (Transform)Activator.CreateInstance(transformType, true);
            Attach(transform);
            if (!asset) Engine.objects.Add(this);
        }

        public Transform transform { get; internal set; }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_Active; } }
        public bool activeInHierarchy
        {
            get { Transform p = transform.m_Parent; return m_Active && (ReferenceEquals(p, null) || p.gameObject.activeInHierarchy); }
        }
        internal bool IsAsset
        {
            get { Transform p = transform.m_Parent; return asset || (!ReferenceEquals(p, null) && p.gameObject.IsAsset); }
        }
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string tag) { return this.tag == tag; }

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            m_Active = value;
            Refresh();
        }

        // Brings every behaviour below in line with its active/enabled state (Awake, OnEnable, OnDisable).
        internal void Refresh()
        {
            if (destroyed) return;
            foreach (Component c in components.ToArray()) c.Refresh();
            foreach (Transform child in transform.children.ToArray()) child.gameObject.Refresh();
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb) Engine.behaviours.Add(mb);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        /// <summary>
        /// [DisallowMultipleComponent] is not checked here, so a second such component is always
        /// added, unlike Unity, which refuses it.
        /// </summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type need in new[] { r.m_Type0, r.m_Type1 })
                    if (need != null && GetComponent(need) == null) AddComponent(need);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(transform)) return transform;
                var rt = new RectTransform();
                rt.TakeOver(transform);
                components[0] = rt;
                rt.gameObject = this;
                transform.destroyed = true;
                return transform = rt;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Cloner.Defaults(c);
            Attach(c);
            c.Refresh();
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T t) return t;
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in components) if (c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default(T);
            T found = GetComponent<T>();
            if (found != null) return found;
            foreach (Transform child in transform.children)
            {
                found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }

        void Collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in components) if (c is T t) list.Add(t);
            foreach (Transform child in transform.children) child.gameObject.Collect(list, includeInactive);
        }
    }
}
