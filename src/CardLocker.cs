/*
 * Shows a lock overlay on a card, with a lock sprite from the main menu and a caption. ShowLocker
 * describes a price requirement and appends the threshold. ShowUnavalable marks the card
 * unavailable. HideLocker deactivates the overlay.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardLocker : MonoBehaviour {

	[SerializeField]
	private Image lockImage;

	[SerializeField]
	private Text lockText;

	public bool isActive
	{
		get
		{
			return gameObject.activeSelf;
		}
	}
		
	public void ShowLocker (MainMenu.PriceType lockType, int lockTreshold) 
	{
		gameObject.SetActive(true);
		// Depends on a MainMenu registered under MAIN in AbstractMenu.
		lockImage.sprite = AbstractMenu.GetMainMenu().GetLockSprite(MainMenu.Unavailability.LOCKED);
		lockImage.SetNativeSize();

		switch(lockType)
		{
		case MainMenu.PriceType.PRICE_SOUL:
			lockText.text = "Collect souls";
			break;
		case MainMenu.PriceType.PRICE_GEMS:
			lockText.text = "Collect gems";
			break;
		case MainMenu.PriceType.PRICE_EQUIPED:
			lockText.text = "Equip item";
			break;
		case MainMenu.PriceType.PRICE_VIDEO:
			lockText.text = "Watch video";
			break;
		case MainMenu.PriceType.PRICE_LEVEL:
			lockText.text = LocalizationController.Instance.GetStr("LVL_SHORT");

			// This scale and colour stay on a reused locker until UNAVAILABLE_CHARACTER sets its
			// own.
			lockImage.rectTransform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
			lockImage.color = Color.white;
			break;
		case MainMenu.PriceType.PRICE_FREE:
			lockText.text = "Unlock for free";
			break;
		default:
			break;
		}

		// For example, PRICE_GEMS with 50 gives "Collect gems50"; the default case keeps the
		// earlier text and still appends.
		lockText.text += lockTreshold.ToString();
	}

	public void ShowUnavalable (MainMenu.Unavailability unavalablility, int unavalabliledata) 
	{
		gameObject.SetActive(true);
		lockImage.sprite = AbstractMenu.GetMainMenu().GetLockSprite(MainMenu.Unavailability.UNAVAILABLE);
		lockImage.SetNativeSize();

		// Only UNAVAILABLE_CHARACTER changes the text, scale or colour; every other case keeps
		// what the last call left.
		switch(unavalablility)
		{
		case MainMenu.Unavailability.AVAILABLE:
			break;
		case MainMenu.Unavailability.UNAVAILABLE_CHARACTER:
			lockText.text = LocalizationController.Instance.GetStr("SWITCH");

			lockImage.rectTransform.localScale = new Vector3(.8f, .8f, .8f);
			lockImage.color = lockText.color;
			break;
		case MainMenu.Unavailability.UNAVAILABLE_SKIN:
			break;
		case MainMenu.Unavailability.UNAVAILABLE_HAIR:
			break;
		case MainMenu.Unavailability.UNAVAILABLE_HEAD:
			break;
		case MainMenu.Unavailability.UNAVAILABLE_BODY:
			break;
		case MainMenu.Unavailability.UNAVAILABLE_LEGS:
			break;
		default:
			break;
		}
	}

	public void HideLocker()
	{
		gameObject.SetActive(false);
	}
}
