/*
 * Drives the PvP opponent-selection screen: it fills the player's status, PvP party and rival
 * banners from the scene context and player data, then lets the player toggle a doping item and a
 * paid PvP item before picking a rival. Item toggles only change flags, labels and the local gold
 * balance; the doping count is consumed and the item cost charged when a rival is chosen and the
 * battle scene is entered. Purchases, stone exchanges and the mypage refresh are deferred
 * observables that show a loading indicator and write server results back into PlayerData or the
 * context. Shortage dialogs chain into the stone store and call their own method again once it
 * closes.
 */
using Data.Gen;
using Data.Player;
using System;
using System.Collections;
using System.Collections.Generic;
using UniLinq;
using UniRx;
using UnityEngine;
using WebAPI;

/// <summary>
/// Screen controller; SetContext must run before Init, because Init, Unload and every handler read
/// mContext without a null check.
/// </summary>
public class OpponentSelectionPvpScene : MonoBehaviour, IScene, IScene<OpponentSelectionPvpSceneContext>
{
	GameObject IScene.gameObject {
		get {
			return gameObject;
		}
	}

	/// <summary>
	/// コンテキスト
	/// </summary>
	OpponentSelectionPvpSceneContext mContext = null;

	[SerializeField]
	UIUserInfo UserInfo = null;
	[Serializable]
	private class UIUserInfo
	{
		public UISprite Grade;
		public UILabel UserName;
		public UILabel PartyName;
		public UILabel PartyRank;
		public UILabel DopingCount;
		public UILabel PVPItemCount;
		public UILabel APCount;
	}

	/// <summary>
	/// Must have at least as many entries as the PvP party has members, since SetPartyDisplay
	/// indexes this array by member position.
	/// </summary>
	[SerializeField]
	UIMember[] Members = null;
	[Serializable]
	private class UIMember
	{
		public Transform LeaderMark;
		public PlayerCardIcon Icon;
	}

	[SerializeField]
	UIButtons Buttons = null;
	[Serializable]
	private class UIButtons
	{
		public UIButton Back;
		public UIButton Doping;
		public UITexture DopingIcon;
		public UIButton PVPItem;
		public UITexture PVPItemIcon;
	}

	[SerializeField]
	UIRivals Rivals = null;
	[Serializable]
	private class UIRivals
	{
		public UIGrid Grid;
		public UIScrollView ScrollView;
		public OpponentSelectionBanner BannerPrefab;
	}

	[SerializeField]
	UIDialogs Dialogs = null;
	[Serializable]
	private class UIDialogs
	{
		public MessageDialog Message;
		public OpponentSelectionUseItemDialog UsePVPItemDialog;
		public OpponentSelectionUseItemDialog UsePVPItemGoldShortageDialog;
		public OpponentSelectionResetItemDialog ResetPVPItemDialog;
	}

	public void SetContext(OpponentSelectionPvpSceneContext context)
	{
		mContext = context;
	}

