/*
 * Lets the player pick up to ten cards to sell, shows the gold total, confirms the sale with the
 * server and moves to a result scene. Init builds the card list, and each icon is refreshed
 * through UpdateIcon, so its cover and overlay follow CheckState. Selection order is shown as
 * numbered overlays. A tap adds or removes a card and refreshes either the affected icons or every
 * icon when the selection reaches or leaves the limit, since that toggles the Full cover on other
 * cards. OnTapOK asks for confirmation, onConfirm adds a second dialog for rare cards, and
 * ExecSellRoutine calls the sell API and updates local player data.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Data.Gen;
using Data.Player;
using System.Linq;
using UniRx;
using System;

public class CharacterSellSceneContext : CharacterSceneContextBase
{
	/// <summary>
	/// Takes over the previous scene's assets; icon textures are later read through this context's
	/// Get.
	/// </summary>
	public CharacterSellSceneContext(CharacterSceneContextBase prev)
	{
		InheritAssetsFrom(prev);
	}
}

public class CharacterSellScene : MonoBehaviour, IScene, IScene<CharacterSellSceneContext>
{
	/// <summary>
	/// CheckState tests these in order, so party use wins over protection and protection wins over
	/// selection: a protected card in a party shows as in use.
	/// </summary>
	enum State
	{
		UsingParty,
		Protected,
		Selected,
		Full,
		Selectable,
	}

	public CardListView ListView;
	public PlayerCardIcon ListCardPrefab;

	public CardListSortDialog SortDialog;
	public UILabel SortLabel;
	public UILabel GoldLabel;
	public UILabel SelectionLabel;
	public GameObject MessageDialogPrefab;
	public GameObject RareSellDialogPrefab;

	List<Card> selection;
	/// <summary>
	/// A deferred query over every normal party plus the PvP party, enumerated again on each
	/// CheckState call, so it sees the parties as they are at that moment.
	/// </summary>
	IEnumerable<Card> members;
	Dictionary<Card, PlayerCardIcon> iconDict;
	int totalGold;
	CharacterSellSceneContext mContext;
	/// <summary>
	/// Reaching this count turns every remaining selectable card Full.
	/// </summary>
	int SelectionMaxCount = 10;

	public void SetContext(CharacterSellSceneContext context)
	{
		mContext = context;
	}
	
	public IEnumerator Init()
	{
		selection = new List<Card>();
		members = PlayerData.Party.Values.Concat(new PvpParty[] { PlayerData.PvpParty }).SelectMany(x => x.GetMembers());

		iconDict = new Dictionary<Card, PlayerCardIcon>();
		ListView.Init(ListCardPrefab.gameObject, (go, card) =>
		{
			var icon = go.GetComponent<PlayerCardIcon>();
			// UpdateIcon is handed to the icon as its refresh callback.
			icon.Init(card, mContext.Get(card.GetInfo().GetIconPath()) as Texture, UpdateIcon);
			icon.SetEvents(OnTapCard, OpenDetail);
			// Filled as the list view builds icons; later code reaches an icon through this map by
			// its card.
			iconDict[card] = icon;
		});

		SortLabel.text = ListView.GetSortName();
		ListView.SetPriorityCards(PlayerData.Party.Values.Concat(new PvpParty[] { PlayerData.PvpParty }).SelectMany(x => x.GetMembers()).Where(x => x != null));

		UpdateInfo();
		CommonUI.BackButton.AddCallback(OnTapBack);

		yield break;
	}

	State CheckState(Card card)
	{
		if (members.Contains(card))
		{
			return State.UsingParty;
		}
		else if (card.Protected)
		{
			return State.Protected;
		}
		else if (selection.Contains(card))
		{
			return State.Selected;
		}
		else if (selection.Count >= SelectionMaxCount)
		{
			return State.Full;
		}
		else
		{
			return State.Selectable;
		}
	}

	void UpdateIcon(PlayerCardIcon icon, Card card)
	{
		var state = CheckState(card);
		switch (state)
		{
			case State.UsingParty:
				icon.SetBlackCover(true);
				icon.SetOverlay("shiyouchu_icon");
				break;

			case State.Protected:
				icon.SetBlackCover(true);
				break;

			case State.Selected:
				// The overlay shows the 1-based position in the selection: the third card picked
				// gets index 2 and shows overlay 3.
				var num = selection.IndexOf(card);
				icon.SetOverlay(string.Format("check{0}_icon", num + 1));
				break;

			case State.Full:
				icon.SetBlackCover(true);
				break;

			case State.Selectable:
				// なにもない
				break;
		}

		// The lock and new marks are set whatever the state, so a protected card gets both the
		// cover and the lock.
		if (card.Protected)
		{
			icon.LockIcon.gameObject.SetActive(true);
		}
		if (card.NewFlag)
		{
			icon.NewIcon.gameObject.SetActive(true);
		}
	}

	void UpdateInfo()
	{
		totalGold = 0;
		foreach (var card in selection)
		{
			var price = card.GetInfo().GetSellPrice();
			// Each card sells for its base price plus the level bonus for every level above 1.
			// With base 100, bonus 10 and level 5, it is 100 + 10 * 4 = 140; a level 1 card gives
			// only its base.
			totalGold += (int)price.mcsp_base_price + (int)price.mcsp_level_bonus * (card.Level - 1);
		}

		GoldLabel.text = string.Format("{0}", totalGold);
		SelectionLabel.text = string.Format("{0}/{1}", selection.Count, SelectionMaxCount);
	}

	public IEnumerator Unload() { yield break; }

	public IEnumerator Dispose()
	{
		mContext.Dispose();
		yield break;
	}
	#region UI Events
	public void OnTapBack()
	{
		SoundManager.Play(SoundID.SE_0003);
		SceneManager.ChangeScene("CharacterMenuScene", new CharacterMenuSceneContext(mContext));
	}

	public void OnTapSort()
	{
		SoundManager.Play(SoundID.SE_0002);

		SortDialog.Open((type) =>
		{
			SoundManager.Play(SoundID.SE_0002);

			SortLabel.text = ListView.GetSortName();
		});
	}

	public void OnTapOK()
	{
		SoundManager.Play(SoundID.SE_0002);

		// An empty selection shows a message instead of the confirmation.
		if (selection.Count <= 0)
		{
			ShowNoSelectMessage();
			return;
		}

		var dialog = CommonUI.OpenDialog(MessageDialogPrefab).GetComponent<MessageDialog>();
		dialog.SetMessage("キャラクター除隊確認", string.Format("選択したキャラクターをまとめて除隊しますか？\n\n除隊金    [fff948]{0}[-]ゴールド", totalGold));
		dialog.AddButton("いいえ", dialog.Close, "red");
		dialog.AddButton("はい", onConfirm, "bule");
	}

	void ShowNoSelectMessage()
	{
		var errorDialog = CommonUI.OpenDialog(MessageDialogPrefab).GetComponent<MessageDialog>();
		errorDialog.SetMessage(string.Empty, "キャラクターが選択されていません。");
		errorDialog.AddButton("OK", errorDialog.Close, "bule");
	}

	void onConfirm()
	{
		// Rarity 2 or higher counts as rare. The deferred query is handed to the rare dialog,
		// which lists those cards before the sale runs.
		var rareCards = selection.Where(x => x.GetInfo().mci_rarity >= 2);
		if (rareCards.Any())
		{
			var dialog = CommonUI.OpenDialog(RareSellDialogPrefab).GetComponent<RareSellDialog>();
			dialog.Init(rareCards, card => mContext.Get(card.GetInfo().GetIconPath()) as Texture, execSell);
		}
		else
		{
			execSell();
		}
	}

	void execSell()
	{
		// Runs the coroutine through UniRx, so an exception thrown inside, such as an API error,
		// reaches SceneManager.ErrorHandler.
		ExecSellRoutine().ToObservable().Subscribe(_ => { }, ex => SceneManager.ErrorHandler(ex));
	}

	IEnumerator ExecSellRoutine()
	{
		// The using block disposes the loading indicator when the block ends, including when the
		// API error is thrown.
		using (CommonUI.ShowLoadingIndicator())
		{
			// Sends the selected ids with the total computed here; the player's gold is then taken
			// from the server's total_gold and is not added locally.
			var api = new WebAPI.Gen.CardSell(selection.Select(x => x.Id).ToArray(), totalGold);
			api.Call();
			while (!api.isDone) yield return null;
			if (api.error != null) throw api.error;

			PlayerData.Status.Gold = api.result.total_gold;
			// Each sold card is taken out of the card store and out of every party in
			// PlayerData.Party.
			foreach (var card in selection)
			{
				PlayerData.Card.Remove(card.Id);
				foreach (var party in PlayerData.Party.Values)
				{
					party.Remove(card);
				}
			}
		}

		SoundManager.Play(SoundID.SE_0002);

		// The same selection list is passed on, so the result scene gets the cards just sold.
		SceneManager.ChangeScene("CharacterSellResultScene", new CharacterSellResultSceneContext(mContext, selection));
	}

	public void OnTapReset()
	{
		SoundManager.Play(SoundID.SE_0002);

		// At the limit, every unselected icon has the Full cover, so all icons must be refreshed.
		// Below it, only the selected icons change.
		if (selection.Count >= SelectionMaxCount)
		{
			selection.Clear();
			foreach (var icon in iconDict.Values)
			{
				icon.NotifyUpdate();
			}
		}
		else
		{
			// ToArray captures the icons before Clear; a deferred Select over selection would be
			// empty after it.
			var icons = selection.Select(x => iconDict[x]).ToArray();
			selection.Clear();
			foreach (var icon in icons)
			{
				icon.NotifyUpdate();
			}
		}

		UpdateInfo();
	}

	public void OnTapCard(Card card)
	{
		var state = CheckState(card);
		switch (state)
		{
			case State.UsingParty:
				SoundManager.Play(SoundID.SE_0007);
				break;

			case State.Protected:
				SoundManager.Play(SoundID.SE_0007);
				break;

			case State.Selected:
				SoundManager.Play(SoundID.SE_0006);
				// Removing a card from a full selection frees a slot, so every Full cover has to
				// be cleared.
				if (selection.Count >= SelectionMaxCount)
				{
					// 全件更新
					selection.Remove(card);
					foreach (var icon in iconDict.Values)
					{
						icon.NotifyUpdate();
					}
				}
				else
				{
					selection.Remove(card);
					iconDict[card].NotifyUpdate();
					// 更新で消えていた番号付与が対象以降のアイコンに反映されないので、対象以降をすべて更新
					var iconsToUpdate = selection.Select(x => iconDict[x]);
					foreach (var icon in iconsToUpdate)
					{
						icon.NotifyUpdate();
					}
				}
				UpdateInfo();
				break;

			case State.Full:
				SoundManager.Play(SoundID.SE_0007);
				break;

			case State.Selectable:
				SoundManager.Play(SoundID.SE_0006);

				selection.Add(card);
				iconDict[card].NotifyUpdate();
				// The card that filled the last slot makes every other unselected card Full, so
				// all icons are refreshed.
				if (selection.Count >= SelectionMaxCount)
				{
					// 全件更新
					foreach (var icon in iconDict.Values)
					{
						icon.NotifyUpdate();
					}
				}
				UpdateInfo();
				break;
		}
	}

	public void OpenDetail(Card card)
	{
		SoundManager.Play(SoundID.SE_0006);
		// The detail scene can lock the card. On return, a card that became protected while
		// selected is dropped, using the same refresh rules as a tap.
		CharacterDetailScene.Open(card, () =>
		{
			iconDict[card].NotifyUpdate();
			if (card.Protected && selection.Contains(card))
			{
				// ロックされ選択状態ならば外す
				if (selection.Count >= SelectionMaxCount)
				{
					// 全件更新
					selection.Remove(card);
					foreach (var icon in iconDict.Values)
					{
						icon.NotifyUpdate();
					}
				}
				else
				{
					selection.Remove(card);
					iconDict[card].NotifyUpdate();
					// 更新で消えていた番号付与が対象以降のアイコンに反映されないので、対象以降をすべて更新
					var iconsToUpdate = selection.Select(x => iconDict[x]);
					foreach (var icon in iconsToUpdate)
					{
						icon.NotifyUpdate();
					}
				}
				UpdateInfo();
			}
		});
	}
	#endregion
	GameObject IScene.gameObject { get { return gameObject; } }
}
