// Stand-in only (not a Unity type): the frame loop, message dispatch and object registry behind the
// Unity engine stand-in, driven by tests and the Player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<KeyValuePair<AsyncOperation, Action>> loads = new List<KeyValuePair<AsyncOperation, Action>>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        internal sealed class Invocation
        {
            public MonoBehaviour owner; public string name; public float due, rate; public bool cancelled;
        }

        public static void Reset()
        {
            // Live objects go as in a scene unload (OnDisable, OnDestroy), so the game's static registries let go of them.
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.transform.parent == null && !go.IsAsset) DestroyNow(go);
            foreach (GameObject go in objects) Kill(go);
            objects.Clear(); behaviours.Clear(); invokes.Clear(); routines.Clear(); loads.Clear(); destroyQueue.Clear();
            Resources.Clear();
            SceneManager.Clear();
            Input.Clear();
            PlayerPrefs.Reload();
            Time.Clear();
        }

        public static void Step(float dt = 1f / 60f)
        {
            Time.Advance(dt);
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.live && !mb.started) { mb.started = true; Send(mb, "Start"); }
            // At most 10 FixedUpdate passes run per Step, and the next line drops any further lag
            // by moving fixedTime past time. Unity instead bounds catch-up by capping a frame's
            // deltaTime at Time.maximumDeltaTime.
            for (int n = 0; Time.fixedTime <= Time.time && n < 10; n++)
            {
                Time.inFixed = true;
                Each("FixedUpdate");
                Time.inFixed = false;
                Time.fixedTime += Time.fixedDeltaTime;
            }
            if (Time.fixedTime <= Time.time) Time.fixedTime = Time.time + Time.fixedDeltaTime;
            Each("Update");
            RunInvokes();
            RunRoutines();
            Each("LateUpdate");
            RunLoads();
            FlushDestroys();
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            Input.EndFrame();
        }

        public static void Run(float seconds, float dt = 1f / 60f)
        {
            for (float t = 0f; t < seconds - 1e-5f; t += dt) Step(dt);
        }

        public static GameObject NewPrefab(string name)
        {
            return new GameObject(name, true, typeof(Transform));
        }

        public static void SendMessageToAll(string method, params object[] args)
        {
            args = args ?? new object[0];
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.destroyed || !mb.awoken || !mb.gameObject.activeInHierarchy) continue;
                if (FindMethod(mb.GetType(), method, args.Length) != null) Send(mb, method, args);
                else if (args.Length > 0 && FindMethod(mb.GetType(), method, 0) != null) Send(mb, method);
            }
        }

        static void Each(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.live && mb.started && !mb.destroyed) Send(mb, message);
        }

        // The most-derived declaration of a message method, public or not, up to MonoBehaviour.
        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            var key = (type, name, argc);
            if (methods.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                found = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argc);
            return methods[key] = found;
        }

        internal static bool Send(MonoBehaviour mb, string name, params object[] args)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, args.Length);
            if (m == null) return false;
            try
            {
                // Any message that returns an IEnumerator is started as a coroutine. Unity allows
                // this only for some messages, such as Start, and reports an error for an Update
                // written as a coroutine.
                if (m.Invoke(mb, args) is IEnumerator e && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return true;
        }

        static void RunInvokes()
        {
            foreach (Invocation i in invokes.Where(i => i.due <= Time.time).OrderBy(i => i.due).ToList())
            {
                if (i.cancelled) continue;
                if (i.rate > 0f && !i.owner.destroyed) i.due += i.rate; else { i.cancelled = true; invokes.Remove(i); }
                if (!i.owner.destroyed) Send(i.owner, i.name);
            }
        }

        internal static void CancelInvokes(MonoBehaviour owner, string name)
        {
            foreach (Invocation i in invokes)
                if (i.owner == owner && (name == null || i.name == name)) i.cancelled = true;
            invokes.RemoveAll(i => i.cancelled);
        }

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            routines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopRoutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in routines) if (c.owner == owner) c.done = true;
        }

        static void Advance(Coroutine c)
        {
            c.frame = Time.frameCount;
            try
            {
                if (!c.routine.MoveNext()) { Finish(c); return; }
            }
            catch (Exception e) { Debug.LogException(e); Finish(c); return; }
            c.wait = c.routine.Current;
            if (c.wait is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
            else if (c.wait is IEnumerator nested) c.wait = StartRoutine(c.owner, nested);
            if (c.wait is Coroutine inner && !inner.done) inner.waiter = c;
        }

        // A coroutine waiting on a nested one goes on in the frame the nested one ends.
        static void Finish(Coroutine c)
        {
            c.done = true;
            if (c.waiter != null && !c.waiter.done && !c.waiter.owner.destroyed && c.waiter.owner.gameObject.activeInHierarchy) Advance(c.waiter);
        }

        static bool Ready(Coroutine c)
        {
            if (Time.frameCount <= c.frame) return false;
            switch (c.wait)
            {
                case WaitForSeconds _: return Time.time >= c.resumeAt;
                case AsyncOperation op: return op.isDone;
                case WWW www: return www.isDone;
                case Coroutine inner: return inner.done;
                default: return true;
            }
        }

        static void RunRoutines()
        {
            foreach (Coroutine c in routines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) c.done = true;
                else if (Ready(c)) Advance(c);
            }
            routines.RemoveAll(c => c.done);
        }

        // A scene load takes a few frames; then the old scene goes and the new one is built.
        static void RunLoads()
        {
            foreach (var load in loads.ToArray())
            {
                AsyncOperation op = load.Key;
                // progress starts at 0 and rises by 0.3 per frame. It reads 0.9 after three
                // frames, so the load completes on the fourth. Unity's AsyncOperation can be held
                // at 0.9 through allowSceneActivation, which this one has no way to do.
                if (op.progress < 0.85f) { op.progress += 0.3f; continue; }
                loads.Remove(load);
                foreach (GameObject go in objects.ToArray())
                    if (!go.destroyed && go.transform.parent == null && !go.IsAsset) DestroyNow(go);
                try { load.Value(); }
                catch (Exception e) { Debug.LogException(e); }
                op.progress = 1f;
                op.isDone = true;
            }
        }

        internal static void QueueDestroy(Object o)
        {
            if (!ReferenceEquals(o, null) && !o.destroyed && !destroyQueue.Contains(o)) destroyQueue.Add(o);
        }

        static void FlushDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                Object[] batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                var all = new List<GameObject>();
                Collect(go, all);
                var mbs = all.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
                foreach (MonoBehaviour mb in mbs)
                    if (mb.live) { mb.live = false; Send(mb, "OnDisable"); }
                foreach (MonoBehaviour mb in mbs)
                    if (mb.awoken && !mb.destroyed) Send(mb, "OnDestroy");
                Transform parent = go.transform.parent;
                if (!ReferenceEquals(parent, null)) parent.children.Remove(go.transform);
                go.transform.m_Parent = null;
                foreach (GameObject g in all) Kill(g);
            }
            else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted; destroy its GameObject instead.");
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.live) { mb.live = false; Send(mb, "OnDisable"); }
                    if (mb.awoken) Send(mb, "OnDestroy");
                    StopRoutines(mb);
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }

        static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform t in go.transform.children) Collect(t.gameObject, all);
        }

        static void Kill(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components)
            {
                c.destroyed = true;
                if (c is MonoBehaviour mb) mb.live = false;
            }
        }
    }
}
