/*
 * Holds one slot column's icon, leader and front/back markers, and stat labels, which
 * PartyEditPvpScene fills for each party slot.
 */
using UnityEngine;

public class PartyEditPvpSceneMemberColumn : MonoBehaviour
{
    public PlayerCardIcon Icon;
    public Transform LeaderMark;
    public Transform Front;
    public Transform Back;
    public UILabel Cost;
    public UILabel HP;
    public UILabel Attack;
    public UILabel Defense;
    public UILabel Recover;
    public UILabel Unison;
    public UILabel Speed;
 
}
