/*
 * Lets the player choose which card fills one party slot, the one at the context's index, and
 * saves the change to the server when the scene unloads. SetContext records the party members, the
 * card in that slot and the costs. CheckState uses these to mark cards as leader, member,
 * duplicate card id or over the cost limit, and IconUpdate turns that state into covers and
 * overlays. A tap only records selectId and returns to the party edit scene; Unload then places
 * that id, swapping slots if needed, and sends all five slots.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using Data.Gen;
using Data.Player;

public class PartyMemberSelectScene : MonoBehaviour, IScene, IScene<PartyMemberSelectSceneContext>
{
	enum State
	{
		Leader,
		Member,
		SameID,
		CostOver,
		/// <summary>
		/// A card is Joinable only if no earlier check in CheckState matched.
		/// </summary>
		Joinable,	// 選択可能
	}

	public CardListView cardView;
	public GameObject RemoveButton;

	public PlayerCardIcon IconPrefab;

	public CardListSortDialog SortDialog;

	public UILabel SortButtonLabel;
	public UILabel CostLabel;

	PartyMemberSelectSceneContext mContext;
	public PartyMemberSelectSceneContext Context { get { return mContext; } }
	public List<Card> members { get; private set; }
	public Card CurrentMember { get; private set; }
	public int CurrentMemberCost { get; private set; }
	public int CurrentTotalCost { get; private set; }

	/// <summary>
	/// Id of the card chosen for the slot, or 0 for an empty slot. It starts as the current member
	/// and is cleared by OnTapRemove.
	/// </summary>
	int selectId;
	Dictionary<Card, PlayerCardIcon> iconDict;

	public void SetContext(PartyMemberSelectSceneContext context)
	{
		mContext = context;

		members = mContext.party.GetMembers();
		CurrentMember = members[mContext.index];
		selectId = CurrentMember != null ? CurrentMember.Id : 0;
		CurrentMemberCost = CurrentMember != null ? (int)CurrentMember.GetInfo().mci_teamcost : 0;
		// Empty slots are skipped, so they add no cost.
		CurrentTotalCost = members.Where(x => x != null).Sum(x => (int)x.GetInfo().mci_teamcost);
	}

	public IEnumerator Init()
	{
		// Slot 0 is the leader and cannot be emptied, so it has no remove button.
		RemoveButton.SetActive(mContext.index != 0);

		iconDict = new Dictionary<Card, PlayerCardIcon>();
		cardView.Init(IconPrefab.gameObject, (go, card) =>
		{
			var info = card.GetInfo();
			var icon = go.GetComponent<PlayerCardIcon>();
			icon.Init(card, mContext.Get(info.GetIconPath()) as Texture, IconUpdate);
			icon.SetEvents(OnTapCard, OnLongPressCard);
			iconDict[card] = icon;
		});

		SortButtonLabel.text = cardView.GetSortName();

		cardView.SetPriorityCards(members);

		var bonusCost = PlayerData.Status.GetPartyCostBonus();
		// The shown cost leaves out the member being replaced. With a total of 30 and a current
		// member costing 8, it shows 22 out of the party cost plus bonus.
		CostLabel.text = string.Format("{0}/{1}", CurrentTotalCost - CurrentMemberCost, PlayerData.Status.PartyCost + bonusCost);

		// The back button callback is registered only once the tutorial has ended.
		if (TutorialController.IsFinished(TutorialFlag.EndComment))
		{
			CommonUI.BackButton.AddCallback(OnTapBack);
		}

		yield break;
	}

	State CheckState(Card card)
	{
		var info = card.GetInfo();

		if (members.Contains(card))
		{
			if (members[0] == card)
			{
				return State.Leader;
			}
			else
			{
				return State.Member;
			}
		}

		// A card with the same card id as the member being replaced is allowed, since that member
		// leaves the slot.
		var sameCard = CurrentMember != null && CurrentMember.CardId == card.CardId;
		if (!sameCard)
		{
			if (members.Where(x => x != null).Any(x => x.CardId == card.CardId))
			{
				return State.SameID;
			}
		}

		// With a total of 30, a current member costing 8 and a candidate costing 10, the new total
		// is 32. With a party cost of 30 and a bonus of 5, the limit is 35, so the card is
		// Joinable.
		if ((CurrentTotalCost - CurrentMemberCost + info.mci_teamcost) > PlayerData.Status.PartyCost + PlayerData.Status.GetPartyCostBonus())
		{
			return State.CostOver;
		}

		return State.Joinable;
	}

	void IconUpdate(PlayerCardIcon icon, Card card)
	{
		var state = CheckState(card);
		switch (state)
		{
			case State.Leader:
				icon.PartyIcon.gameObject.SetActive(true);
				// When the slot is empty, picking the leader would move it out of slot 0 and leave
				// the leader slot empty. OnTapCard blocks that case too.
				if (CurrentMember == null) icon.BlackCover.SetActive(true);
				break;

			case State.Member:
				icon.PartyIcon.gameObject.SetActive(true);
				break;

			case State.SameID:
				icon.BlackCover.SetActive(true);
				icon.SetOverlay("douitsu_icon");
				break;

			case State.CostOver:
				icon.BlackCover.SetActive(true);
				icon.SetOverlay("costover_icon");
				break;
		}

		if (card.Protected)
		{
			icon.LockIcon.gameObject.SetActive(true);
		}
		if (card.NewFlag)
		{
			icon.NewIcon.gameObject.SetActive(true);
		}
	}

	public IEnumerator Unload()
	{
		var members = mContext.party.GetMembers().Select(x => x != null ? x.Id : 0).ToList();
		// The server is called only when the chosen id differs from the id now in the slot.
		if (selectId != members[mContext.index])
		{
			// A chosen card already in another slot trades places with this slot's card. With
			// slots [5,7,9,0,0], index 3 and selectId 7, slot 1 gets 0 and slot 3 gets 7, giving
			// [5,0,9,7,0].
			var index = members.IndexOf(selectId);
			if (index >= 0 && selectId != 0)
			{
				members[index] = members[mContext.index];
			}
			members[mContext.index] = selectId;

			// The API takes exactly five slots, the leader first.
			var api = new WebAPI.Gen.SetPartyData(mContext.party.Id, members[0], members[1], members[2], members[3], members[4]);
			api.Call();
			while (!api.isDone) yield return null;
			if (api.error != null) throw api.error;

			// The local party changes only after the call has returned with no error.
			mContext.party.Leader = members[0];
			mContext.party.Member1 = members[1];
			mContext.party.Member2 = members[2];
			mContext.party.Member3 = members[3];
			mContext.party.Member4 = members[4];
		}
	}

	public IEnumerator Dispose()
	{
		mContext.Dispose();
		yield break;
	}
	#region UI Events
	public void OnTapBack()
	{
		SoundManager.Play(SoundID.SE_0003);

		var context = new PartyEditSceneContext(mContext);
		context.party = mContext.party;
		SceneManager.ChangeScene("PartyEditScene", context);
	}

	public void OnTapSort()
	{
		SoundManager.Play(SoundID.SE_0002);

		SortDialog.Open((type) =>
		{
			SoundManager.Play(SoundID.SE_0002);

			SortButtonLabel.text = cardView.GetSortName();
		});
	}

	public void OnTapRemove()
	{
		SoundManager.Play(SoundID.SE_0006);

		selectId = 0;

		var context = new PartyEditSceneContext(mContext);
		context.party = mContext.party;
		SceneManager.ChangeScene("PartyEditScene", context);
	}

	public void OnTapCard(Card card)
	{
		var state = CheckState(card);
		switch (state)
		{
			// A tap on a member, or on the leader when the slot is filled, goes on to selection
			// and so swaps the two slots in Unload.
			case State.Leader:
				if (CurrentMember == null)
				{
					SoundManager.Play(SoundID.SE_0007);
					return;
				}
				break;

			case State.SameID:
				SoundManager.Play(SoundID.SE_0007);
				return;

			case State.CostOver:
				SoundManager.Play(SoundID.SE_0007);
				return;
		}

		TutorialController.Trigger("FixMember");
		
		SoundManager.Play(SoundID.SE_0006);

		selectId = card.Id;

		var context = new PartyEditSceneContext(mContext);
		context.party = mContext.party;
		SceneManager.ChangeScene("PartyEditScene", context);
	}

	public void OnLongPressCard(Card card)
	{
		// A null card is ignored before any sound or scene change.
		if (card == null) return;

		SoundManager.Play(SoundID.SE_0006);
		CharacterDetailScene.Open(card, () =>
		{
			iconDict[card].NotifyUpdate();
		});
	}
	#endregion
	GameObject IScene.gameObject { get { return gameObject; } }
}
