using UnityEngine;

/// <summary>
/// Base of the game's managers. Instance is the object that called InitInstance (from its Awake);
/// read before any did, it is the scene's T, set up at once, else a new GameObject named after T
/// with a T on it, whose Awake registers it.
/// </summary>
public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;
    private bool isInitInstance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                // The scene's own object is set up here if it is asked for before its Awake ran.
                Singleton<T> found = FindObjectOfType<T>() as Singleton<T>;
                if (found != null)
                {
                    found.InitInstance();
                }
                else
                {
                    new GameObject(typeof(T).Name).AddComponent<T>();
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// True when an instance is registered and not destroyed; never creates one.
    /// </summary>
    public static bool IsExist
    {
        get { return instance != null; }
    }

    /// <summary>
    /// Registers this object as the instance, then runs AfterInitInstance once per object.
    /// </summary>
    protected void InitInstance()
    {
        instance = this as T;
        if (!isInitInstance)
        {
            isInitInstance = true;
            AfterInitInstance();
        }
    }

    public virtual void AfterInitInstance()
    {
    }
}
