/*
 * One controller for all popups. Scene popups listed in the inspector and prefabs loaded from
 * Resources are looked up by name, instantiated on demand, and opened or closed through PopUp.
 * openPopUps holds the shown popups in opening order, so its last entry is the front popup that
 * Escape and CloseFrontPopUp close. PopUp calls back into ShowPopUp and ClosePopUp when it opens
 * and closes, which keeps that list and the shared fade panel in step with the popups' IsShowed.
 * scenePopUpsByName holds only popups kept after closing, so those are reused rather than created
 * again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PopUpController : Singleton<PopUpController>
{
    [SerializeField]
    private PopUp defaultPopUpPrefab;

    [SerializeField]
    private FadePlane fadePanel;

    public EventSystem eventSystem;

    [SerializeField]
    private PopUp[] scenePopUps;

	/// <summary>
	/// Filled in AfterInitInstance; ShowPopUp searches it by name when no kept popup matches.
	/// </summary>
	private PopUp[] popUpPrefabs;

    /// <summary>
    /// The newest popup is at the end, and neverClose popups are never added.
    /// </summary>
    private LinkedList<PopUp> openPopUps = new LinkedList<PopUp>();

    private Dictionary<string,PopUp> scenePopUpsByName = new Dictionary<string,PopUp>();

    public int Count { get { return openPopUps.Count; } }

    [SerializeField]
    protected EventTrigger.TriggerEvent backButtonPressCallBack;

    /// <summary>
    /// Dictionary.Add throws if two scene popups share a name. Scene popups start inactive and are
    /// marked to be kept on close.
    /// </summary>
    public override void AfterInitInstance()
    {
        popUpPrefabs = Resources.LoadAll<PopUp>("PopUps/");
      
        foreach (var scenePopUp in scenePopUps)
        {
            scenePopUp.PrepareScenePopUp();
            scenePopUp.gameObject.SetActive(false);
            scenePopUpsByName.Add(scenePopUp.name, scenePopUp);
        }
    }

	private void Awake()
	{
		InitInstance ();
	}

    /// <summary>
    /// Event data for invoking the inspector TriggerEvents, tied to the assigned eventSystem.
    /// </summary>
    public BaseEventData BuildBaseEventData()
    {
        return new BaseEventData(eventSystem);
    }

    public void ShowDefaultPopUp(PopUp.PopUpCallBack pOnOkPress, PopUp.PopUpCallBack pOnCancelPress, PopUp.PopUpCallBack pOnClosePress, string contentStr)
    {
           // The cast throws if the default prefab is not a DefaultPopUp. ShowPopUp clears the
           // callbacks first, and SetContent then installs the caller's ones.
           DefaultPopUp defaultPopUp = (DefaultPopUp)ShowPopUp(defaultPopUpPrefab.name);
           defaultPopUp.SetContent(pOnOkPress, pOnCancelPress, pOnClosePress, contentStr);
    }

    public void ShowAppQuitPopUp()
    {
        DefaultPopUp defaultPopUp = (DefaultPopUp)ShowPopUp(defaultPopUpPrefab.name);
        // AppQuit becomes the OK delegate. Cancel and close are null, so Cancel falls back to the
        // popup's own trigger or to Close.
        defaultPopUp.SetContent(AppQuit, null, null, "Are You shure you\nwhant to quit?"); 
    }

    /// <summary>
    /// Returns the kept popup registered under this name, whether or not it is showing, or null
    /// when none is registered. Popups that are destroyed on close are never found here.
    /// </summary>
    public PopUp GetActivePopUp(string scenePopUpName)
    {
		PopUp popUp = null;
        if (scenePopUpsByName.TryGetValue(scenePopUpName, out popUp))
        {
	        return popUp;
        }
        return popUp;
    }

    /// <summary>
    /// A linear scan of the shown popups by GameObject name. A showing neverClose popup is not in
    /// the list, so it reports false.
    /// </summary>
    public bool IsPopUpActive(string scenePopUpName)
    {
        foreach (var popUp in openPopUps)
        {
            if (popUp.name == scenePopUpName)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A kept popup is reused. Otherwise the first Resources prefab with this name is instantiated,
    /// and null is returned when nothing matches. clearCallbacks resets the OK, Cancel and close
    /// delegates after showing and leaves openCallback untouched.
    /// </summary>
    public PopUp ShowPopUp(string scenePopUpName, bool clearCallbacks = true)
    {
        PopUp popUp;
        if (scenePopUpsByName.TryGetValue(scenePopUpName, out popUp))
        {
            ShowPopUp(popUp);
	        if (clearCallbacks)
	        {
		        popUp.SetContent(null, null, null);
	        }
            return popUp;
        }
        else
        {
            foreach (var item in popUpPrefabs)
            {
                if (item.name == scenePopUpName)
                {
                    popUp = Instantiate(item);
                    // Instantiate appends "(Clone)". Stripping it keeps the name equal to the
                    // prefab name used by the dictionary, IsPopUpActive and CloseFrontPopUp(name).
                    popUp.name = popUp.name.Replace("(Clone)", string.Empty);
                    popUp.transform.SetParent(transform, false);
                    // Registered here so the next request reuses this instance instead of
                    // instantiating again.
                    if (popUp.IsDontDeleteOnDestroy)
                    {
                        scenePopUpsByName.Add(popUp.name, popUp);
                    }

                    ShowPopUp(popUp);
	                if (clearCallbacks)
	                {
		                popUp.SetContent(null, null, null);
	                }
                    return popUp;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// PopUp.Open calls back into this method after it sets IsShowed, so that inner call only
    /// registers the popup and fades in. The Open branch here runs only for a popup that is not yet
    /// showing.
    /// </summary>
    public void ShowPopUp(PopUp popUp)
    {
        if (popUp.IsDontDeleteOnDestroy && !scenePopUpsByName.ContainsKey(popUp.name))
        {
            scenePopUpsByName.Add(popUp.name, popUp);
        }
        // For popups with an automatic backdrop the panel fades in on every call, even when the
        // popup is already showing.
        if (!popUp.IsUseManualBlackBack && fadePanel!=null)
        {
            fadePanel.FadeIn();
        }
        if (!popUp.IsShowed)
        {
            popUp.Open();
            if (!popUp.neverClose)
            {
                openPopUps.AddLast(popUp);
            }
        }
    }

    /// <summary>
    /// Close removes the popup from openPopUps through ClosePopUp. The loop afterwards checks that
    /// the remaining entries still report IsShowed and logs an error for any that do not.
    /// </summary>
    public void CloseFrontPopUp()
    {
        if (openPopUps.Count > 0)
        {
            openPopUps.Last.Value.Close();
        }
        foreach (var popUp in openPopUps)
        {
            if (!popUp.IsShowed)
            {
                Debug.LogError("CloseFrontPopUp but there is openPopUps with IsShowed==false");
            }
        }
    }

    /// <summary>
    /// Closes the front popup only when its name matches; popups further back are left alone even
    /// if they have that name.
    /// </summary>
    public void CloseFrontPopUp(string name)
    {
        if (openPopUps.Count > 0)
        {
            if (openPopUps.Last.Value.name == name)
            {
                openPopUps.Last.Value.Close();
            }
        }
        foreach (var popUp in openPopUps)
        {
            if (!popUp.IsShowed)
            {
                Debug.LogError("CloseFrontPopUp but there is openPopUps with IsShowed==false");
            }
        }
    }

    public void ClosePopUp(PopUp popUp)
    {
        openPopUps.Remove(popUp);
        FadeOut();
    }

    /// <summary>
    /// The panel fades out only when no remaining open popup uses the automatic backdrop. For
    /// example, closing a manual-backdrop popup that sits above an automatic one keeps the panel
    /// in.
    /// </summary>
    private void FadeOut()
    {
        var ignore = false;
        foreach (var popUp in openPopUps)
        {
            if (!popUp.IsUseManualBlackBack)
            {
                ignore = true;
                break;
            }
        }
        if (!ignore && fadePanel != null)
        {
            fadePanel.FadeOut();
        }
    }

    /// <summary>
    /// Iterates a copy because each Close removes an entry from openPopUps through ClosePopUp, and
    /// changing a LinkedList while enumerating it throws. Clear then drops any entries whose Close
    /// did not remove them.
    /// </summary>
    public void CloseAll()
    {
        var cachedPopUps = new List<PopUp>(openPopUps);
        foreach (var popUp in cachedPopUps)
        {
            popUp.Close();
        }
        openPopUps.Clear();
    }

    void AppQuit()
    {
        CloseAll();
        Application.Quit();
    }

    /// <summary>
    /// Escape closes the front popup, or invokes the inspector back callback when no popup is open.
    /// </summary>
    void Update ()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (openPopUps.Count > 0)
            {
                CloseFrontPopUp();
            }
            else if (backButtonPressCallBack.GetPersistentEventCount()>0)
            {
                var baseEventData = PopUpController.Instance.BuildBaseEventData();
                backButtonPressCallBack.Invoke(baseEventData);
            }
        }
    }
}
