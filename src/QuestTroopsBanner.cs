/*
 * Builds one member row per party slot by cloning a prefab under Team, then lays the rows out with
 * the grid.
 */
using Data;
using Player = Data.Player;
using UnityEngine;

[RequireComponent(typeof(UIWidget))]
public class QuestTroopsBanner : MonoBehaviour
{
	[SerializeField]
	private GameObject Team;
	
	[SerializeField]
	private GameObject MemberPrefab;
	
	public void SetParty(Player.Party party, QuestFlashing flashing, QuestScene scene, QuestConfirm confirm)
	{
		var cards = party.GetMembers();
		// The template is active only while cloning, so the clones come out active and the
		// template stays hidden.
		MemberPrefab.SetActive(true);
		for(var i = 0; i < cards.Count; i++){
			var member = NGUITools.AddChild(Team, MemberPrefab);
			// Slot 0 is the captain. Empty slots are passed on too, and SetCard shows them as
			// blank.
			var isCaptain = i == 0;
			member.GetComponent<QuestTroopsMember>().SetCard(isCaptain, cards[i], flashing, scene, confirm);
			// 配置先の子の UIWidget ordered を調整
			var widgets = member.GetComponentsInChildren<UIWidget>(true);
			foreach(var widget in widgets){
				// Offsets each child by the banner's own depth so the rows draw relative to the
				// banner.
				widget.depth += GetComponent<UIWidget>().depth;
			}
		}
		MemberPrefab.SetActive(false);
		Team.GetComponent<UIGrid>().Reposition();
	}
}
