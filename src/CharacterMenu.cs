/*
 * Runs the character screen of the main menu. It cycles the stored room size and passes the play,
 * sign-in and pop-up button presses on to their controllers. Every frame it copies the player's
 * name, colour and trophy count into the UI. Show and Hide set an Animator "Show" flag, and Hide
 * deactivates the object only after a short delay so the closing animation can run; Show cancels
 * any deactivation still pending.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterMenu : SlideMainMenu {
	
	[SerializeField]
	protected Text roomSizeText;
	[SerializeField]
	protected Text trophytext;
	[SerializeField]
	protected Text playerNameText;
	[SerializeField]
	protected Image playerColor;
	private Animator myAnimator;
	
    public override void OnAwake()
	{
		myAnimator = GetComponent<Animator>();

		roomSizeText.text = "Players\n" + (int)Singleton<PlayerInfo>.Instance.roomSize;
	}
	
	public void OnPlayPress()
	{
		Singleton<MTaskController>.Instance.ReplaceCompletedChallanges();
		Singleton<GameController>.Instance.ConnectToLvl(true);
	}

	public void OnGPSConnectPress()
	{
		Singleton<GPSController>.Instance.Authorize(false);
	}

	public void SetRoomSize()
	{
		// Pre-increments the shared room size and wraps past the maximum back to 0. For example,
		// with a maximum of 4, a press at 4 gives 0, so 0 is one of the values cycled through.
		if (++Singleton<PlayerInfo>.Instance.roomSize > Singleton<PlayerInfo>.Instance.maxRoomSize)
		{
			Singleton<PlayerInfo>.Instance.roomSize = 0;
		}

		roomSizeText.text = "Players\n" +(int)Singleton<PlayerInfo>.Instance.roomSize;		
	}

	public void ShowPlayerPopUp()
	{
		Singleton<PopUpController>.Instance.ShowPopUp("PlayerSetting", true);
	}

    public void ShowDaylyPopUp()
    {
        Singleton<PopUpController>.Instance.ShowPopUp("DailyPopUp", true);
    }

	// Update is called once per frame
	void Update () {
		// These values are polled every frame rather than pushed on change, so edits made anywhere
		// show up here without notification.
		playerNameText.text = Singleton<PhotonController>.Instance.photonLobbyData.userNameText;
		playerColor.color = Singleton<PhotonController>.Instance.photonLobbyData.color;
		trophytext.text = Singleton<PlayerInfo>.Instance.trophy.ToString();
	}

	void _hide()
	{
		gameObject.SetActive(false);
	}

	public override void Hide()
	{
		// Cancelling first means repeated Hide calls leave one pending deactivation, 0.575 s after
		// the latest call.
		CancelInvoke("_hide");
		Invoke("_hide", 0.575f);
		if (myAnimator != null)
		{
			myAnimator.SetBool("Show", false);
		}
	}
	
	public override void Show()
	{
		CancelInvoke("_hide");

		gameObject.SetActive(true);

		if (myAnimator != null)
		{
			myAnimator.SetBool("Show", true);
		}
	}
}
