/*
 * Prepares the PvP opponent selection scene. PreLoad fetches the rival list, queues item,
 * own-party and rival-leader icons into one AssetLoader, waits for them to load, and then reads
 * the doping item and the AP cost. If the rival list fails with a known server error code, it
 * shows a message dialog, waits for the dialog to close and sends the player to MypageScene
 * instead of finishing. UseDoping and UsePVPItem start false and are left for the scene to set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniLinq;
using UniRx;
using WebAPI;
using WebAPI.Gen;
using Data;
using Data.Gen;
using Data.Player;

public class OpponentSelectionPvpSceneContext : ISceneContext
{
	public readonly string DopingItemIconPath = "Item/item_icon_501001";
	public readonly string PvpItemIconPath = "Item/thumbnail_danketuryoku";
	public readonly int DopingItemID = 501001;
	public readonly int DopingItemProductID = 502001;
	
	public OpponentSelectionPvpSceneContext()
	{
		this.UseDoping = false;
		this.UsePVPItem = false;
	}
	
	
	public WebAPI.Gen.GetPvpMypageData.GetPvpMypageDataResponse.MypageData MypageData { get; set; }
	
	public bool UseDoping { get; set; }
	
	public bool UsePVPItem { get; set; }
	
	public WebAPI.Gen.GetPvpRivalList.GetPvpRivalListResponse RivalList { get; private set; }
	public Data.Player.Item DopingItem { get; private set; }
	public int UseAPCount { get; private set; }

	public AssetLoader assets { get;  private set; }
	
	public IEnumerator PreLoad()
	{
		var api = new WebAPI.Gen.GetPvpRivalList();
		api.Call();
		while(!api.isDone) { yield return null; }
		if(api.error != null)
		{
			// HandleErrorRoutine throws at once for unknown codes, so those escape PreLoad; known
			// codes yield until the dialog completes, then leave for the mypage.
			yield return HandleErrorRoutine(api.error).StartAsCoroutine();
			SceneManager.ChangeScene<MypageSceneContext>("MypageScene", new MypageSceneContext(), false);
			yield break;
		}
		RivalList = api.result;
		
		// AssetLoader
		assets = new AssetLoader();
		// ドーピング・PVP共用アイテムアイコン
		assets.Add(new string[] { DopingItemIconPath, PvpItemIconPath });
		// プレイヤーPVPパーティアイコン
		assets.Add(PlayerData.PvpParty.GetMembers().Where(x => x != null).Select(x => x.GetInfo().GetIconPath()).ToArray());
		// 相手PVPパーティアイコン
		assets.Add(
			new[] {
				RivalList.upper_rival_list,
				RivalList.same_rival_list,
				RivalList.lower_rival_list
			}
			.Where(x => x != null)
			.SelectMany(x => x.Values)
			.Where(x => x.pvp_party != null && x.pvp_party.party_info != null)
			.SelectMany(x => x.pvp_party.party_info.Values)
			.Where(x => x != null && x.leader == 1)
			.Select(x => MasterData.Get<MstCardInfo>(x.card_id.ToString()))
			.Select(x => x.GetIconPath())
			.ToArray()
		);
		
		// Loading starts only after all three icon groups are queued, and PreLoad polls isDone
		// each frame before checking the error.
		assets.Load();
		while(!assets.isDone) { yield return null; }
		if(assets.error != null)
		{
			throw assets.error;
		}
		
		// ドーピング用アイテム
		if(!PlayerData.Item.ContainsKey(DopingItemID)) PlayerData.Item[DopingItemID] = new Data.Player.Item(){ Id = DopingItemID, Count = 0 };
		// The missing-entry guard just above creates a zero-count item first, so DopingItem always
		// refers to a stored entry even for players who own none.
		DopingItem = PlayerData.Item[DopingItemID];
		
		// 使用AP
		UseAPCount = int.Parse(MasterData.Get<MstPvPSettingParam>("PVP_BATTLE_USE_AP").mpsp_value);
	}
	
	IObservable<Unit> HandleErrorRoutine(Exception error)
	{
		WebAPI.WebAPIException exception = error as WebAPI.WebAPIException;
		// Only WebAPI exceptions are mapped to messages; any other exception, and any code not
		// listed below, is rethrown unchanged.
		if(exception == null) { throw error; }
		
		string caption = string.Empty;
		string message = string.Empty;
		
		switch(exception.ErrorCode)
		{
		case 100001:
		case 100002:
			caption = "大会開催期間外";
			message = "大会開催期間外となりましたので、マイページに戻ります。";
			break;
		case 100016:
			caption = "対戦相手検索エラー";
			message = "対戦相手が見つかりません。\nマイページに戻ります。";
			break;
		
		case 100027:
			caption = "お知らせ";
			message = "現在、一時的にプレイできない状態となっております。\n\n" +
					"大変申し訳ございませんが、再開までしばらくお待ちください。\n\n" +
					"ＯＫボタンをタップすると、マイページに戻ります。";
			break;			
		default:
			throw error;
		}
		
		// The observable completes when the dialog closes, because OnCompleted is handed to
		// OpenDialog as a callback; disposing the subscription also closes the dialog.
		return Observable.Create<Unit>(observer => {
			var prefab = CommonUI.Instance.MessageDialogPrefab.gameObject;
			var modal = CommonUI.OpenDialog(prefab, observer.OnCompleted, true).GetComponent<MessageDialog>();
			modal.ModalCover.gameObject.SetActive(true);
			modal.SetMessage(caption, message);
			modal.AddButton("OK", modal.Close, "bule");
			return Disposable.Create(modal.Close);
		});
	}
}
