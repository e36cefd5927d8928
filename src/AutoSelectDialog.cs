/*
 * Reports which auto-select option the player tapped: each tap handler passes its SelectType to
 * onAnyTap, which invokes onTap if one is set and then hides the dialog.
 */
using UnityEngine;

using System;

public class AutoSelectDialog
	: MonoBehaviour
{
	public Action<SelectType> onTap;

	public enum SelectType
	{
		Best, Attr0, Attr1, Attr2, Attr3, Attr4,
	}

	public void OnTapBest()
	{
		onAnyTap(SelectType.Best);
	}
	public void OnTapAttr0()
	{
		onAnyTap(SelectType.Attr0);
	}
	public void OnTapAttr1()
	{
		onAnyTap(SelectType.Attr1);
	}
	public void OnTapAttr2()
	{
		onAnyTap(SelectType.Attr2);
	}
	public void OnTapAttr3()
	{
		onAnyTap(SelectType.Attr3);
	}
	public void OnTapAttr4()
	{
		onAnyTap(SelectType.Attr4);
	}
	/// <summary>
	/// Cancel hides the dialog without invoking onTap, so subscribers never hear about it.
	/// </summary>
	public void OnTapCancel()
	{
		SoundManager.Play(SoundID.SE_0003);

		gameObject.SetActive(false);
	}

	void onAnyTap(SelectType type)
	{
		if (onTap != null)
			onTap(type);

		gameObject.SetActive(false);
	}
}
