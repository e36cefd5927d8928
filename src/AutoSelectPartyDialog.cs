/*
 * Holds inspector references to an auto-select party dialog's best, per-attribute and cancel
 * buttons, with no behavior of its own.
 */
using UnityEngine;


public class AutoSelectPartyDialog
	: MonoBehaviour
{
	public UIButton Best;
	public UIButton[] Attrs;
	public UIButton Cancel;
}
