/*
 * Holds the message label, the Cancel and OK buttons and a four-placeholder text format for the
 * reset confirmation dialog.
 */
using UnityEngine;

public class OpponentSelectionResetItemDialog : MonoBehaviour
{
	public readonly string MessageFormat = "鬼呪石を1個消費して\n「団結力アップ」の発動回数をリセットします。\n\nリセット後の発動回数\n{0}回　→　[fff000]{1}[-]回\n\n消費後の所持鬼呪石\n{2}個　→　[FF0000]{3}[-]個";
	
    public UILabel Message;
    public UIButton Cancel;
	public UIButton OK;
}
