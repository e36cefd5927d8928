/*
 * Lets the player pick up to five cards for a PvP party under a cost cap of LimitCost plus
 * BonusCost. SetContext copies the party's member list into Members and sums their team cost. Init
 * builds the card list and the member slots. Each tap runs CheckState, which either adds the card
 * to the first empty slot or removes it from its slot, and then MemberChanged recomputes the cost
 * and refreshes every icon. OK writes the slots back into the party's ids and returns to the PvP
 * party-edit scene.
 */
using UnityEngine;

using Data.Player;

using System.Collections;
using System.Collections.Generic;
using UniLinq;
using UniRx;
using System;

/// <summary>
/// Carries the party being edited and the two cost values whose sum is the cap enforced here.
/// </summary>
public class PartyBandSelectPvpSceneContext : CharacterSceneContextBase
{
	public PartyBandSelectPvpSceneContext(CharacterSceneContextBase prev)
	{
		InheritAssetsFrom(prev);
	}

	public int LimitCost { get; set; }

	public int BonusCost { get; set; }

	public PvpParty Party { get; set; }
}

public class PartyBandSelectPvpScene
	: MonoBehaviour
	, IScene, IScene<PartyBandSelectPvpSceneContext>
{
	public CardListView CardView;
	public PlayerCardIcon CardPrefab;
	public CardListSortDialog SortDialog;
	public UILabel SortLabel;

	public PlayerCardIcon[] MemberCards;
	public GameObject MessageDialog;

	private PartyBandSelectPvpSceneContext mContext;
	public PartyBandSelectPvpSceneContext Context { get { return mContext; } }

	/// <summary>
	/// Must run before Init, because Init, MemberChanged and CheckState all read Members and
	/// totalCost.
	/// </summary>
	public void SetContext(PartyBandSelectPvpSceneContext context)
	{
		mContext = context;
		Members = mContext.Party.GetMembers();
		totalCost = Members.Where(x => x != null).Sum(x => (int)x.GetInfo().mci_teamcost);
	}

	/// <summary>
	/// The states are checked in declaration order, and the first match wins.
	/// </summary>
	private enum State
	{
		Member,
		SameID,
		CostOver,
		Full,
		Joinable,
	}

	public List<Card> Members { get; private set; }
	public int totalCost { get; private set; }

	public UILabel CostLabel;

	public GameObject LeaderMark;
	public Transform[] LeaderMarkPositions;

	Dictionary<Card, PlayerCardIcon> iconDict;

	public IEnumerator Init()
	{
		CommonUI.Instance.Header.gameObject.SetActive(false);
		CommonUI.Instance.HeaderLobby.gameObject.SetActive(true);
		CommonUI.Instance.Footer.SetButtonsColliderEnabled(false);
		CommonUI.Instance.PvpFooterCover.gameObject.SetActive(true);
		iconDict = new Dictionary<Card, PlayerCardIcon>();
		CardView.Init(CardPrefab.gameObject, (go, card) =>
		{
			var icon = go.GetComponent<PlayerCardIcon>();
			icon.Init(card, mContext.Get(card.GetInfo().GetIconPath()) as Texture, updateCard);
			icon.SetEvents(OnTapCard, OpenDetail);
			iconDict[card] = icon;
		});
		SortLabel.text = CardView.GetSortName();

		MemberChanged();

		// Only the x coordinate follows the leader's slot position, while the mark keeps its own
		// y.
		LeaderMark.transform.localPosition = new Vector3(LeaderMarkPositions[mContext.Party.LeaderIndex].transform.localPosition.x, LeaderMark.transform.localPosition.y);

		// バックボタンのタップをListenerに登録
		CommonUI.BackButton.AddCallback(OnTapBack);

		yield break;
	}

	/// <summary>
	/// Recomputes the cost and calls NotifyUpdate on every list icon, which runs updateCard again
	/// with the new state. It then rebuilds each member slot, treating a null member as an empty
	/// slot. Members must hold at least MemberCards.Length entries.
	/// </summary>
	void MemberChanged()
	{
		totalCost = Members.Where(x => x != null).Sum(x => (int)x.GetInfo().mci_teamcost);

		foreach (var icon in iconDict.Values) icon.NotifyUpdate();

		foreach (var index in Enumerable.Range(0, MemberCards.Length))
		{
			var member = Members[index];
			if (member == null) MemberCards[index].Init(null, null);
			else MemberCards[index].Init(member, mContext.Get(member.GetInfo().GetIconPath()) as Texture);
			MemberCards[index].SetEvents(OnTapCard, OpenDetail);
		}
		// For example, a total of 12 with LimitCost 15 and BonusCost 3 shows "12/18".
		CostLabel.text = string.Format("{0}/{1}", totalCost, mContext.LimitCost + mContext.BonusCost);
	}

	/// <summary>
	/// Example: total 12, card cost 6, cap 15+3=18. Because 18 is not over 18, the card is not
	/// CostOver, and it is Joinable if a slot is empty.
	/// </summary>
	State CheckState(Card card)
	{
		var info = card.GetInfo();
		if (Members.Contains(card)) return State.Member;
		// Rejects a different copy of a card that shares its CardId with a current member.
		if (Members.Where(x => x != null).Any(x => x.CardId == card.CardId)) return State.SameID;
		if (totalCost + info.mci_teamcost > mContext.LimitCost + mContext.BonusCost) return State.CostOver;
		if (!Members.Contains(null)) return State.Full;
		return State.Joinable;
	}

	void updateCard(PlayerCardIcon icon, Card card)
	{
		switch (CheckState(card))
		{
			case State.Member:
				var index = Members.IndexOf(card);
				// The overlay shows the member's slot number. Slot 0 gives "sentaku1_icon".
				icon.SetOverlay("sentaku" + (index + 1) + "_icon");
				break;
			case State.SameID:
				icon.SetBlackCover(true);
				icon.SetOverlay("douitsu_icon");
				break;
			case State.CostOver:
				icon.SetBlackCover(true);
				icon.SetOverlay("costover_icon");
				break;
			case State.Full:
				icon.SetBlackCover(true);
				break;
		}
		if (card.Protected) icon.LockIcon.gameObject.SetActive(true);
		if (card.NewFlag) icon.NewIcon.gameObject.SetActive(true);
	}

	public IEnumerator Unload()
	{
		yield break;
	}

	public IEnumerator Dispose()
	{
		CommonUI.Instance.Header.gameObject.SetActive(true);
		CommonUI.Instance.HeaderLobby.gameObject.SetActive(false);
		CommonUI.Instance.Footer.SetButtonsColliderEnabled(true);
		CommonUI.Instance.PvpFooterCover.gameObject.SetActive(false);
		mContext.Dispose();
		yield break;
	}

	public void OnTapSort()
	{
		SoundManager.Play(SoundID.SE_0002);
		SortDialog.Open(type =>
		{
			SoundManager.Play(SoundID.SE_0002);
			SortLabel.text = CardView.GetSortName();
		});
	}

	public void OnTapOK()
	{
		SoundManager.Play(SoundID.SE_0002);
		FixSelection();
	}

	public void OnTapBack()
	{
		SoundManager.Play(SoundID.SE_0003);
		var pcontext = new PartyEditPvpSceneContext(mContext, mContext.Party, mContext.LimitCost, mContext.BonusCost);
		SceneManager.ChangeScene<PartyEditPvpSceneContext>("PartyEditPvpScene", pcontext);
	}

	void FixSelection()
	{
		// Checked against the same limit as CheckState and the cost label.
		if (totalCost > mContext.LimitCost + mContext.BonusCost)
		{
			var dialog = CommonUI.OpenDialog(MessageDialog, null).GetComponent<MessageDialog>();
			dialog.SetMessage(string.Empty, "上限コストをオーバーしています。");
			dialog.AddButton("はい", dialog.Close, "bule");
			return;
		}

		// The scene changes only after FixSelectionRoutine completes, and errors go to
		// SceneManager.ErrorHandler.
		Observable.ToObservable(FixSelectionRoutine(), false).Subscribe(_ =>
		{
			var pcontext = new PartyEditPvpSceneContext(mContext, mContext.Party, mContext.LimitCost, mContext.BonusCost);
			SceneManager.ChangeScene<PartyEditPvpSceneContext>("PartyEditPvpScene", pcontext);
		}, ex => SceneManager.ErrorHandler(ex));
	}

	IEnumerator FixSelectionRoutine()
	{
		using (CommonUI.ShowLoadingIndicator(false))
		{
			// Empty slots are written as id 0. Members needs at least five entries, or idArray
			// indexing throws.
			int[] idArray = Members.Select(x => x != null ? x.Id : 0).ToArray();
			mContext.Party.Leader = idArray[0];
			mContext.Party.Member1 = idArray[1];
			mContext.Party.Member2 = idArray[2];
			mContext.Party.Member3 = idArray[3];
			mContext.Party.Member4 = idArray[4];
		}
		yield break;
	}

	public void OnTapReset()
	{
		SoundManager.Play(SoundID.SE_0002);
		foreach (var index in Enumerable.Range(0, Members.Count))
		{
			Members[index] = null;
		}
		MemberChanged();
	}

	void OnTapCard(Card card)
	{
		// Empty member slots are set up with a null card, so taps on them are ignored.
		if (card == null) return;
		switch (CheckState(card))
		{
			case State.Member:
				SoundManager.Play(SoundID.SE_0006);
				var index = Members.IndexOf(card);
				Members[index] = null;
				MemberChanged();
				break;

			case State.SameID:
				SoundManager.Play(SoundID.SE_0007);
				break;
			case State.CostOver:
				SoundManager.Play(SoundID.SE_0007);
				break;
			case State.Full:
				SoundManager.Play(SoundID.SE_0007);
				break;

			case State.Joinable:
				SoundManager.Play(SoundID.SE_0006);
				// This always finds a slot, because the Full state is checked before Joinable and
				// excludes lists with no null entry.
				var index2 = Members.IndexOf(null);
				Members[index2] = card;
				MemberChanged();
				break;
		}
	}

	void OpenDetail(Card card)
	{
		if (card == null) return;
		SoundManager.Play(SoundID.SE_0006);
		// Closing the PvP detail view refreshes the card's list icon.
		CharacterDetailScene.OpenOnPVP(card, () => iconDict[card].NotifyUpdate());
	}
}