	/// <summary>
	/// 初期化
	/// </summary>
	/// <returns>コルーチン</returns>
	public IEnumerator Init()
	{
		//ヘッダー設定
		CommonUI.Instance.Header.gameObject.SetActive(false);
		CommonUI.Instance.HeaderLobby.gameObject.SetActive(true);

		// イベントハンドラ初期化
        EventDelegate.Set(Buttons.Back.onClick , OnTapBack);
        EventDelegate.Set(Buttons.Doping.onClick, OnTapDoping);
        EventDelegate.Set(Buttons.PVPItem.onClick, OnTapPVPItem);

		// 表示情報初期化
		Buttons.DopingIcon.mainTexture = mContext.assets.Get(mContext.DopingItemIconPath) as Texture;
		// The icons are assigned once here but stay hidden until the matching item is toggled on,
		// so the icon's visibility is what marks an item as in use.
		Buttons.DopingIcon.gameObject.SetActive(false);
		Buttons.PVPItemIcon.mainTexture = mContext.assets.Get(mContext.PvpItemIconPath) as Texture;
		Buttons.PVPItemIcon.gameObject.SetActive(false);

		// ユーザー情報を設定する
		SetUserInfoDisplay();
		// パーティ情報を設定する
		SetPartyDisplay();
		// ランキング情報を設定する
		SetRivalsDisplay();

		// v_pvp_007（ランキングからランカーを選んで対戦しよう！）
		SoundManager.Play(SystemVoiceID.v_pvp_007, false, (int)SoundChannel.SE);

		// 左Xボタンのハンドラ設定
		CommonUI.BackButton.AddCallback(() =>
		{
			//効果音
			SoundManager.Play(SoundID.SE_0003, false, (int)SoundChannel.SE);

			//ロビーに戻る
			SceneManager.ChangeScene<LobbyPvpSceneContext>("LobbyPvpScene", new LobbyPvpSceneContext());
		}, true);

		// All setup is synchronous; the coroutine form only satisfies the IScene contract.
		yield break;
	}

	/// <summary>
	/// アンロード
	/// </summary>
	/// <returns>コルーチン</returns>
	public IEnumerator Unload()
	{
		// 鬼包コストを元に戻す
		if (mContext.UsePVPItem) {
			// Gives back the item cost that OnTapFixUsePVPITem took from the local gold balance
			// while the item was toggled on.
			PlayerData.Status.Gold += mContext.MypageData.item_use_cost;
		}
		yield break;
	}

	/// <summary>
	/// 破棄
	/// </summary>
	/// <returns>コルーチン</returns>
	public IEnumerator Dispose()
	{
		//ヘッダー設定
		CommonUI.Instance.Header.gameObject.SetActive(true);
		CommonUI.Instance.HeaderLobby.gameObject.SetActive(false);

		// アセットを破棄する
		mContext.assets.Dispose();

		yield break;
	}

	/// <summary>
	/// ユーザー情報を設定する
	/// </summary>
	private void SetUserInfoDisplay()
	{
		// The sprite name is built from the grade id, e.g. grade_id 3 gives "rank_icon_3".
		UserInfo.Grade.spriteName = string.Format("rank_icon_{0}", mContext.MypageData.grade_id);
		UserInfo.UserName.text = PlayerData.Status.Name;
		UserInfo.PartyName.text = PlayerData.PvpParty.Name;
		UserInfo.PartyRank.text = string.Format("{0}", PlayerData.PvpParty.GetRank());
		UserInfo.DopingCount.text = string.Format("{0}", mContext.DopingItem.Count);
		UserInfo.PVPItemCount.text = string.Format("{0}", mContext.MypageData.item_use_count);
		UserInfo.APCount.text = string.Format("{0}", mContext.UseAPCount);
	}
	/// <summary>
	/// パーティ情報を設定する
	/// </summary>
	private void SetPartyDisplay()
	{
		// Pairs each party member with its position so the same index picks the UI slot and is
		// compared with LeaderIndex to show the leader mark.
		foreach (var card in PlayerData.PvpParty.GetMembers().Select((Card, Index) => new { card = Card, index = Index }))
		{
			var ui_member = Members[card.index];
			ui_member.LeaderMark.gameObject.SetActive(card.index == PlayerData.PvpParty.LeaderIndex);
			// The icon texture must already be loaded in mContext.assets; a missing asset leaves a
			// null texture because of the as cast.
			ui_member.Icon.Init(card.card, mContext.assets.Get(card.card.GetInfo().GetIconPath()) as Texture);
			ui_member.Icon.SetEvents(null, cardData => {
				CharacterDetailScene.OpenOnPVP(cardData);
			});
		}
	}
	/// <summary>
	/// ランキング情報を設定する
	/// </summary>
	private void SetRivalsDisplay()
	{
		// Merges the upper, same and lower rival lists, skipping null lists and rivals with no
		// party info, and sorts them by rank so banners appear in one ranked order regardless of
		// which list they came from.
		var rivalLists = new[] { mContext.RivalList.upper_rival_list, mContext.RivalList.same_rival_list, mContext.RivalList.lower_rival_list }
			.Where(x => x != null)
			.SelectMany(x => x.Values)
			.Where(x => x.pvp_party != null && x.pvp_party.party_info != null)
			.OrderBy(x => x.rank)
			.Select((data, index) => new { data = data, index = index });

		foreach (var item in rivalLists)
		{
			var rivalData = item.data;
			var bunner = NGUITools.AddChild(Rivals.Grid.gameObject, Rivals.BannerPrefab.gameObject).GetComponent<OpponentSelectionBanner>();
			bunner.gameObject.SetActive(true);
			// The index is zero-padded to two digits, e.g. index 3 gives "Banner_03".
			bunner.name = string.Format("Banner_{0:00}", item.index);
			EventDelegate.Set(bunner.Entry.onClick, () => { this.SelectRival(bunner); });
			bunner.SetDisplay(mContext.assets, rivalData);
		}

		// Repositioning the grid and resetting the scroll view after all banners are added lays
		// them out and scrolls back to the top.
		Rivals.Grid.Reposition();
		Rivals.ScrollView.ResetPosition();
	}

