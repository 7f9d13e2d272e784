/*
 * Drives a menu tab button: three mutually exclusive animator triggers show, idle or hide it, and
 * every frame it polls a HintController dirty flag chosen by menuID to refresh a numeric badge.
 */
using UnityEngine;
using UnityEngine.UI;

public class BaseButton : MonoBehaviour {
	private Animator myAniamtor;
	public BaseDownMenu baseDownMenu;

	//0 - hide everytime
	//1 - hide if not empty character
	//2 - hide if not empty shop
	public int menuID;

	[SerializeField]
	private Text hintText;

	private void Awake() {
		myAniamtor = GetComponentInChildren<Animator>();
	}

	public void ShowUp() {
		// The slide sound is delayed 0.2 s and only scheduled when the main menu really changed
		// screen; CancelInvoke keeps repeated calls from stacking sounds.
		if (AbstractMenu.GetMainMenu ().prevScreenID != AbstractMenu.GetMainMenu ().screenID) {
			CancelInvoke ("playSound");
			Invoke ("playSound", 0.2f);
		}
		baseDownMenu.HideBottomButtons ();

		// Clearing the other two triggers leaves only the requested one pending, so a stale
		// trigger cannot replay after this transition.
		myAniamtor.ResetTrigger ("HideUp");
		myAniamtor.ResetTrigger ("Idle");
		myAniamtor.SetTrigger ("ShowUp");
	}

	private void playSound() {
		Singleton<GUIController>.Instance.OnSlidePlay ();
	}

	public void Idle() {
		myAniamtor.ResetTrigger ("HideUp");
		myAniamtor.ResetTrigger ("ShowUp");
		myAniamtor.SetTrigger ("Idle");
	}

	public void HideUp() {
		myAniamtor.ResetTrigger ("ShowUp");
		myAniamtor.ResetTrigger ("Idle");
		myAniamtor.SetTrigger ("HideUp");
	}

	private void hint(int hints) {
		if (hints > 0) {
			hintText.transform.parent.gameObject.SetActive (true);
			hintText.text = hints > 0 ? hints.ToString () : "";
		} else {
			hintText.transform.parent.gameObject.SetActive (false);
		}
	}

	private void Update () {
		switch (menuID) {
		case 1:
			// Clearing the flag right after reading it makes the badge refresh once per change
			// rather than every frame.
			if(Singleton<HintController>.Instance.IsDirty(HintController.UpdateMask.CHARACTER_TAB)) {
				Singleton<HintController>.Instance.Clear(HintController.UpdateMask.CHARACTER_TAB);
				int charCount = Singleton<HintController>.Instance.charCount;
				hint(charCount);
			}
			break;
		case 2:
			if(Singleton<HintController>.Instance.IsDirty(HintController.UpdateMask.SHOP_TAB)) {
				Singleton<HintController>.Instance.Clear(HintController.UpdateMask.SHOP_TAB);
				int shopCount = Singleton<HintController>.Instance.shopCount;
				hint(shopCount);
			}
			break;
		case 0:
			hintText.transform.parent.gameObject.SetActive(false);
			break;

		// -1 tracks the parts tab and -2 keeps the badge hidden like 0; any other ID leaves the
		// badge untouched.
		case -1:
			if (Singleton<HintController>.Instance.IsDirty(HintController.UpdateMask.PARTS_TAB)) {
				Singleton<HintController>.Instance.Clear(HintController.UpdateMask.PARTS_TAB);
				int partsCount = Singleton<HintController>.Instance.partsCount;
				hint(partsCount);
			}
			break;
		case -2:
			hintText.transform.parent.gameObject.SetActive(false);
			break;
		default:
			break;
	}
	}
}
