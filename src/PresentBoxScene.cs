using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WebAPI.Gen;
using Data.Gen;
using UniRx;

/// <summary>
/// プレゼントボックス画面
///
/// Pending presents and the receive history, one PresentBoxListView each, shown one at a time by
/// the two tabs. Receiving and deleting go through PresentManager, whose reply replaces the lists of
/// the context before both views reload.
/// </summary>
public class PresentBoxScene : MonoBehaviour, IScene, IScene<PresentBoxSceneeContext>
{
	/// <summary>
	/// PresentManager modes.
	/// </summary>
	public const int MODE_RECEIVE = 1;
	public const int MODE_DELETE = 2;
	public const int MODE_RECEIVE_ALL = 3;

	[SerializeField]
	private PresentBoxListView presentListView;

	[SerializeField]
	private PresentBoxListView historyListView;

	[SerializeField]
	private PresentBoxReceivedDialog receivedDialogPrefab;

	[SerializeField]
	private PresentBoxConfirmDialog confirmDialogPrefab;

	[SerializeField]
	private PresentBoxCharacterOverDialog characterOverDialogPrefab;

	private PresentBoxSceneeContext mContext;

	/// <summary>
	/// The history dialog that is open, closed again once its present is deleted.
	/// </summary>
	private PresentBoxConfirmDialog mConfirmDialog;

	/// <summary>
	/// Set through SetContext before Init runs.
	/// </summary>
	public PresentBoxSceneeContext Context { get { return mContext; } }

	GameObject IScene.gameObject { get { return gameObject; } }

	public void SetContext(PresentBoxSceneeContext context)
	{
		mContext = context;
	}

	public IEnumerator Init()
	{
		presentListView.Init(this, 0);
		historyListView.Init(this, 1);
		OnTapPresentTab();

		CommonUI.BackButton.AddCallback(OnTapBack);

		yield break;
	}

	public IEnumerator Unload()
	{
		yield break;
	}

	public IEnumerator Dispose()
	{
		mContext.assets.Dispose();
		yield break;
	}

	#region UI Callback
	public void OnTapBack()
	{
		SoundManager.Play(SoundID.SE_0003);
		SceneManager.ChangeScene<MypageSceneContext>("MypageScene", new MypageSceneContext(), false);
	}

	/// <summary>受け取り待ちタブ</summary>
	public void OnTapPresentTab()
	{
		presentListView.gameObject.SetActive(true);
		historyListView.gameObject.SetActive(false);
	}

	/// <summary>受け取り履歴タブ</summary>
	public void OnTapHistoryTab()
	{
		presentListView.gameObject.SetActive(false);
		historyListView.gameObject.SetActive(true);
	}
	#endregion

	/// <summary>
	/// Claims one pending present. A card present that the card box has no room for is not sent;
	/// the dialog offers to make room instead.
	/// </summary>
	public void Receive(string presentId)
	{
		var present = mContext.getUserPresentBoxResponse.present_list[presentId];
		if (present.category == (int)LIMIT_SHOP_ITEM_TYPE.CARD && PlayerData.Card.Count + present.count > PlayerData.Status.CardCapacity)
		{
			var dialog = CommonUI.OpenDialog(characterOverDialogPrefab.gameObject).GetComponent<PresentBoxCharacterOverDialog>();
			dialog.Init(this, present);
			return;
		}

		StartCoroutine(ReceiveRoutine(MODE_RECEIVE, int.Parse(presentId)));
	}

	/// <summary>
	/// Claims every pending present. Cards the card box has no room for stay in the box, and the
	/// received dialog says so.
	/// </summary>
	public void OnTapReceiveAll()
	{
		SoundManager.Play(SoundID.SE_0002);
		StartCoroutine(ReceiveRoutine(MODE_RECEIVE_ALL, 0));
	}

	/// <summary>
	/// Shows one entry of the receive history.
	/// </summary>
	public void OpenConfirmDialog(string presentId)
	{
		mConfirmDialog = CommonUI.OpenDialog(confirmDialogPrefab.gameObject).GetComponent<PresentBoxConfirmDialog>();
		mConfirmDialog.Init(this, presentId);
	}