	/// <summary>
	/// 去る
	/// </summary>
	private void OnTapBack() {
		SoundManager.Play(SoundID.SE_0003, false, (int)SoundChannel.SE);
		SceneManager.ChangeScene<LobbyPvpSceneContext>("LobbyPvpScene", new LobbyPvpSceneContext());
	}
	/// <summary>
	/// 《鬼呪》促進薬
	/// </summary>
	private void OnTapDoping() {
		// Toggling only flips UseDoping and the label; DopingItem.Count itself is reduced in
		// SelectRival when a battle starts.
		if (mContext.UseDoping) {
			// 効果音
			SoundManager.Play(SoundID.SE_0003, false, (int)SoundChannel.SE);

			// 《鬼呪》促進薬を元に戻す
			mContext.UseDoping = false;
			UserInfo.DopingCount.text = string.Format("{0}", mContext.DopingItem.Count);
			Buttons.DopingIcon.gameObject.SetActive(false);
		} else {
			// 効果音
			SoundManager.Play(SoundID.SE_0002, false, (int)SoundChannel.SE);

			if(mContext.DopingItem.Count > 0) {
				// 《鬼呪》促進薬を使用に変更
				mContext.UseDoping = true;
				// Shows the count as it will be after use, e.g. Count 4 displays 3, while the
				// stored Count stays 4 until a rival is chosen.
				UserInfo.DopingCount.text = string.Format("{0}", mContext.DopingItem.Count - 1);
				Buttons.DopingIcon.gameObject.SetActive(true);
			} else {
				// 《鬼呪》促進薬を購入する
				BuyDoping();
			}
		}
	}
	/// <summary>
	/// 《鬼呪》促進薬
	/// ・鬼呪促進薬の購入ダイアログを開く処理です。
	/// </summary>
	private void BuyDoping() {
		// With at least one stone the item can be bought at once; otherwise the player is offered
		// the store first.
		if (PlayerData.Status.Stones > 0) {
			//《鬼呪》促進薬の購入
			var dialog = CommonUI.OpenDialog(Dialogs.Message.gameObject).GetComponent<MessageDialog>();
			dialog.SetMessage("《鬼呪》促進薬購入",
				string.Format("《鬼呪》促進薬が不足しています。\n鬼呪石を[FF0000]1[-]個使用して《鬼呪》促進薬を\n購入しますか？\n\n所持鬼呪石 [FF0000]{0}[-]個", PlayerData.Status.Stones)
			);
			dialog.AddButton("いいえ", null, "red");
			dialog.AddButton("購入", () => {
				// The label is refreshed only after BuyProductAsync has written the new item
				// counts from the server into PlayerData.
				BuyProductAsync(mContext.DopingItemProductID)
					.Subscribe(_ =>
					{
						UserInfo.DopingCount.text = string.Format("{0}", mContext.DopingItem.Count);
					}, SceneManager.ErrorHandler);
			}, "bule");
		} else {
			//鬼呪購入ダイアログ
			var dialog = CommonUI.OpenDialog(Dialogs.Message.gameObject).GetComponent<MessageDialog>();
			dialog.SetMessage("鬼呪石の購入",
				string.Format("鬼呪石が不足しています。\nショップへ移動して鬼呪石を購入しますか？\n\n所持鬼呪石 [FF0000]{0}[-]個", PlayerData.Status.Stones)
			);
			dialog.AddButton("いいえ", null, "red");
			dialog.AddButton("ショップへ", () => {
				PurchaseStoneAsync()
					.Subscribe(_ => {
						// Runs BuyDoping again after the store closes, so the stone count is
						// checked once more and the right dialog is shown.
						BuyDoping();
					}, SceneManager.ErrorHandler);
			}, "bule");
		}
	}
	/// <summary>
	/// 団結力アップアイテムボタン
	/// </summary>
	private void OnTapPVPItem() {
		if (mContext.UsePVPItem) {
			// 効果音
			SoundManager.Play(SoundID.SE_0003, false, (int)SoundChannel.SE);

			// 鬼包を元に戻す
			mContext.UsePVPItem = false;
			PlayerData.Status.Gold += mContext.MypageData.item_use_cost;
			UserInfo.PVPItemCount.text = string.Format("{0}" , mContext.MypageData.item_use_count);
			Buttons.PVPItemIcon.gameObject.SetActive(false);
		} else {
			// 効果音
			SoundManager.Play(SoundID.SE_0002, false, (int)SoundChannel.SE);

			// The gold-shortage variant of the dialog is chosen when gold is below item_use_cost;
			// the OK button below is wired only when the chosen dialog has one.
			var pvpItemDialog = (PlayerData.Status.Gold < mContext.MypageData.item_use_cost ? Dialogs.UsePVPItemGoldShortageDialog : Dialogs.UsePVPItemDialog);
			var dialog = CommonUI.OpenDialog(pvpItemDialog.gameObject).GetComponent<OpponentSelectionUseItemDialog>();
			dialog.Message.text = string.Format(dialog.MessageFormat, mContext.MypageData.item_use_cost, mContext.MypageData.item_use_count);
			// Resetting the use count is offered only once the item has been used at least once.
			dialog.Reset.gameObject.SetActive(mContext.MypageData.item_use_count > 0);

			// 鬼包を使用する
			if (dialog.OK != null) {
				EventDelegate.Set(dialog.OK.onClick, () => {
					dialog.gameObject.SetActive(false);
					OnTapFixUsePVPITem();
				});
			}

			// 左「×」ボタンのハンドラ
			EventDelegate.Set(dialog.Cancel.onClick, () => {
				dialog.gameObject.SetActive(false);
				SoundManager.Play(SoundID.SE_0003, false, (int)SoundChannel.SE);   // キャンセル音
			});

			// 鬼包の発動回数リセット
			EventDelegate.Set(dialog.Reset.onClick, () => {
				dialog.gameObject.SetActive(false);
				SoundManager.Play(SoundID.SE_0002, false, (int)SoundChannel.SE);   // 通常音

				// 鬼包の発動回数リセット
				UseResetPVPItem();
			});
		}
	}
	/// <summary>
	/// 団結力アップアイテムの使用ボタン
	/// </summary>
	private void OnTapFixUsePVPITem() {
		// 効果音
		SoundManager.Play(SoundID.SE_0002, false, (int)SoundChannel.SE);

		// 鬼包を使用する
		mContext.UsePVPItem = true;
		// Takes the cost from the local balance right away so the header shows it; Unload gives it
		// back if the scene is left while the item is still toggled on.
		PlayerData.Status.Gold -= mContext.MypageData.item_use_cost;
		UserInfo.PVPItemCount.text = string.Format("{0}" , mContext.MypageData.item_use_count + 1);
		Buttons.PVPItemIcon.gameObject.SetActive(true);
	}
	/// <summary>
	/// 「団結力アップ」発動回数リセット
	/// </summary>
	private void UseResetPVPItem() {
		// 石所持確認
		if (PlayerData.Status.Stones > 0)
		{
			var dialog = CommonUI.OpenDialog(Dialogs.ResetPVPItemDialog.gameObject).GetComponent<OpponentSelectionResetItemDialog>();
			// The format arguments are the current use count, the count after reset (0), the
			// stones held and the stones left after spending one.
			dialog.Message.text = string.Format(dialog.MessageFormat, mContext.MypageData.item_use_count, 0, PlayerData.Status.Stones, PlayerData.Status.Stones - 1);
			
			// 鬼包の発動回数をリセットする
			EventDelegate.Set(dialog.OK.onClick, () => {
				dialog.gameObject.SetActive(false);
				OnTapFixResetPVPItem();
			});
			// 左「×」ボタンのハンドラ
			EventDelegate.Set(dialog.Cancel.onClick, () => {
				dialog.gameObject.SetActive(false);
				SoundManager.Play(SoundID.SE_0003, false, (int)SoundChannel.SE);   // キャンセル音
			});

		} else {
			var dialog = CommonUI.OpenDialog(Dialogs.Message.gameObject).GetComponent<MessageDialog>();
			dialog.SetMessage("「団結力アップ」発動回数リセット", "鬼呪石が足りないため、\n「団結力アップ」の発動回数リセットを行うことができません。");
			dialog.AddButton("キャンセル", null, "red");
			dialog.AddButton("鬼呪石を購入する", () => {
				PurchaseStoneAsync()
					.Subscribe(_ =>
					{
						// After the store closes, this check runs again so a successful purchase
						// leads straight into the reset dialog.
						UseResetPVPItem();
					}, SceneManager.ErrorHandler);
			}, "bule");
		}
	}
	/// <summary>
	/// 団結力アップアイテムリセットボタン
	/// </summary>
	private void OnTapFixResetPVPItem() {
		// 効果音
		SoundManager.Play(SoundID.SE_0002, false, (int)SoundChannel.SE);

		// 鬼包の発動回数をリセットする
		ExchangeStoneAsync(7)
			.Concat(UpdateMypageDataAsync())
			.Last()
			.Subscribe(_ =>
			{
				// Concat runs the exchange first and the mypage refresh second, and Last emits
				// only once both finish, so this label reads the refreshed use count.
				UserInfo.PVPItemCount.text = string.Format("{0}" , mContext.MypageData.item_use_count);
				var dialog = CommonUI.OpenDialog(Dialogs.Message.gameObject).GetComponent<MessageDialog>();
				dialog.SetMessage("「団結力アップ」発動回数リセット", "「団結力アップ」の発動回数のリセットが完了しました。");
				dialog.AddButton("OK", dialog.Close, "bule");
			}, SceneManager.ErrorHandler);
	}

