/*
 * Moves a platform back and forth along the segment between two endpoints. The inherited state
 * holds a signed integer direction that is negated at each end. ReciveSyncStart reads the
 * endpoints and speed from the network instantiation data and turns them into absolute positions
 * around the synced start position. Each frame, Update checks the x bound for the current
 * direction, then recomputes the unit direction and advances the platform. At an end, the master
 * client broadcasts the negated state by RPC, and every client also applies it locally.
 */
using UnityEngine;

public class MovePlatform : EnvSyncObject
{
    [SerializeField]
    private Vector3 moveFrom;
    [SerializeField]
    private Vector3 moveTo;
    [SerializeField]
    private float speed = 3.0f;

    private Vector3 startPos;
    /// <summary>
    /// Zero means the spawn data has not been read yet; ReadSpawnData uses it as a guard, so it
    /// reads only once.
    /// </summary>
    private int startDirect;

    private Vector3 nDirect;

	protected override void OnStart()
    {
        base.OnStart();
        ReadSpawnData();
    }

    private void ReadSpawnData()
    {
        if (startDirect == 0)
        {
            // The instantiation data is read as moveFrom, moveTo and speed, in that order, cast to
            // Vector3, Vector3 and float.
            object[] customData = enviromentSync.photonView.instantiationData;
            moveFrom = (Vector3)customData[0];
            moveTo = (Vector3)customData[1];
            speed = (float)customData[2];

            // Truncated x span becomes the initial state, at least 1 so a span under 1 moves too.
            startDirect = Mathf.Max(1, (int)Mathf.Abs(moveTo.x - moveFrom.x));

            // Swaps so that moveFrom is the left end, because Update tests moveTo.x when moving
            // right and moveFrom.x when moving left; for example, from x 4 to x 1 gives
            // startDirect 3, then from becomes 1 and to becomes 4.
            if (moveTo.x < moveFrom.x)
            {
                Vector3 buf = moveTo;
                moveTo = moveFrom;
                moveFrom = buf;
            }
        }
    }

    public override void ReciveSyncStart(Vector3 pos, int seed)
    {
        ReadSpawnData();

        base.ReciveSyncStart(pos, seed);
        // A positive state points toward moveTo; Normalize removes its magnitude, and ChangeDirect
        // alternates it between plus and minus startDirect.
        state = startDirect;
        startPos = pos;
        // The endpoints were offsets until this step; they only become world positions relative to
        // the synced start here.
        moveFrom = startPos + moveFrom;
        moveTo = startPos + moveTo;

        CalcDirect();
    }

    public override void ReciveSyncState(int state)
    {
        base.ReciveSyncState(state);
        CalcDirect();
    }

	void Update ()
    {
        // t is about 1 at 60 fps and about 2 at 30 fps, so speed is a distance per frame at 60
        // fps.
        float t = Time.smoothDeltaTime * 60.0f;

        Vector3 pos = transform.position;

        if(nDirect.x > 0.0f)
        {
            if(pos.x >= moveTo.x)
            {
                ChangeDirect();
            }
        }
        else
        {
            if (pos.x <= moveFrom.x)
            {
                ChangeDirect();
            }
        }

        // Recomputed every frame from state, so a direction flip from ChangeDirect or from the RPC
        // takes effect at once.
        nDirect = state * (moveTo - moveFrom);
        nDirect.Normalize();

        pos += (nDirect * t) * speed;

        transform.position = pos;
	}

    private void ChangeDirect()
    {
        int currDirect = -state;
        if (PhotonNetwork.isMasterClient)
        {
            enviromentSync.photonView.RPC("SyncState", PhotonTargets.AllViaServer, currDirect);
        }

        // Applied locally without waiting for the server echo of the RPC.
        ReciveSyncState(currDirect);
    }

    private void CalcDirect()
    {
        nDirect = state * (moveTo - moveFrom);
        nDirect.Normalize();
    }

    void OnTriggerEnter2D(Collider2D other)
    {
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;

        if (Application.isEditor && !Application.isPlaying)
        {
            Gizmos.DrawLine(transform.position + moveFrom, transform.position + moveTo);
        }
        else
        {
            Gizmos.DrawLine(moveFrom, moveTo);
        }
    }
}
