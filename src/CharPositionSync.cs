using UnityEngine;

/// <summary>
/// The avatar's SyncAbstract. While sync is on, the owner records its position every frame as the
/// last synced position, the state the other clients of the room follow.
/// </summary>
public class CharPositionSync : SyncAbstract
{
    public override void ForceSync(float lerp)
    {
        lastSyncPos = Vector3.Lerp(lastSyncPos, transform.position, lerp);
    }

    void LateUpdate()
    {
        if (isSync && photonView.isMine)
        {
            ForceSync(1);
        }
    }
}
