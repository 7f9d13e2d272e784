// Stand-in for the Unity engine's Object.Instantiate (UnityEngine): a deep clone of a GameObject hierarchy
// that copies Unity-serialized fields and points references inside the hierarchy at the clones.
#pragma warning disable SYSLIB0050 // the NotSerialized and Serializable flags are what Unity reads too
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Assembly engine = typeof(Object).Assembly;

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return CloneAsset(original);

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CloneTree(source, null, map, pairs);
            foreach (var p in pairs)
            {
                (p.Key as ISerializationCallbackReceiver)?.OnBeforeSerialize();
                CopyFields(p.Key, p.Value, map);
                if (p.Key is Behaviour b) ((Behaviour)p.Value).m_Enabled = b.m_Enabled;
                (p.Value as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            }
            root.name = source.name + "(Clone)";
            root.transform.localPosition = position ?? source.transform.position;
            root.transform.localRotation = rotation ?? source.transform.rotation;
            root.Refresh();
            return original is GameObject ? root : (Object)map[original];
        }

        static Object CloneAsset(Object original)
        {
            // Only arrays get new copies below; lists and nested serializable objects stay shared
            // with the original, whereas Unity's Instantiate copies an asset's serialized data in
            // full.
            Object copy = original.CloneRaw();
            copy.destroyed = false;
            for (Type t = copy.GetType(); t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                    if (f.GetValue(copy) is Array a) f.SetValue(copy, a.Clone());
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CloneTree(GameObject src, GameObject parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(src.name, false, src.transform.GetType());
            go.m_Active = src.activeSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            map[src] = go;
            if (parent != null) { go.transform.m_Parent = parent.transform; parent.transform.children.Add(go.transform); }
            foreach (Component c in src.components)
            {
                Component copy = c is Transform ? go.transform : (Component)Activator.CreateInstance(c.GetType(), true);
                if (!(c is Transform)) go.Attach(copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in src.transform.children) CloneTree(child.gameObject, go, map, pairs);
            return go;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth = 0)
        {
            for (Type t = src.GetType(); t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(MonoBehaviour)
                 && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                    if (Serialized(f)) f.SetValue(dst, CloneValue(f.GetValue(src), map, depth));
        }

        // What Unity's serializer gives a new script: no serialized string, array, list or [Serializable] class is null.
        internal static void Defaults(object target, int depth = 0)
        {
            for (Type t = target.GetType(); t != null && t.Assembly != engine && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    Type ft = f.FieldType;
                    if (f.DeclaringType != t || !Serialized(f) || typeof(Object).IsAssignableFrom(ft) || ft.IsValueType || f.GetValue(target) != null) continue;
                    if (ft == typeof(string)) f.SetValue(target, "");
                    else if (ft.IsArray) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (depth < 5 && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    {
                        object v = Activator.CreateInstance(ft, true);
                        f.SetValue(target, v);
                        if (!ft.IsGenericType) Defaults(v, depth + 1);
                    }
                }
        }

        // Unity's rule for game scripts: public or [SerializeField], not static/readonly/[NonSerialized], of a serializable
        // type. Fields of the engine stand-in's own types are all copied.
        static bool Serialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0) return false;
            if (f.DeclaringType.Assembly == engine) return true;
            return (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && SerializableType(f.FieldType);
        }

        static bool SerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && SerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsPointer || t.Assembly == typeof(object).Assembly) return false;
            return t.Assembly == engine || (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        static object CloneValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || (t.IsValueType && t.Assembly == engine)) return v;
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            if (v is Array a)
            {
                Type e = t.GetElementType();
                if (e.IsPrimitive || e.IsEnum || (e.IsValueType && e.Assembly == engine)) return a.Clone();
                Array r = Array.CreateInstance(e, a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(CloneValue(a.GetValue(i), map, depth + 1), i);
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (object x in (IList)v) r.Add(CloneValue(x, map, depth + 1));
                return r;
            }
            if (depth > 10 || !SerializableType(t)) return v;
            (v as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            object copy = t.IsValueType ? v : t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, copy, map, depth + 1);
            (copy as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return copy;
        }
    }
}
