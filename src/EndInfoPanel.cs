/*
 * Fills one end-of-game result row with the place, a platform label, the user name, a caption
 * picked by place and the souls count.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class EndInfoPanel : MonoBehaviour
{
	[SerializeField]
	protected Text placeText;
	[SerializeField]
	protected Text deviceName;
	[SerializeField]
	protected Text userName;
	[SerializeField]
	protected Text sign;
	[SerializeField]
	protected Text soulsText;

	private string[] signs= { "Best is your name",  "almost", "wow, are you disabled?", "emm... drink soda\nand dont play again" };

	public void SetData(int place,int device,string username, int souls)
	{
		placeText.text =""+ place;
		// Codes 0 to 3 map to platform labels; any other code leaves deviceName unchanged.
		switch (device)
		{
			case 0:
				deviceName.text = "Standalone";
				break;
			case 1:
				deviceName.text = "Android";
				break;
			case 2:
				deviceName.text = "IOS";
				break;
			case 3:
				deviceName.text = "Amazon";
				break;
			default:
				break;
		}
		userName.text = username;

		// Places 1 to 4 index signs directly; any other place throws IndexOutOfRangeException,
		// which is caught to show the fallback caption.
		try
		{
			sign.text = signs[place - 1];
		}
		catch (Exception)
		{
			sign.text = "dont know what to say";
		}

		soulsText.text = "souls: " + souls;
	}
}
