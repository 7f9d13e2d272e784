/*
 * Singleton that holds the GUI cameras, registers the menus with AbstractMenu, switches between
 * them, spawns purchase particles and plays interface sounds. Awake initializes the instance.
 * Start hides all menus and opens MAIN, and ShowMenu keeps the character scene in step with which
 * menu is shown.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GUIController : Singleton<GUIController> {

    public Camera guiCamera;
    public Camera charSceneCamera;
    public EventSystem eventSystem;

    [SerializeField]
    private GameObject magicCircle;
    [SerializeField]
    private AbstractMenu[] menus;
    [SerializeField]
    private AudioSource guiActionSource;
    [SerializeField]
    private AudioSource guiHintSource;
    [SerializeField]
    private AudioClip clickSound;
    [SerializeField]
    private AudioClip popUpSound;
    [SerializeField]
    private AudioClip warningSound;
    [SerializeField]
    private AudioClip slideSound;

    [SerializeField]
    private PSelfDestroy buyParticle;
    

    public override void AfterInitInstance() {
        foreach (AbstractMenu menu in menus) {
            menu.gameObject.SetActive(true);//чтоб сработал Awake
            AbstractMenu.RegisterMenu(menu);
        }
    }

    void Awake() {
        InitInstance();
    }

    void Start() {
        AbstractMenu.HideAll();
        ShowMenu(AbstractMenu.MenuListID.MAIN);
    }

    public void ShowMenu(AbstractMenu.MenuListID menuListID, bool hideOthers = true) {
        Debug.Log("ShowMenu : " + menuListID);
        AbstractMenu.ShowMenu(menuListID, hideOthers);

        // Only the MAIN menu shows the character scene camera and the magic circle, and every
        // other menu turns both off.
        if (menuListID != AbstractMenu.MenuListID.MAIN) {
            charSceneCamera.gameObject.SetActive(false);
            magicCircle.SetActive(false);
        }
        else {
            charSceneCamera.gameObject.SetActive(true);
            magicCircle.SetActive(true);
        }
    }

    public AbstractMenu GetMenu(AbstractMenu.MenuListID menuListID) {
        return AbstractMenu.GetMenu(menuListID);
    }

    public void CreateBuyParticle(Color color) {
        var buyPart = Instantiate(buyParticle);
        buyPart.GetComponent<ParticleSystem>().startColor = color;
        // With worldPositionStays false, the prefab keeps its own local position, rotation and
        // scale under the main menu's character mesh holder.
        buyPart.transform.SetParent(AbstractMenu.GetMainMenu().charMeshHolder.transform, false);
        buyPart.ToDestroy(3);
    }

    #region sounds
    public void OnClickPlay() {
        guiActionSource.clip = clickSound;
        guiActionSource.Play();
    }

    public void OnClickPlay(float volume) {
        // PlayOneShot leaves the source's clip unchanged and can overlap a click that is already
        // playing, unlike the overload without a volume.
        guiActionSource.PlayOneShot(clickSound, volume);
    }

    public void OnPopUpPlay() {
        // The pop-up, warning and slide sounds share guiHintSource, so starting one of them stops
        // whichever hint is playing.
        guiHintSource.clip = popUpSound;
        guiHintSource.Play();
    }

    public void OnWarningPlay() {
        guiHintSource.clip = warningSound;
        guiHintSource.Play();
    }

    public void OnSlidePlay() {
        guiHintSource.clip = slideSound;
        guiHintSource.Play();
    }
    #endregion

}
