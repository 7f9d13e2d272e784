/*
 * Turns a skybox material with the local avatar's x position while a level is set, and restores
 * the start angle when destroyed.
 */
using UnityEngine;

public class SkyBoxMove : MonoBehaviour
{

    [SerializeField] Material defaultSkyBox;
    [SerializeField] float rotateFrom = 0f;
    [SerializeField] float scaleRoateFactor = 0.1f;
    float rotation;

    void Start()
    {
        rotation = rotateFrom;
    }

    void OnDestroy()
    {
        defaultSkyBox.SetFloat("_Rotation", rotateFrom);
    }

    void Update()
    {
        if(Singleton<GameController>.Instance.level != null) {
        var myAvatar = Singleton<PhotonController>.Instance.myAvatar;
        if(myAvatar != null)
        {
                var pos = myAvatar.transform.position;
                // With scaleRoateFactor 0.1 and x = 50, the rotation ends up 5 past rotateFrom.
                var rot = pos.x * scaleRoateFactor;
                rotation = rotateFrom + rot;
                defaultSkyBox.SetFloat("_Rotation", rotation);
            }
        }
    }

}
