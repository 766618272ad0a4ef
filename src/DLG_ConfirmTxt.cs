/*
 * Confirm dialog whose title, body and accept-button labels are set before showing.
 */
using UnityEngine;
using UnityEngine.UI;

public class DLG_ConfirmTxt : DLG_Confirm
{
	public Text TXT_Title;
	public Text TXT_Text;
	public Text TXT_Accept;

	public void Initialise(string title, string text, string accept)
	{
		TXT_Title.text=title;
		TXT_Text.text=text;
		TXT_Accept.text=accept;
	}
}
