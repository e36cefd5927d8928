/*
 * Holds inspector references to a party-name dialog's text input and OK button.
 */
using UnityEngine;


public class EditPartyNameDialog
	: MonoBehaviour
{
	public UIInput InputField;
	public UIButton OK;
}