	/// <summary>
	/// Removes one entry of the receive history.
	/// </summary>
	public void Delete(string presentId)
	{
		StartCoroutine(DeleteRoutine(int.Parse(presentId)));
	}

	/// <summary>
	/// 鬼人ボックス拡張. This screen is hidden with the shop while stones are bought.
	/// </summary>
	public void OpenExpansionScene()
	{
		CharacterBoxExpansionScene.Open(null, null, transform.root);
	}

	IEnumerator ReceiveRoutine(int mode, int presentId)
	{
		var api = new PresentManager(mode, presentId);
		using (CommonUI.ShowLoadingIndicator())
		{
			api.Call();
			while (!api.isDone)
			{
				yield return null;
			}
			if (api.error != null)
			{
				SceneManager.ErrorHandler(api.error);
				yield break;
			}

			// Stones, medals, gold, cards, items and card EXP may all have changed, so the player
			// data is read again.
			var getInfo = PlayerDataManager.GetInfo(PlayerDataManager.InfoKey.Player, PlayerDataManager.InfoKey.Card, PlayerDataManager.InfoKey.Item).ToLazyTask();
			yield return getInfo.Start();
			if (getInfo.Exception != null)
			{
				SceneManager.ErrorHandler(getInfo.Exception);
				yield break;
			}
		}

		var dialog = CommonUI.OpenDialog(receivedDialogPrefab.gameObject).GetComponent<PresentBoxReceivedDialog>();
		dialog.Init(this, api.result.result);

		yield return StartCoroutine(Reload(api.result));
	}

	IEnumerator DeleteRoutine(int presentId)
	{
		var api = new PresentManager(MODE_DELETE, presentId);
		using (CommonUI.ShowLoadingIndicator())
		{
			api.Call();
			while (!api.isDone)
			{
				yield return null;
			}
		}
		if (api.error != null)
		{
			SceneManager.ErrorHandler(api.error);
			yield break;
		}

		if (mConfirmDialog != null)
		{
			Destroy(mConfirmDialog.gameObject);
		}

		yield return StartCoroutine(Reload(api.result));
	}

	/// <summary>
	/// Takes the lists of a PresentManager reply into the context, loads the icons that are new and
	/// rebuilds both views.
	/// </summary>
	IEnumerator Reload(PresentManager.PresentManagerResponse response)
	{
		var box = new GetUserPresentBox.GetUserPresentBoxResponse();
		box.present_count = response.present_count;
		box.present_list = new GetUserPresentBox.HashResponse<GetUserPresentBox.GetUserPresentBoxResponse.PresentList>();
		foreach (var pair in response.present_list)
		{
			var x = pair.Value;
			box.present_list.Add(pair.Key, new GetUserPresentBox.GetUserPresentBoxResponse.PresentList {
				title = x.title, text = x.text, name = x.name, count = x.count, receive_limit = x.receive_limit, id = x.id, category = x.category, level = x.level,
			});
		}
		box.received_present_list = new GetUserPresentBox.HashResponse<GetUserPresentBox.GetUserPresentBoxResponse.ReceivedPresentList>();
		foreach (var pair in response.received_present_list)
		{
			var x = pair.Value;
			box.received_present_list.Add(pair.Key, new GetUserPresentBox.GetUserPresentBoxResponse.ReceivedPresentList {
				title = x.title, text = x.text, name = x.name, count = x.count, receive_limit = x.receive_limit, receive_date = x.receive_date, id = x.id, category = x.category, level = x.level,
			});
		}
		mContext.getUserPresentBoxResponse = box;

		// Paths the loader holds already are not fetched again.
		mContext.assets.Add(GetIconPaths(box));
		mContext.assets.Add(GetItemIconPaths(box));
		mContext.assets.Add(GetCategoryIconPaths(box));
		using (CommonUI.ShowLoadingIndicator())
		{
			mContext.assets.Load();
			while (!mContext.assets.isDone)
			{
				yield return null;
			}
		}
		if (mContext.assets.error != null)
		{
			SceneManager.ErrorHandler(mContext.assets.error);
			yield break;
		}

		presentListView.Reload();
		historyListView.Reload();
	}

