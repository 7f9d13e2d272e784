using UnityEngine;

/// <summary>
/// Gameplay touch input: every new touch reported by the TouchLocalController makes the local
/// avatar jump (a second finger or a second tap gives the double jump).
/// </summary>
public class TapController : Singleton<TapController>
{
    public struct TouchData
    {
        public bool isSwipeDown;
        public Vector2 firstSwipePos;
        public Vector2 currentSwipePos;
    }

    public bool IsTapEnable = true;

    [SerializeField]
    private TouchLocalController touchController;
    [SerializeField]
    private Plane tapPlane = new Plane(Vector3.back, Vector3.zero);

    void Awake()
    {
        InitInstance();
    }

    public override void AfterInitInstance()
    {
        // Without a wired controller the one on this object is used.
        if (touchController == null)
        {
            touchController = GetComponent<TouchLocalController>();
        }
        if (touchController != null)
        {
            touchController.startTouchCallback += OnStartTouch;
        }
    }

    void OnStartTouch(ref TouchData touchData, Vector2 pos)
    {
        CharAvatar myAvatar = Singleton<PhotonController>.Instance.myAvatar;
        if (myAvatar != null)
        {
            myAvatar.JumpAction();
        }
    }

    /// <summary>
    /// The point of the game plane under a screen position; the zero vector when the ray misses it.
    /// </summary>
    public Vector3 GetTappedPlanePos(Vector3 screenPos)
    {
        Ray ray = Camera.main.ScreenPointToRay(screenPos);
        float dist;
        return tapPlane.Raycast(ray, out dist) ? ray.GetPoint(dist) : Vector3.zero;
    }
}