	/// <summary>
	/// 相手の選択時
	/// </summary>
	private void SelectRival(OpponentSelectionBanner banner)
	{
		// 効果音
		SoundManager.Play(SoundID.SE_0002, false, (int)SoundChannel.SE);

		TutorialController.Trigger("Challenge");

		// APの計算
		var apEnough = mContext.MypageData.pvp_ap < mContext.UseAPCount;
		if (apEnough)
		{
			// マスタから取得
			var mstPvpApMax = MasterData.Get<MstPvPSettingParam>("PVP_MAX_BATTLE_AP");
			var maxAP = mstPvpApMax != null ?  int.Parse(mstPvpApMax.mpsp_value) : 0;
			var mstPvpApInterval = MasterData.Get<MstPvPSettingParam>("PVP_BATTLE_AP_RECOVERY_INTERVAL");
			var recoveryInterval = mstPvpApInterval != null ? int.Parse(mstPvpApInterval.mpsp_value) : 0;
			// 回復時間
			var leftTime = mContext.MypageData.next_recovery_date - WebAPI.Time.Now;
			//回復
			var currentAP = maxAP - Mathf.CeilToInt(Mathf.Floor( (float)leftTime.TotalSeconds ) / recoveryInterval);
			// APチェック
			apEnough = currentAP < mContext.UseAPCount;
		}
		if (apEnough) {
			// AP不足のため、補充ダイアログを出す
			BuyAP();
			return;
		}

		// Maps item id to quantity for the battle; it stays empty when no doping is used.
		var items = new Dictionary<int, int>();
		// 促進薬を使う場合は数を変える
		if (mContext.UseDoping) {
			items[mContext.DopingItemID] = 1;
			// 使用数を減らしておく
			mContext.DopingItem.Count -= 1;
		}
		// 鬼包を使う場合は使用金額を徴収
		if (mContext.UsePVPItem) {
			// The item cost is charged here as the battle starts.
			PlayerData.Status.Gold -= mContext.MypageData.item_use_cost;
		}

		var sceneContext = new BattlePvpSceneContext(
			PlayerData.PvpParty.GetRank(),
			banner.rival.player_id,
			banner.partyRank,
			items, mContext.UsePVPItem);

		// On the first entry the tutorial finish flag is sent before the scene changes; if sending
		// fails, the error handler runs and the battle scene is not entered.
		if (!TutorialController.IsFinished(TutorialFlag.SlideshowPvpEntry))
		{
			TutorialController.SendFinishFlag(TutorialFlag.SlideshowPvpEntry)
			                  .Subscribe(_ =>
			                  {
				SceneManager.ChangeScene<BattlePvpSceneContext>("BattlePvpScene", sceneContext, true);
			}, SceneManager.ErrorHandler);
		}
		else
		{
			SceneManager.ChangeScene<BattlePvpSceneContext>("BattlePvpScene", sceneContext, true);
		}
	}
	
