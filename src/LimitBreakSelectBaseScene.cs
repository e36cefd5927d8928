/*
 * Lists the player's cards so one can be chosen as the base of a limit break. Init fills the list
 * view through a builder callback that wires each icon to UpdateIcon, OnTapCard and OpenDetail and
 * records it in iconDict, puts party members first, shows a one-time tutorial slideshow, and hooks
 * the back button. UpdateIcon redraws one icon: cards already at both the level and skill limits
 * are covered and marked, and party membership is shown by icons. Tapping a card below its limits
 * opens LimitBreakScene with that card and the context's feedCards.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;

public class LimitBreakSelectBaseScene : MonoBehaviour, IScene<LimitBreakSelectBaseSceneContext>
{
	public CardListView ListView;
	public PlayerCardIcon ListPrefab;
	public CardListSortDialog SortDialog;
	public UILabel SortLabel;

	LimitBreakSelectBaseSceneContext mContext;
	public LimitBreakSelectBaseSceneContext Context { get { return mContext; } }

	public void SetContext(LimitBreakSelectBaseSceneContext context) { mContext = context; }

	/// <summary>
	/// Card-to-icon map filled by the list builder; OpenDetail's close callback looks the card up
	/// here to refresh only its icon.
	/// </summary>
	Dictionary<Data.Player.Card, PlayerCardIcon> iconDict;

	public IEnumerator Init()
	{
		iconDict = new Dictionary<Data.Player.Card, PlayerCardIcon>();

		ListView.Init(ListPrefab.gameObject, (go, card) =>
		{
			var icon = go.GetComponent<PlayerCardIcon>();
			// UpdateIcon is handed over as the icon's redraw callback, and the texture comes from
			// the context's loaded assets by icon path; the as cast yields null rather than
			// throwing when the asset is not a Texture.
			icon.Init(card, mContext.Get(card.GetInfo().GetIconPath()) as Texture, UpdateIcon);
			icon.SetEvents(OnTapCard, OpenDetail);
			iconDict[card] = icon;
		});

		// Shows the current sort order's name; OnTapSort refreshes it after the dialog changes the
		// order.
		SortLabel.text = ListView.GetSortName();

		// 編成中＞PvP編成中
		ListView.SetPriorityCards (
			PlayerData.Party.Values.Concat (new[] { PlayerData.PvpParty })
				.SelectMany (x => x.GetMembers ())
				.Where (x => x != null)
		);

		// カード限界突破説明
		if (!TutorialController.IsFinished(TutorialFlag.SlideshowLimitBreak))
		{
			// The finish flag is sent only after the slideshow stream yields, and any error goes
			// to SceneManager.ErrorHandler; Init does not wait for this chain.
			TutorialController.ShowSlideShow("47-1", 8)
				.SelectMany(_ => TutorialController.SendFinishFlag(TutorialFlag.SlideshowLimitBreak))
				.Subscribe(_ => { }, ex => SceneManager.ErrorHandler(ex));
		}

		// Routes the shared back button to OnTapBack while this scene is shown.
		CommonUI.BackButton.AddCallback(OnTapBack, true);
		yield break;
	}

	void UpdateIcon(PlayerCardIcon icon, Data.Player.Card card)
	{
		// A card counts as fully broken only when both its MaxLevel has reached the master limit
		// level and its skill has reached the limit skill level; OnTapCard uses the same test to
		// refuse it, so both must change together.
		if (card.MaxLevel >= card.GetMaster().mcs_limitlevel && card.SkillLevel >= card.GetInfo().GetLimitSkillLevel())
		{
			icon.SetBlackCover(true);
			icon.SetOverlay("max_icon");
		}

		// Membership is checked across every normal party, and separately for the PvP party below.
		var isInParty = PlayerData.Party.Values.SelectMany(x => x.GetMembers()).Contains(card);
		var isInPvPParty = PlayerData.PvpParty.GetMembers().Contains(card);

		if (isInParty && isInPvPParty)
		{
			// A card in both parties gets a BlinkIcon switching between the two party icons;
			// AddMissingComponent reuses an existing one, so repeated redraws do not stack
			// components.
			var blinkIcon = NGUITools.AddMissingComponent<BlinkIcon>(icon.gameObject);
			blinkIcon.SetTarget(1f, icon.PartyIcon.gameObject, icon.PvpPartyIcon.gameObject);
		}
		else
		{
			// Removes a BlinkIcon left from an earlier redraw, when the card was still in both
			// parties, so it stops switching icons.
			var blinkIcon = icon.gameObject.GetComponent<BlinkIcon>();
			if (blinkIcon != null)
				Destroy(blinkIcon);

			if (isInParty)
				icon.PartyIcon.gameObject.SetActive(true);
			if (isInPvPParty)
				icon.PvpPartyIcon.gameObject.SetActive(true);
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
		yield break;
	}

	public IEnumerator Dispose()
	{
		mContext.Dispose();
		yield break;
	}

	public void OnTapBack()
	{
		SoundManager.Play(SoundID.SE_0003);
		// Back returns to the character menu with a new context built from this one.
		SceneManager.ChangeScene<CharacterMenuSceneContext>("CharacterMenuScene", new CharacterMenuSceneContext(mContext));
	}

	public void OnTapSort()
	{
		SoundManager.Play(SoundID.SE_0002);
		// The chosen sort type is not used here; the callback only plays the sound and reloads the
		// label text from the list view.
		SortDialog.Open(type => {
			SoundManager.Play(SoundID.SE_0002);
			SortLabel.text = ListView.GetSortName();
		});
	}

	public void OnTapCard(Data.Player.Card card)
	{
		// Fully broken cards only play SE_0007 and stay on this screen.
		if (card.MaxLevel >= card.GetMaster().mcs_limitlevel && card.SkillLevel >= card.GetInfo().GetLimitSkillLevel())
		{
			SoundManager.Play(SoundID.SE_0007);
		}
		else
		{
			SoundManager.Play(SoundID.SE_0006);
			// Forwards the current feedCards list along with the chosen base card, so any feed
			// selection held in this context carries into LimitBreakScene.
			var context = new LimitBreakSceneContext(mContext, card, mContext.feedCards);
			SceneManager.ChangeScene<LimitBreakSceneContext>("LimitBreakScene", context);
		}
	}

	public void OpenDetail(Data.Player.Card card)
	{
		SoundManager.Play(SoundID.SE_0006);
		// When the detail view closes, the card's icon is redrawn in case its data changed there.
		CharacterDetailScene.Open(card,
			() => iconDict[card].NotifyUpdate()
		);
	}
}
