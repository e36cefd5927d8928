/*
 * Lists the player's cards so one can be picked for training, and marks each icon as max level, in
 * a party, locked or new. Init builds the list through cardView. Its per-item callback loads each
 * icon's texture from the context, wires tap and detail events, and stores the icon in iconDict so
 * OpenDetail can refresh it later. Cards in any party are given priority in the list. A growth
 * slideshow is shown once, until its tutorial flag is sent. Tapping a card below max level opens
 * CharacterGrowScene, and back returns to CharacterMenuScene.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UniRx;

public class CharacterGrowSelectScene : MonoBehaviour, IScene, IScene<CharacterGrowSelectSceneContext>
{
	public CardListView cardView;
	public PlayerCardIcon CardPrefab;

	public CardListSortDialog SortDialog;
	public UILabel SortLabel;

	private CharacterGrowSelectSceneContext mContext;

	/// <summary>
	/// Keyed by card and filled by the item callback in Init, so OpenDetail can find the icon to
	/// refresh.
	/// </summary>
	private Dictionary<Data.Player.Card, PlayerCardIcon> iconDict;

	public UILabel CardExpLabel;

	public CharacterGrowSelectSceneContext Context { get { return mContext; } }

	public void SetContext(CharacterGrowSelectSceneContext context)
	{
		mContext = context;
	}

	public IEnumerator Init()
	{
		iconDict = new Dictionary<Data.Player.Card, PlayerCardIcon>();

		cardView.Init(
			CardPrefab.gameObject,
			(go, card) =>
			{
				var icon = go.GetComponent<PlayerCardIcon>();
				// UpdateIcon is handed to the icon as its callback for applying the state overlays
				// below.
				icon.Init(card, mContext.Get(card.GetInfo().GetIconPath()) as Texture,
				          UpdateIcon);
                icon.SetEvents(OnTapCard, OpenDetail);

                // The indexer overwrites, so if a card's item is built again, the newest icon is
                // kept.
                iconDict[card] = icon;
            });
		SortLabel.text = cardView.GetSortName();
		// Members of every regular party plus the PvP party are prioritised. Empty slots come back
		// as null and are filtered out.
		cardView.SetPriorityCards(PlayerData.Party.Values.Concat(new[] { PlayerData.PvpParty }).SelectMany(x => x.GetMembers()).Where(x => x != null));

		CardExpLabel.text = PlayerData.Status.CardExp.ToString();
		// Init does not wait for this. The finish flag is sent only after the slideshow observable
		// emits, and errors from either step go to SceneManager.ErrorHandler.
		if (!TutorialController.IsFinished(TutorialFlag.SlideshowGrowth))
		{
			TutorialController.ShowSlideShow("44-1", 5)
			                  .SelectMany(_ => TutorialController.SendFinishFlag(TutorialFlag.SlideshowGrowth))
			                  .Subscribe(
				                  _ => {},
				                  (System.Exception ex) => SceneManager.ErrorHandler(ex));
		}
		CommonUI.BackButton.AddCallback(OnTapBack);
		yield break;
	}

	void UpdateIcon(PlayerCardIcon icon, Data.Player.Card card)
	{
		if (card.Level == card.MaxLevel)
		{
			// レベル最大
			icon.SetBlackCover(true);
			icon.SetOverlay("levelmax_icon");
		}

		// A card in both a regular and the PvP party gets a BlinkIcon that switches between the
		// two party markers. Otherwise any earlier BlinkIcon is removed and only the matching
		// marker is shown.
		var isParty = PlayerData.Party.Values.SelectMany(x => x.GetMembers()).Contains(card);
		var isPvpParty = PlayerData.PvpParty.GetMembers().Contains(card);
		if (isParty && isPvpParty)
		{
			var blink = icon.gameObject.AddMissingComponent<BlinkIcon>();
			blink.SetTarget(1f, icon.PartyIcon.gameObject, icon.PvpPartyIcon.gameObject);
		}
		else
		{
			var blink = icon.gameObject.GetComponent<BlinkIcon>();
			if (blink != null) Destroy(blink);
			if (isParty) icon.PartyIcon.gameObject.SetActive(true);
			if (isPvpParty) icon.PvpPartyIcon.gameObject.SetActive(true);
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
		SceneManager.ChangeScene("CharacterMenuScene", new CharacterMenuSceneContext(mContext));
	}

	public void OnTapSort()
	{
		SoundManager.Play(SoundID.SE_0002);
		SortDialog.Open(type =>
		{
			SoundManager.Play(SoundID.SE_0002);
			SortLabel.text = cardView.GetSortName();
		});
	}

	/// <summary>
	/// Max-level cards play the buzzer and stay on this scene. Other cards get a new context built
	/// from this one, with the chosen card set.
	/// </summary>
	public void OnTapCard(Data.Player.Card card)
	{
		// 育成不可能なのでブザー
		if (card.Level == card.MaxLevel)
		{
            SoundManager.Play(SoundID.SE_0007);
            return;
		}

		SoundManager.Play(SoundID.SE_0006);
		// 育成シーンに遷移
		var context = new CharacterGrowSceneContext(mContext);
		context.card = card;
		SceneManager.ChangeScene("CharacterGrowScene", context);
	}

	public void OpenDetail(Data.Player.Card card)
	{
        SoundManager.Play(SoundID.SE_0006);
        CharacterDetailScene.Open(card, () =>
        {
            // Runs when the detail view closes, so the icon shows any change made there.
            iconDict[card].NotifyUpdate();
        });
	}
}
