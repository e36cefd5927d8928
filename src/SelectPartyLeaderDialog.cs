/*
 * Holds inspector references for a leader-selection dialog: the leader skill's name and text, a
 * colour and icon for the no-effect case, a leader frame, member icons, and cancel and OK buttons.
 */
using UnityEngine;


public class SelectPartyLeaderDialog
	: MonoBehaviour
{
	public UILabel LeaderSkillName;
	public UILabel LeaderSkillText;
	public Color LeaderSkillNoFxColor = Color.white;
	public Transform LeaderSkillNoFxIcon;
	public Transform LeaderFrame;
	public PlayerCardIcon[] Members;
	public UIButton Cancel;
	public UIButton OK;
}
