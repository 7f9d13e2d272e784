/*
 * Popup with a text field: SetContent first passes the callbacks and content to the base PopUp,
 * then also shows the content string in contentText.
 */
using UnityEngine;
using UnityEngine.UI;

public class DefaultPopUp : PopUp {

    [SerializeField]
    private Text contentText;

    public override bool Open()
    {
        return base.Open();
    }

    public override void SetContent(PopUpCallBack pOnOkPress, PopUpCallBack pOnCancelPress, PopUpCallBack pOnClosePress, string contentStr)
    {
        base.SetContent(pOnOkPress, pOnCancelPress, pOnClosePress, contentStr);
        contentText.text = contentStr;
    }

    public void OnClickPress()
    {
       
    }
}
