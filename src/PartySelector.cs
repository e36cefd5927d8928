using System;
using System.Collections.Generic;
using Data.Player;
using UniLinq;
using UnityEngine;

/// <summary>
/// The parties side by side, one page each, in a scroll view whose PageGrid centres a page with
/// UICenterOnChild. A page holds a column for each of the party's five slots, index 0 being the
/// leader, and onSelectParty reports the party of every page that comes to the centre.
/// </summary>
public class PartySelector : MonoBehaviour
{
	public UIGrid PageGrid;
	/// <summary>A page: a UIGrid that lays out its five columns.</summary>
	public UIGrid PagePrefab;

	public event Action<Party> onSelectParty;

	private List<Party> mParties;
	private Dictionary<Party, GameObject> mPages;

	/// <summary>
	/// Builds the pages in the order of parties; applyColumn fills each column with the slot's
	/// card, null for an empty slot, and the slot index.
	/// </summary>
	public void Init(List<Party> parties, GameObject columnPrefab, Action<GameObject, Party, Card, int> applyColumn)
	{
		mParties = parties;
		mPages = new Dictionary<Party, GameObject>();

		foreach (var set in parties.Select((party, i) => new { party, i }))
		{
			var page = NGUITools.AddChild(PageGrid.gameObject, PagePrefab.gameObject);
			// The number keeps the grid's alphabetic order equal to the order of parties.
			page.name = string.Format("Page_{0:00}", set.i);
			page.SetActive(true);

			var members = set.party.GetMembers();
			for (int index = 0; index < members.Count; ++index)
			{
				var column = NGUITools.AddChild(page, columnPrefab);
				column.name = string.Format("Column_{0}", index);
				column.SetActive(true);
				applyColumn(column, set.party, members[index], index);
			}
			page.GetComponent<UIGrid>().Reposition();

			mPages[set.party] = page;
		}

		// プレハブは非表示にします
		PagePrefab.gameObject.SetActive(false);
		columnPrefab.SetActive(false);

		PageGrid.Reposition();
		PageGrid.GetComponent<UICenterOnChild>().onCenter = OnCenter;
	}

	public void CenterOn(Party party)
	{
		PageGrid.GetComponent<UICenterOnChild>().CenterOn(mPages[party].transform);
	}

	public void OnTapLeft()
	{
		Move(-1);
	}

	public void OnTapRight()
	{
		Move(+1);
	}

	/// <summary>
	/// Centres the page diff steps away; there is no page before the first or after the last.
	/// </summary>
	private void Move(int diff)
	{
		var centered = PageGrid.GetComponent<UICenterOnChild>().centeredObject;
		var index = mParties.FindIndex(x => mPages[x] == centered) + diff;
		if (index < 0 || index >= mParties.Count)
		{
			return;
		}

		SoundManager.Play(SoundID.SE_0002, false, 2);
		CenterOn(mParties[index]);
	}

	private void OnCenter(GameObject centered)
	{
		var party = mParties.FirstOrDefault(x => mPages[x] == centered);
		if (party != null && onSelectParty != null)
		{
			onSelectParty(party);
		}
	}
}
