/*
 * Turns raw touch input into per-finger swipe data for up to two fingers and forwards start, hold
 * and end to callbacks, storing positions as fractions of the screen size. Update works only while
 * both this component and the global TapController allow taps, and SetTapEnable drops every
 * tracked touch. Helper methods project screen points onto a plane or pick the object under the
 * pointer through the active camera.
 */
using UnityEngine;
using System.Collections.Generic;

public class TouchLocalController : MonoBehaviour
{
    /// <summary>
    /// When false, touches that begin or move over UI are ignored.
    /// </summary>
    [SerializeField]
    private bool isMenuTapAllowed = true;
    /// <summary>
    /// Tracked touches keyed by fingerId; an entry lives from its Began phase until Ended or
    /// Canceled.
    /// </summary>
    private Dictionary<int, TapController.TouchData> touchesList = new Dictionary<int, TapController.TouchData>();

    private bool isTapEnable;
    public bool IsTapEnable { get { return isTapEnable; } }

    [SerializeField]
    private Camera myCamera;

    public delegate void TouchCallback(ref TapController.TouchData touchData, Vector2 pos);

    public TouchCallback startTouchCallback;
    public TouchCallback holdTouchCallback;
    public TouchCallback endTouchCallback;

    private void Awake()
    {
        isTapEnable = true;
    }

    private Camera GetCamera()
    {
        // Falls back to Camera.main when no camera is assigned.
        return myCamera != null ? myCamera : Camera.main;
    }

    private void OnEnable()
    {
        // Re-applies the flag so touches left from before the component was disabled are cleared.
        SetTapEnable(isTapEnable);
    }

    public Vector3 GetTapOnPlane(Vector2 screenCoord, Vector3 origin, float z)
    {
        Ray ray = GetCamera().ScreenPointToRay(new Vector3(screenCoord.x, screenCoord.y, 0));

        Vector3 hit = new Vector3();
        // Unity's Plane(Vector3, float) takes a normal and a distance, so origin acts as the
        // normal and z as the distance; when the ray misses, the zero vector is returned.
        Plane hplane = new Plane(origin, z);
        float dist = 0.0f;

        if (hplane.Raycast(ray, out dist))
        {
            hit = ray.GetPoint(dist);
        }

        return hit;
    }

    public Vector3 GetScreenBeginEdge(float z, Vector3 origin)
    {
        // Bottom-left screen corner, projected onto the same plane as in GetTapOnPlane.
        Vector3 tapPoint = new Vector3(0, 0, z);

        Ray ray = GetCamera().ScreenPointToRay(tapPoint);

        Vector3 hit = new Vector3();
        Plane hplane = new Plane(origin, z);
        float dist = 0.0f;

        if (hplane.Raycast(ray, out dist))
        {
            hit = ray.GetPoint(dist);
        }

        return hit;
    }

    public Vector3 GetScreenEndEdge(float z, Vector3 origin)
    {
        // Top-right screen corner, projected the same way.
        Vector3 tapPoint = new Vector3(Screen.width, Screen.height, z);

        Ray ray = GetCamera().ScreenPointToRay(tapPoint);

        Vector3 hit = new Vector3();
        Plane hplane = new Plane(origin, z);
        float dist = 0.0f;

        if (hplane.Raycast(ray, out dist))
        {
            hit = ray.GetPoint(dist);
        }

        return hit;
    }

