// Stand-in for the Unity engine's Android bridge (UnityEngine.AndroidJavaObject, AndroidJavaClass), for running the game's scripts off-engine.
// There is no Java VM: calls are accepted and logged, object results are dummy objects, other results default.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        // Test-readable log of every Call/CallStatic made, as "className.method".
        public static readonly List<string> calls = new List<string>();

        readonly string className;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
        }

        public void Call(string methodName, params object[] args)
        {
            calls.Add(className + "." + methodName);
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            Call(methodName, args);
            return Result<ReturnType>(methodName);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Call(methodName, args);
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            return Call<ReturnType>(methodName, args);
        }

        // A static string field answers its own name (e.g. "ACTION_VIEW").
        public FieldType GetStatic<FieldType>(string fieldName)
        {
            if (typeof(FieldType) == typeof(string))
                return (FieldType)(object)fieldName;
            return Result<FieldType>(fieldName);
        }

        T Result<T>(string member)
        {
            if (typeof(T) == typeof(AndroidJavaObject))
                return (T)(object)new AndroidJavaObject(className + "." + member);
            return default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
