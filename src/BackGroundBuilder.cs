/*
 * Keeps a horizontal strip of pooled background tiles covering the camera view at depth backZ
 * during play. Each frame it reads the visible left and right edges. It appends tiles at the right
 * end until the strip passes the right edge, and returns tiles from the left once they lie fully
 * left of the view. Outside play the whole strip is returned. roadChain keeps the tiles in
 * left-to-right order, which both ends rely on.
 */
using System.Collections.Generic;
using Pools;
using UnityEngine;

public class BackGroundBuilder : MonoBehaviour
{
    [SerializeField]
    TouchLocalController touchController;

    [SerializeField]
    Camera myCamera;

    [SerializeField]
    SpriteRenderer tileBegin;

    [SerializeField]
    SpriteRenderer tileEnd;

    [SerializeField]
    SpriteRenderer[] tiles;

    [SerializeField]
    Vector3 screenBeginEdge;

    [SerializeField]
    Vector3 screenEndEdge;

    PoolList<SpriteRendererPool, SpriteRenderer> roadPool;

    [SerializeField]
    float backZ = 50f;

    [SerializeField]
    float yAxisHook = 7f;
    LinkedList<SpriteRenderer> roadChain = new LinkedList<SpriteRenderer>();

    /// <summary>
    /// A concrete class is needed because PoolList takes the pool class as a type argument.
    /// </summary>
    public class SpriteRendererPool : PoolObject<SpriteRenderer>
    {
    }

    void Awake()
    {
        // The edges are read here as well, so they hold values before the first play frame.
        screenBeginEdge = touchController.GetScreenBeginEdge(backZ, new Vector3(0, 0, -1));
        screenEndEdge = touchController.GetScreenEndEdge(backZ, new Vector3(0, 0, -1));
        roadPool = new PoolList<SpriteRendererPool, SpriteRenderer>(tiles, Singleton<GameController>.Instance.gameObject, 2, 3);
    }

    void Update()
    {
        if (Singleton<GameController>.Instance.gameState == GameController.GameState.GAME_PLAY)
        {
            screenBeginEdge = touchController.GetScreenBeginEdge(backZ, new Vector3(0, 0, -1));
            screenEndEdge = touchController.GetScreenEndEdge(backZ, new Vector3(0, 0, -1));
            RoadBuild(screenEndEdge.x);
            RemoveRoadChain(screenBeginEdge.x);
        }
        else
        {
            RemoveAll();
        }
    }

    void RoadBuild(float treshold)
    {
        // An empty strip starts at x = -100; otherwise building continues from the right bound of
        // the last tile.
        float endPoint = roadChain.Count != 0 ? roadChain.Last.Value.bounds.max.x : -100f;

        // Loops while the end is at or left of the threshold; for example, end 4, threshold 10 and
        // tiles 5 wide add tiles centred at 6.5 and 11.5, and the strip then ends at 14.
        while (endPoint <= treshold)
        {
            var spr = roadPool.GetRandomPool().GetObject(Singleton<GameController>.Instance.transform);
            roadChain.AddLast(spr);

            var sprSize = spr.bounds.size.x;

            spr.transform.position = new Vector3(endPoint + sprSize / 2f, yAxisHook, backZ);
            endPoint += sprSize;
        }
    }

    void RemoveRoadChain(float treshold)
    {
        if (roadChain.Count > 0)
        {
            var sprElement = roadChain.First.Value;
            // Only the leftmost tile is tested on each pass, so removal stops at the first tile
            // that still reaches the threshold.
            while (sprElement != null && sprElement.bounds.max.x < treshold)
            {
                var pool = roadPool.GetPoolByObject(sprElement);
                pool.AddToPool(sprElement);
                roadChain.RemoveFirst();
                if (roadChain.Count == 0)
                    break;
                sprElement = roadChain.First.Value;
            }
        }
    }

    void RemoveAll()
    {
        // Returns every tile to its own pool and empties the chain, so the next play frame
        // rebuilds from x = -100.
        while (roadChain.Count > 0)
        {
            var sprElement = roadChain.First.Value;
            var pool = roadPool.GetPoolByObject(sprElement);
            pool.AddToPool(sprElement);
            roadChain.RemoveFirst();
            if (roadChain.Count == 0)
                break;
            sprElement = roadChain.First.Value;
        }
    }

    public void FixPos()
    {
        // Moves this object to x = 0 and y = 0 while keeping its depth.
        var pos = transform.position;
        transform.position = new Vector3(0, 0, pos.z);
    }
}
