using UnityEngine;

/// <summary>
/// Network sync of an avatar's position. CharAvatar turns it off while idle or dead and back on
/// when it runs; remote copies also sync y while they are out of view (isYSync).
/// </summary>
public abstract class SyncAbstract : Photon.MonoBehaviour
{
    /// <summary>
    /// Seconds after the start during which the runner counts as just started.
    /// </summary>
    public float startSyncDelay = 0.5f;
    [System.NonSerialized]
    public bool isYSync = false;

    protected bool isSync = false;
    protected Vector3 lastSyncPos;

    public virtual void EnableSync()
    {
        isSync = true;
        ForceSync(1);
    }

    public virtual void DisableSync()
    {
        isSync = false;
    }

    /// <summary>
    /// Moves the synced position toward the current one by lerp (1 takes it at once).
    /// </summary>
    public abstract void ForceSync(float lerp);

    public Vector3 GetLastSyncPos()
    {
        return lastSyncPos;
    }
}
