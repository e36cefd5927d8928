/*
 * References the name field, error label and OK button that the talk scene wires up for name
 * entry.
 */
using UnityEngine;

public class TalkSceneInputNameDialog : MonoBehaviour
{
	#region SerializeField
	public UIInput InputNameField;
	public UILabel MessageLabel;
	public UIButton OKButton;
	#endregion
}