	/// <summary>
	/// 挑戦状購入
	/// </summary>
	private void BuyAP()
	{
		var dialog = CommonUI.OpenDialog(Dialogs.Message.gameObject).GetComponent<MessageDialog>();
		dialog.SetMessage("挑戦状の補充",
			string.Format("挑戦状が不足しています。\n補充するためには鬼呪石が１個必要です。\n補充しますか？\n\n所持鬼呪石　{0}個", PlayerData.Status.Stones)
		);
		dialog.AddButton("いいえ", null, "red");
		dialog.AddButton("はい", () => {
			// Stones are checked when "yes" is tapped, not when the dialog opens, so the message
			// can show a zero balance.
			if (PlayerData.Status.Stones > 0) {
				// After the exchange, the mypage data is fetched again so the header gets the
				// server's AP and next recovery time.
				ExchangeStoneAsync(6)
					.Concat(UpdateMypageDataAsync())
					.Last()
					.Subscribe(_ => 
				{
					// ヘッダ情報
					CommonUI.Instance.HeaderLobby.AP = mContext.MypageData.pvp_ap;
					CommonUI.Instance.HeaderLobby.RecoveryTime = mContext.MypageData.next_recovery_date;
				}, SceneManager.ErrorHandler);
			} else {
				dialog = CommonUI.OpenDialog(Dialogs.Message.gameObject).GetComponent<MessageDialog>();
				dialog.SetMessage("鬼呪石の購入",
					string.Format("鬼呪石が不足しています。\nショップへ移動して鬼呪石を購入しますか？\n\n所持鬼呪石 [FF0000]{0}[-]個", PlayerData.Status.Stones)
				);
				dialog.AddButton("いいえ", null, "red");
				dialog.AddButton("ショップへ", () => {
					PurchaseStoneAsync()
						.Subscribe(_ => {
							BuyAP();
						}, SceneManager.ErrorHandler);
				}, "bule");
			}
		}, "bule");
	}

