/*
 * Base behaviour for a modal popup. Open and Close flip isShowed, report the change to
 * PopUpController, and then either play an "Open" or "Close" clip on the Animation or finish at
 * once through OnOpenEnd or OnCloseEnd. Button and lifecycle reactions come first from delegates
 * set in code and otherwise from trigger events configured in the inspector. OK and Cancel fall
 * back to Close when neither is set. A finished close destroys the object, unless
 * PrepareScenePopUp marked the popup, in which case it is only deactivated so it can be shown
 * again.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[ExecuteInEditMode]
public class PopUp : MonoBehaviour
{
    public delegate void PopUpCallBack();
    public delegate void PopUpBoolCallBack();
 
    /// <summary>
    /// A delegate set from code takes precedence over the matching inspector trigger below, and a
    /// null delegate lets that trigger run.
    /// </summary>
    public PopUpCallBack openCallback;
    public PopUpCallBack closeCallback;

    public PopUpCallBack okBtnCallback;
    public PopUpCallBack cancelBtnCallback;

    [SerializeField]
    protected EventTrigger.TriggerEvent openCallbackTriger;
    [SerializeField]
    protected EventTrigger.TriggerEvent closeCallbackTriger;

    [SerializeField]
    protected EventTrigger.TriggerEvent okBtnCallbackTriger;
    [SerializeField]
    protected EventTrigger.TriggerEvent cancelBtnCallbackTriger;

    /// <summary>
    /// When true, the controller does not fade its shared panel in for this popup, and this popup
    /// does not keep the panel from fading out.
    /// </summary>
    [SerializeField]
    private bool useManualBlackBack;
    public bool IsUseManualBlackBack { get { return useManualBlackBack; } }

    [SerializeField]
    private bool isShowed;

    public bool IsShowed { get { return isShowed; } }

    [SerializeField]
    private bool isDontDeleteOnDestroy;
    public bool IsDontDeleteOnDestroy { get { return isDontDeleteOnDestroy; } }

    /// <summary>
    /// Close returns without closing such a popup, and the controller never puts it in its open
    /// list, so Escape and CloseAll skip it; only ForceClose hides it.
    /// </summary>
    public bool neverClose;
    
    [SerializeField]
    private Animation myAnimation;
    [SerializeField]
    protected FadePlane blackBack;

    public bool playPopUpSound = true;

    /// <summary>
    /// The controller calls this for popups placed in the scene, so closing them deactivates them
    /// rather than destroying them.
    /// </summary>
    public void PrepareScenePopUp()
    {
        isDontDeleteOnDestroy = true;
    }

    /// <summary>
    /// Returns true only when the popup was hidden and is now opening. The popup sound plays on
    /// each call, even when the popup was already showing.
    /// </summary>
    public virtual bool Open()
    {
        if (playPopUpSound)
        {
            GUIController.Instance.OnPopUpPlay();
        }
        var willOpen = !isShowed;
        if (willOpen)
        {
            gameObject.SetActive(true);
            if (myAnimation != null)
            {
                // isShowed is set before the controller call, so the controller's IsShowed check
                // does not call Open a second time.
                isShowed = true;
                PopUpController.Instance.ShowPopUp(this);
                // In this branch OnOpenEnd and the open callback are not run here; only the branch
                // without an Animation runs them immediately.
                myAnimation.Play("Open");
            }
            else
            {
                isShowed = true;
                PopUpController.Instance.ShowPopUp(this);
                OnOpenEnd();
            }
        }
        return willOpen;
    }

    public virtual bool Close()
    {
        // Reports success without closing, so callers treat a neverClose popup as handled.
        if (neverClose)
            return true;
        return ForceClose();
    }

    public virtual bool ForceClose()
    {
        var wasShowed = isShowed;
        if (isShowed)
        {
            if (myAnimation != null)
            {
                isShowed = false;
                // The controller drops the popup from its open list, and may fade the backdrop
                // out, before the close clip plays.
                PopUpController.Instance.ClosePopUp(this);
                myAnimation.Play("Close");
            }
            else
            {
                isShowed = false;
                PopUpController.Instance.ClosePopUp(this);
                OnCloseEnd();
            }
        }
        // Returns whether the popup was showing before the call.
        return wasShowed;
    }

    /// <summary>
    /// The base class ignores content and only stores the three delegates. Passing null brings back
    /// the inspector triggers and, for OK and Cancel, the default Close.
    /// </summary>
    public virtual void SetContent(PopUpCallBack pOnOkPress, PopUpCallBack pOnCancelPress, PopUpCallBack pOnClosePress, string content = "")
    {
        okBtnCallback     = pOnOkPress;
        cancelBtnCallback = pOnCancelPress;
        closeCallback     = pOnClosePress;
    }

    /// <summary>
    /// Exactly one reaction runs: the delegate if set, else the inspector trigger if it has
    /// persistent listeners, else Close. A delegate must close the popup itself if that is wanted.
    /// </summary>
    public virtual void OkBtnPress()
    {
        if (okBtnCallback != null)
        {
            okBtnCallback();
        }
        else if (okBtnCallbackTriger.GetPersistentEventCount() > 0)
        {
            var baseEventData = PopUpController.Instance.BuildBaseEventData();
            okBtnCallbackTriger.Invoke(baseEventData);
        }
        else
        {
            Close();
        }
    }

    /// <summary>
    /// Uses the same order of precedence as OkBtnPress.
    /// </summary>
    public virtual void CancelBtnPress()
    {
        if (cancelBtnCallback != null)
        {
            cancelBtnCallback();
        }
        else if (cancelBtnCallbackTriger.GetPersistentEventCount() > 0)
        {
            var baseEventData = PopUpController.Instance.BuildBaseEventData();
            cancelBtnCallbackTriger.Invoke(baseEventData);
        }
        else
        {
            Close();
        }
    }

    private void OnOpenEnd()
    {
        if (openCallback != null)
        {
            openCallback();
        }
        else if (openCallbackTriger.GetPersistentEventCount() > 0)
        {
            var baseEventData = PopUpController.Instance.BuildBaseEventData();
            openCallbackTriger.Invoke(baseEventData);
        }
    }

    /// <summary>
    /// Runs the close callback before the object is destroyed or deactivated. The delegate is not
    /// cleared here, so a kept popup holds it until SetContent replaces it.
    /// </summary>
    private void OnCloseEnd()
    {
        if (closeCallback != null)
        {
            closeCallback();
        }
        else if (closeCallbackTriger.GetPersistentEventCount() > 0)
        {
            var baseEventData = PopUpController.Instance.BuildBaseEventData();
            closeCallbackTriger.Invoke(baseEventData);
        }

        if (!isDontDeleteOnDestroy)
        {
            Destroy(gameObject);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public void ClickSoundPlay()
    {
        GUIController.Instance.OnClickPlay();
    }

    public void u_Close()
    {
        Close();
    }
}
