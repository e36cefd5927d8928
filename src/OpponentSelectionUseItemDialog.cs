/*
 * Holds the message label, the Reset, Cancel and OK buttons and a two-placeholder text format for
 * the item-use dialog.
 */
using UnityEngine;

public class OpponentSelectionUseItemDialog : MonoBehaviour
{
	public readonly string MessageFormat = "ゴールドを[FF0000]{0}[-]消費して、\n味方総攻撃ゲージが溜まるスピードを１バトルの間だけアップさせます。\n（現在の発動回数：{1}回）";
	
    public UILabel Message;
    public UIButton Reset;
    public UIButton Cancel;
    public UIButton OK;
}
