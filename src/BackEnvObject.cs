/*
 * Background environment piece that auto-destroys while enabled. When its lifetime ends it goes
 * back to the level's pool if it was taken from one, and is destroyed otherwise.
 */
using UnityEngine;

public class BackEnvObject : EnvObject
{
    void OnEnable()
    {
        autoDestroy = true;
    }

    void OnDisable()
    {
        autoDestroy = false;
    }

    public void SetFromPool(bool isFromPool)
    {
        isPoolElement = isFromPool;
    }

    protected override void ReturnToPool()
    {
        if (isPoolElement)
        {
            Singleton<GameController>.Instance.level.ReturnBackEnvToPool(this);
            autoDestroy = false;
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
