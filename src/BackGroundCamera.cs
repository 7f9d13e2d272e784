/*
 * Moves a camera to track a target's position, scaled per axis and offset by cameraShift, while
 * keeping the camera's own z. Update calls CameraPosShift every frame, which acts only while
 * GameController has a level and followTo is set. FixPos instead snaps straight to the local
 * avatar from PhotonController and skips the minY clamp.
 */
using UnityEngine;

public class BackGroundCamera : MonoBehaviour
{
    private Camera _camera;
    
    [SerializeField]
    private Vector3 cameraShift;

    [SerializeField]
    private Vector3 scaleMoveFactor;

    [SerializeField]
    private Transform followTo;

    [SerializeField]
    private float minY;

    private void Awake()
    {
        _camera = GetComponent<Camera>();
    }

    void CameraPosShift()
    {
        if (Singleton<GameController>.Instance.level!=null && followTo!=null)
        {
            Vector3 pos = followTo.position;
            // Each axis is scaled separately; a target x of 20 with scaleMoveFactor.x 0.5 gives 10
            // before cameraShift is added.
            Vector3 newVector = new Vector3(pos.x * scaleMoveFactor.x, pos.y * scaleMoveFactor.y, pos.z * scaleMoveFactor.z);

            Vector3 camPos = _camera.transform.position;
            Vector3 newPos = newVector+cameraShift;
            newPos.z = camPos.z;
            newPos.y = Mathf.Max(newPos.y, minY);

            // Gaps over 10 units are jumped at once instead of eased.
            if (Vector3.Distance(_camera.transform.position, newPos) > 10)
            {
                _camera.transform.position = newPos;
            }
            else
            {
                // Covers a fifth of the remaining x gap per frame, so the easing speed depends on
                // frame rate.
                camPos.x = Mathf.Lerp(camPos.x, newPos.x, 0.2f);
                camPos.y = newPos.y;
                _camera.transform.position = camPos;  
            }
          
        }

    }

    void Update()
    {
        CameraPosShift();
    }

    public void FixPos()
    {
        CharAvatar myAvatar = Singleton<PhotonController>.Instance.myAvatar;
        if (myAvatar!=null)
        {
            Vector3 pos = myAvatar.transform.position;
            Vector3 newVector = new Vector3(pos.x * scaleMoveFactor.x, pos.y * scaleMoveFactor.y, pos.z * scaleMoveFactor.z);

            Vector3 camPos = _camera.transform.position;
            Vector3 newPos = newVector+cameraShift;
            newPos.z = camPos.z;
            _camera.transform.position = newPos;
        }

    }
}
