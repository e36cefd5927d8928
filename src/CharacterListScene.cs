/*
 * Shows the player's cards in a sortable list and lets the player open a card's detail view. Init
 * sets up the list view with a per-icon setup callback that records each card's icon in iconDict.
 * It gives cards in any regular or PvP party priority in sorting, and it registers the back
 * button. Cards in both kinds of party get a blinking icon that alternates between the two party
 * marks. Returning from a detail view refreshes that card's icon through iconDict, and Dispose
 * releases the scene context.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Data.Player;

public class CharacterListScene
	: MonoBehaviour
	, IScene, IScene<CharacterListSceneContext>
{
	public CardListView listView;
	public PlayerCardIcon CardPrefab;
	public UILabel SortButtonLabel;
	public CardListSortDialog SortDialog;
	public GameObject MessageDialogPrefab;


	private CharacterListSceneContext mContext;
	public CharacterListSceneContext Context { get { return mContext; } }

	public void SetContext(CharacterListSceneContext context)
	{
		mContext = context;
	}

	/// <summary>
	/// Filled by the list view's setup callback. Detail callbacks look up icons here, so a card
	/// must have been set up by the list before its detail view closes.
	/// </summary>
	private Dictionary<Card, PlayerCardIcon> iconDict;

	public IEnumerator Init()
	{
		iconDict = new Dictionary<Card, PlayerCardIcon>();
		listView.Init(CardPrefab.gameObject, (go, card) =>
		{
			var icon = go.GetComponent<PlayerCardIcon>();
			// UpdateIcon is passed as the icon's refresh callback, so it runs again whenever
			// NotifyUpdate is called on that icon.
			icon.Init(card, mContext.Get(card.GetInfo().GetIconPath()) as Texture, UpdateIcon);
			icon.SetEvents(OnTapCard, OpenDetail);
			iconDict[card] = icon;
		});
		SortButtonLabel.text = listView.GetSortName();

		// パーティ使用中のカードをソートで優先する
		listView.SetPriorityCards(PlayerData.Party.Values.SelectMany(x => x.GetMembers()).Concat(new[] { PlayerData.PvpParty }.SelectMany(x => x.GetMembers())).Where(x => x != null));

		// Leaving goes back to the character menu through OnTapBack.
		CommonUI.BackButton.AddCallback(OnTapBack);

		yield break;
	}

	/// <summary>
	/// Marks a card's party membership. If the card is in both a regular and the PvP party,
	/// BlinkIcon alternates the two marks every 1 second. Otherwise any leftover BlinkIcon is
	/// removed, and the matching mark is shown.
	/// </summary>
	void UpdateIcon(PlayerCardIcon icon, Card card)
	{
		bool isPartyMember = PlayerData.Party.Values.SelectMany(x => x.GetMembers()).Contains(card);
		bool isPvpPartyMember = PlayerData.PvpParty.GetMembers().Contains(card);

		if (isPartyMember && isPvpPartyMember)
		{
			var blink = NGUITools.AddMissingComponent<BlinkIcon>(icon.gameObject);
			blink.SetTarget(1f, icon.PartyIcon.gameObject, icon.PvpPartyIcon.gameObject);
		}
		else
		{
			var blink = icon.gameObject.GetComponent<BlinkIcon>();
			if (blink != null) Destroy(blink);
			if (isPartyMember) icon.PartyIcon.gameObject.SetActive(true);
			if (isPvpPartyMember) icon.PvpPartyIcon.gameObject.SetActive(true);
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
		mContext.Dispose();
		yield break;
	}

	public void OnTapCard(Card card)
	{
		SoundManager.Play(SoundID.SE_0006);
		CharacterDetailScene.Open(card, () => iconDict[card].NotifyUpdate());
	}

	public void OnTapBack()
	{
		SoundManager.Play(SoundID.SE_0003);
		// The menu context inherits this context's assets, so loaded icon textures carry over.
		SceneManager.ChangeScene("CharacterMenuScene", new CharacterMenuSceneContext(mContext));
	}

	public void OpenDetail(Card card)
	{
		SoundManager.Play(SoundID.SE_0006);
		CharacterDetailScene.Open(card, () => iconDict[card].NotifyUpdate());
	}

	public void OnTapSortButton()
	{
		SoundManager.Play(SoundID.SE_0002);
		// After a sort is chosen, the button label is reread from the list view so it shows the
		// active sort.
		SortDialog.Open(type =>
		{
			SoundManager.Play(SoundID.SE_0002);
			SortButtonLabel.text = listView.GetSortName();
		});
	}
}