    // Returns whatever object was tapped
    public GameObject GetTappedGameObject()
    {
        Ray ray = GetCamera().ScreenPointToRay(Input.mousePosition);

        RaycastHit hit;
        // 3D colliders are tried first; only on a miss is a 2D collider looked up.
        if (Physics.Raycast(ray, out hit))
        {
            return hit.collider.gameObject;
        }
        // The depth is minus the camera's z, which puts the point on z = 0 for a camera facing
        // along +z; a zero-length 2D raycast then finds a collider containing that point.
        var worldPoint = GetCamera().ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, -GetCamera().transform.position.z));
        RaycastHit2D hit2d = Physics2D.Raycast(worldPoint, Vector2.zero);
        if (hit2d.collider != null)
        {
            return hit2d.collider.gameObject;
        }
        return null;
    }

    public void SetTapEnable(bool isEnable)
    {
        isTapEnable = isEnable;
        // Clearing means any touch still down gets no end callback.
        touchesList.Clear();
    }

    void Update()
    {
        if (!isTapEnable || !Singleton<TapController>.Instance.IsTapEnable)
        {
            return;
        }
        try
        {
            // Touches are read when there is no EventSystem or when at least one touch exists.
            bool readTouches = UnityEngine.EventSystems.EventSystem.current == null || Input.touches.Length > 0;
            if (readTouches)
            {
                foreach (Touch touch in Input.touches)
                {
                    // When menu taps are off, touches over UI are skipped, except their end, so a
                    // tracked touch still leaves the list.
                    if (!isMenuTapAllowed && touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled &&
                        UnityEngine.EventSystems.EventSystem.current != null && UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(touch.fingerId))
                    {
                        continue;
                    }
                    // if touch is touhing right now
                    TapController.TouchData data;
                    if (touchesList.TryGetValue(touch.fingerId, out data))
                    {
                        // get touch ended
                        if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                        {
                            // An ended touch is removed before its callback and skips the hold
                            // step.
                            if (data.isSwipeDown)
                            {
                                touchesList.Remove(touch.fingerId);
                                EndTouch(ref data, touch.position);
                                continue;
                            }
                        }

                        if (data.isSwipeDown)
                        {
                            HoldTouch(ref data, touch.position);
                        }
                    }
                    else
                    {
                        // A new finger is tracked only from its Began phase and only while fewer
                        // than two are tracked, so a third finger is ignored for its whole life.
                        if (touchesList.Count < 2 && touch.phase == TouchPhase.Began)
                        {
                            data = new TapController.TouchData();
                            StartTouch(ref data, touch.position);
                            touchesList.Add(touch.fingerId, data);
                        }
                    }
                }
            }
        }
        catch
        {
            // Any exception drops all tracked touches instead of leaving stale entries.
            touchesList.Clear();
        }
    }

    void StartTouch(ref TapController.TouchData touchData, Vector2 pos)
    {
        // Positions are divided by the screen size: a touch at (540, 960) on a 1080×1920 screen
        // stores (0.5, 0.5); callbacks still get the raw pixel position.
        touchData.isSwipeDown = true;
        touchData.firstSwipePos = pos;
        touchData.firstSwipePos.x /= Screen.width;
        touchData.firstSwipePos.y /= Screen.height;

        touchData.currentSwipePos = touchData.firstSwipePos;

        if (startTouchCallback != null)
        {
            startTouchCallback(ref touchData, pos);
        }
    }

    void HoldTouch(ref TapController.TouchData touchData, Vector2 pos)
    {
        // keep updating current pos
        Vector2 nextSwipePos = pos;
        nextSwipePos.x /= Screen.width;
        nextSwipePos.y /= Screen.height;

        touchData.currentSwipePos = nextSwipePos;

        if (holdTouchCallback != null)
        {
            holdTouchCallback(ref touchData, pos);
        }
    }

    void EndTouch(ref TapController.TouchData touchData, Vector2 pos)
    {
        touchData.isSwipeDown = false;

        if (endTouchCallback != null)
        {
            endTouchCallback(ref touchData, pos);
        }
    }

    float normalise(float value, float start, float end)
    {
        float width = end - start;
        float offsetValue = value - start;   // value relative to 0

        // Wraps value into [start, end): with start -180 and end 180, 190 gives offset 370 and
        // floor(370/360) = 1, so 370 - 360 - 180 = -170.
        return (offsetValue - (Mathf.Floor(offsetValue / width) * width)) + start;
    }

    float NormilizeByCurve(float v, ref AnimationCurve curve)
    {
        // Centres a 360-wide range on the curve's last key value; a last key of 90 wraps v into
        // [-90, 270).
        float axisCenter = curve.keys[curve.length - 1].value;
        return normalise(v, axisCenter - 180.0f, axisCenter + 180.0f);
    }
}