	/// <summary>
	/// 鬼呪石購入画面を開いて操作完了を待ちます。
	/// </summary>
	private IObservable<Unit> PurchaseStoneAsync()
	{
		// Emits one Unit and completes once the store screen closes; the disposable returned is
		// empty, so unsubscribing does not close the store.
		return Observable.Create<Unit>(observer =>
		{
			var root = GetComponentInChildren<UIRoot>();

			// This scene's UIRoot is hidden while the store is open and shown again before the
			// result is emitted.
			StonePurchaseScene.Open(() => root.gameObject.SetActive(false), () =>
			{
				root.gameObject.SetActive(true);
				observer.OnNext(Unit.Default);
				observer.OnCompleted();
			});

			return Disposable.Empty;
		});
	}
	
	/// <summary>
	/// アイテムを購入し、プレイヤーデータを更新します。
	/// </summary>
	private IObservable<Unit> BuyProductAsync(int productID)
	{
		// Defer postpones the request and the loading indicator until subscription, and Finally
		// removes the indicator whether the call succeeds or fails.
		return Observable.Defer(() =>
		{
			var loadingIndicator = CommonUI.ShowLoadingIndicator();
			var request = new WebAPI.Gen.BuyProduct(productID);
			request.Call();
			return request.ToObservable().Finally(loadingIndicator.Dispose);

		}).Do(result =>
		{
			PlayerData.Status.Stones = result.total_stone;					// 鬼呪石

			// アイテム
			foreach (var itemNo in result.result_item_list.Keys)
			{
				// Item keys in the result are strings and are parsed to ints here, so a key that
				// is not a number throws FormatException inside the stream.
				var itemId = int.Parse(itemNo);
				if (!PlayerData.Item.ContainsKey(itemId))
				{
					PlayerData.Item[itemId] = new Item() { Id = itemId };
				}
				// Each count is replaced with the server's total rather than added to, and items
				// the player did not own yet are created first.
				PlayerData.Item[itemId].Count = result.result_item_list[itemNo];
			}

		}).Select(_ => Unit.Default);
	}