	#region スタティックメソッド
	/// <summary>
	/// Category and id of every present, pending or received.
	/// </summary>
	static IEnumerable<KeyValuePair<int, int>> GetPresents(GetUserPresentBox.GetUserPresentBoxResponse response)
	{
		return response.present_list.Values.Select(x => new KeyValuePair<int, int>(x.category, x.id))
			.Concat(response.received_present_list.Values.Select(x => new KeyValuePair<int, int>(x.category, x.id)));
	}

	/// <summary>カードのアイコン</summary>
	public static List<string> GetIconPaths(GetUserPresentBox.GetUserPresentBoxResponse response)
	{
		return GetPresents(response)
			.Where(x => x.Key == (int)LIMIT_SHOP_ITEM_TYPE.CARD)
			.Select(x => MasterData.Get<MstCardInfo>(x.Value.ToString()).GetIconPath())
			.Distinct().ToList();
	}

	/// <summary>アイテムのアイコン</summary>
	public static List<string> GetItemIconPaths(GetUserPresentBox.GetUserPresentBoxResponse response)
	{
		return GetPresents(response)
			.Where(x => x.Key == (int)LIMIT_SHOP_ITEM_TYPE.ITEM)
			.Select(x => MasterData.Get<MstItem>(x.Value.ToString()).GetIconPath())
			.Distinct().ToList();
	}

	/// <summary>カードとアイテム以外のアイコン</summary>
	public static List<string> GetCategoryIconPaths(GetUserPresentBox.GetUserPresentBoxResponse response)
	{
		return GetPresents(response)
			.Select(x => GetCategoryIconPath(x.Key))
			.Where(x => !string.IsNullOrEmpty(x))
			.Distinct().ToList();
	}

	/// <summary>
	/// The picture shared by all presents of a category; empty for cards, items and unknown
	/// categories.
	/// </summary>
	public static string GetCategoryIconPath(int category)
	{
		switch (category)
		{
		case (int)LIMIT_SHOP_ITEM_TYPE.STONE:
			return string.Format("Item/{0}", MasterData.Get<MstSettingParams>("THUMBNAIL_STONE").sp_value);
		case (int)LIMIT_SHOP_ITEM_TYPE.MEDAL:
			return string.Format("Item/{0}", MasterData.Get<MstSettingParams>("THUMBNAIL_MEDAL").sp_value);
		case (int)LIMIT_SHOP_ITEM_TYPE.GOLD:
			return string.Format("Item/{0}", MasterData.Get<MstSettingParams>("THUMBNAIL_GOLD").sp_value);
		case (int)LIMIT_SHOP_ITEM_TYPE.PARTY_EXP:
			return string.Format("Item/{0}", MasterData.Get<MstSettingParams>("THUMBNAIL_CHARA_EXP").sp_value);
		}

		return string.Empty;
	}

	/// <summary>
	/// Id 0 names the category itself, as the received dialog does for cards.
	/// </summary>
	public static string GetPresentName(int category, int id)
	{
		switch (category)
		{
		case (int)LIMIT_SHOP_ITEM_TYPE.STONE:
			return "鬼呪石";
		case (int)LIMIT_SHOP_ITEM_TYPE.MEDAL:
			return "メダル";
		case (int)LIMIT_SHOP_ITEM_TYPE.CARD:
			return (id == 0) ? "カード" : MasterData.Get<MstCardInfo>(id.ToString()).mci_name;
		case (int)LIMIT_SHOP_ITEM_TYPE.ITEM:
			return (id == 0) ? "アイテム" : MasterData.Get<MstItem>(id.ToString()).mi_name;
		case (int)LIMIT_SHOP_ITEM_TYPE.GOLD:
			return "ゴールド";
		case (int)LIMIT_SHOP_ITEM_TYPE.PARTY_EXP:
			return "カード経験値";
		}

		return string.Empty;
	}

	/// <summary>
	/// The unit of a category, as the login bonus names it.
	/// </summary>
	public static string GetItemUnit(int category)
	{
		return new MypageSceneContext.BonusInfo { category = category }.GetUnitName();
	}
	#endregion
}
