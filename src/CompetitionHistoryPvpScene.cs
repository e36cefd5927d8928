/*
 * Shows the player's PvP battle history as a scrolling list of banners. Init swaps the normal
 * header for the lobby header, fetches the history, creates one banner per entry from a template,
 * preloads every leader card icon, then hands each banner its entry and texture. Dispose restores
 * the normal header. Back, from either the common back button or OnTapBack, returns to the PvP
 * lobby.
 */
using System.Collections;
using System.Linq;
using UniRx;
using UnityEngine;

public class CompetitionHistoryPvpSceneContext : ISceneContext
{
	public IEnumerator PreLoad()
	{
		yield break;
	}
}

public class CompetitionHistoryPvpScene : MonoBehaviour, IScene<CompetitionHistoryPvpSceneContext>
{
	#region プレハブ、ゲームオブジェクト
	/// <summary>バナーリストをスクロールビュー表示</summary>
	[SerializeField]
	QuestScrollView ScrollView;
	/// <summary>各バナーのプレハブ</summary>
	[SerializeField]
	GameObject BannerPrefab;
	#endregion

	#region 小物
	/// <summary>スクロールビューに乗せるバナーが何個を超えたら抵抗、バウンス、センターオントランスフォームを使うのか</summary>
	[SerializeField]
	int ScrollNumber = 4;
	#endregion

	/// <summary>シーンに使われたコンテキスト</summary>
	CompetitionHistoryPvpSceneContext mContext;

	public CompetitionHistoryPvpSceneContext context
	{
		get
		{
			return mContext;
		}
	}

	public void SetContext(CompetitionHistoryPvpSceneContext context)
	{
		mContext = context;
	}

	public IEnumerator Init()
	{
		CommonUI.Instance.Header.gameObject.SetActive(false);
		CommonUI.Instance.HeaderLobby.gameObject.SetActive(true);
		// バトルヒストリーリスト
		WebAPI.Gen.GetPvpBattleHistory GetPvpBattleHistory = new WebAPI.Gen.GetPvpBattleHistory();
		GetPvpBattleHistory.Call();
		while (!GetPvpBattleHistory.isDone)
		{
			yield return null;
		}
		var response = GetPvpBattleHistory.result;
		if (GetPvpBattleHistory.error is WebAPI.WebAPIException)
		{
			switch (((WebAPI.WebAPIException)GetPvpBattleHistory.error).ErrorCode)
			{
				// This error code means there is no history to show: the template is hidden and
				// the scene stays empty. Any other error is rethrown below.
				case 100022:
					BannerPrefab.SetActive(false);
					yield break;
			}
		}
		if (GetPvpBattleHistory.error != null)
		{
			throw GetPvpBattleHistory.error;
		}
		var banners = ScrollView.Create(BannerPrefab, response.battle_history_list.Count);
		var scrollView = ScrollView.GetComponent<UIScrollView>();
		// Scrolling is enabled only when there are at least ScrollNumber banners: with the default
		// of 4, three banners stay fixed and four can scroll.
		scrollView.enabled = banners.Length >= ScrollNumber;
		BannerPrefab.SetActive(false);

		using (var assetLoader = new AssetLoader())
		{
			// The first pass only registers each leader icon path so that all icons load in one
			// batch. The second pass, after loading finishes, looks each texture up by the same
			// path.
			foreach (var list in response.battle_history_list)
			{
				var info = MasterData.Get<Data.Gen.MstCardInfo>(list.Value.leader_info.card_id.ToString());
				assetLoader.Add(info.GetIconPath());
			}
			assetLoader.Load();
			while (!assetLoader.isDone)
			{
				yield return null;
			}
			int index = 0;
			foreach (var list in response.battle_history_list)
			{
				// Banners pair with entries by position: both loops enumerate the same unchanged
				// collection, so the nth entry goes to the nth banner.
				var banner = banners[index].GetComponent<CompetitionHistoryBanner>();
				var info = MasterData.Get<Data.Gen.MstCardInfo>(list.Value.leader_info.card_id.ToString());
				var tex = assetLoader.Get(info.GetIconPath()) as UnityEngine.Texture;
				banner.Init(list.Value, tex);
				index++;
			}
		}
		CommonUI.BackButton.AddCallback(() =>
		{
			SoundManager.Play(SoundID.SE_0003);
			SceneManager.ChangeScene<LobbyPvpSceneContext>("LobbyPvpScene", new LobbyPvpSceneContext(), false);
		}, true);
		yield break;
	}

	public IEnumerator Unload()
	{
		yield break;
	}

	public IEnumerator Dispose()
	{
		CommonUI.Instance.Header.gameObject.SetActive(true);
		CommonUI.Instance.HeaderLobby.gameObject.SetActive(false);
		yield break;
	}

	public void OnTapBack()
	{
		SoundManager.Play(SoundID.SE_0003);
		SceneManager.ChangeScene<LobbyPvpSceneContext>("LobbyPvpScene", new LobbyPvpSceneContext(), false);
	}
}