	/// <summary>
	/// 鬼呪石とアイテムの交換を行い、プレイヤーデータを更新します。
	/// </summary>
	private IObservable<Unit> ExchangeStoneAsync(int action)
	{
		return Observable.Defer(() =>
		{
			var loadingIndicator = CommonUI.ShowLoadingIndicator();
			// The amount is fixed at 1; the action value picks what the stone is exchanged for.
			var request = new WebAPI.Gen.ExchangeStone(action, 1);
			request.Call();
			return request.ToObservable().Finally(loadingIndicator.Dispose);

		}).Do(result =>
		{
			PlayerData.Status.Stones = result.total_stones;
			
		}).Select(_ => Unit.Default);
	}

	/// <summary>
	/// PvPマイページデータを更新します。
	/// </summary>
	private IObservable<Unit> UpdateMypageDataAsync()
	{
		return Observable.Defer(() =>
		{
			var loadingIndicator = CommonUI.ShowLoadingIndicator();
			var request = new WebAPI.Gen.GetPvpMypageData();
			request.Call();
			return request.ToObservable().Finally(loadingIndicator.Dispose);

		}).Do(result =>
		{
			// The whole mypage object is replaced, so any code that reads mContext.MypageData
			// afterwards sees the server's values.
			mContext.MypageData = result.mypage_data;	// マイページ情報

		}).Select(_ => Unit.Default);
	}
}
