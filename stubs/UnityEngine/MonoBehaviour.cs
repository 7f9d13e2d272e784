// Stand-in for the Unity engine's MonoBehaviour, Coroutine and WaitForSeconds (UnityEngine).
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, live;

        internal override void Refresh()
        {
            if (destroyed) return;
            if (gameObject.IsAsset) { live = false; return; }
            bool active = gameObject.activeInHierarchy;
            if (!active) Engine.StopRoutines(this);
            if (active && !awoken)
            {
                awoken = true;
                Engine.Send(this, "Awake");
            }
            bool want = !destroyed && enabled && gameObject.activeInHierarchy;
            if (want != live)
            {
                live = want;
                Engine.Send(this, want ? "OnEnable" : "OnDisable");
            }
        }

        public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, 0f); }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            if (Engine.FindMethod(GetType(), methodName, 0) == null)
            {
                Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }
            Engine.invokes.Add(new Engine.Invocation { owner = this, name = methodName, due = Time.time + time, rate = repeatRate });
        }

        public void CancelInvoke() { Engine.CancelInvokes(this, null); }
        public void CancelInvoke(string methodName) { Engine.CancelInvokes(this, methodName); }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Engine.StartRoutine(this, routine);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            var m = Engine.FindMethod(GetType(), methodName, 0);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }

        public static void print(object message) { Debug.Log(message); }
    }

    /// <summary>
    /// Unlike Unity's Coroutine and WaitForSeconds, neither class here derives from
    /// YieldInstruction, so type tests against that base do not match them.
    /// </summary>
    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal Coroutine waiter;
        internal float resumeAt;
        internal int frame;
        internal bool done;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
}
