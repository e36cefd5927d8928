using System.Collections;
using System.Collections.Generic;

using Data.Player;
using Quest;
using UniLinq;

using WebAPI;
using WebAPI.Gen;
using UnityEngine;

/// <summary>
/// クエスト選択で画面を表示するのに必要なもの
/// </summary>
public class QuestSceneContext : ISceneContext
{
	/// <summary> 最初に表示されるエリアID </summary>
	public int FirstViewAreaID;

	/// <summary> ヴァンパイアコール受理可能か </summary>
	public bool IsEnableVampireCall;

	/// <summary>
	/// 表示上部のクエストバナーに必要な情報
	/// </summary>
	public class DirectionData
	{
		/// <summary> エリア名 </summary>
		public string AreaName;
		/// <summary> 説明文 </summary>
		public string Description;
		/// <summary> 難易度 </summary>
		public int Difficulty;
		/// <summary> エリアマネージャーID </summary>
		public int  AreaManagerID;
		/// <summary> 新規に開放されたエリアか </summary>
		public bool NewArea;
		/// <summary>
		/// 防衛エリア状態を示す
		/// 0-不明
		/// 1-ディレクション再生前
		/// 2-ディレクション再生後
		/// </summary>
		public int DefenseStatus;
		/// <summary> ディレクション対象の防衛エリアID </summary>
		public int DefenseAreaID;
	}

	/// <summary> 表示上部のディレクションに必要な情報 </summary>
	public DirectionData Direction = new DirectionData();

	/// <summary> 表示するエリア情報リスト </summary>
	public List<AbstractAreaData> AreaDataList;

	/// <summary> プリロードするアセットのアドレスリスト </summary>
	public Dictionary<string, Object> Assets;

	/// <summary> クエスト画面で表示するパーティ </summary>
	public Party Party;

	/// <summary> 使用アイテム </summary>
	public Item DopingItem;

	/// <summary> ディフェンスアイテム </summary>
	public Item DefenseItem;

	/// <summary>
	/// 生成
	/// </summary>
	public QuestSceneContext() { }

	/// <summary>
	/// Opens the quest screen scrolled to the given area; Direction keeps its default empty values.
	/// </summary>
	public QuestSceneContext(int areaID)
	{
		FirstViewAreaID = areaID;
	}

	/// <summary>
	/// Fills only the top banner direction; FirstViewAreaID stays 0 with this constructor.
	/// </summary>
	public QuestSceneContext(string areaName, string description, int difficulty, int areaManagerId)
	{
		Direction.AreaName = areaName;
		Direction.Description = description;
		Direction.Difficulty = difficulty;
		Direction.AreaManagerID = areaManagerId;
	}

	/// <summary>
	/// プリロード
	/// </summary>
	public IEnumerator PreLoad()
	{
		// エリア情報取得
		var api = new GetUserAreaList();
		api.Call();
		while (!api.isDone) yield return null;

		// A WebAPIException always aborts the preload, while any other error aborts only when
		// SceneLoader says it should go to the error screen; otherwise the code reads api.result
		// as usual.
		if (api.error != null)
		{
			// Exact type check, so a subclass of WebAPIException falls through to the second
			// branch.
			if (api.error.GetType() == typeof(WebAPIException)) {
				var e = api.error as WebAPIException;
				e.CommonError();
				yield break;
			} else if (SceneLoader.shouldTransitionToError(api.error)) {
				api.error.CommonError();
				yield break;
			}
		}

		// 画面上部のディレクション情報
		SetDirectionFromAPI(api);
		// 表示エリアリストを作成
		AreaDataList = MakeAreaDataListFromAPI(api);

		// プリロードアセットリスト作成: the confirm panel shows every party's members and the two items

		// Frees assets from the previous scene before the new set is loaded.
		Resources.UnloadUnusedAssets();
		const string bgCommonPath = "novel/Resources/background/@common/bg_common";
		const string paperPath = "3d/effect/prefab/ui/set_ef_ui_paper/prefab/off/set_ef_ui_paper_off";
		// A HashSet drops duplicates, so an icon path shared by several party members or a
		// background shared by several areas is added to the loader only once.
		var paths = new HashSet<string>(new string[]{
				paperPath,
			}
			.Concat(PlayerData.Party.Values.SelectMany(x => x.GetMembers())
					.Where(x => x != null)
					.Select(x => x.GetInfo().GetIconPath())
					.ToList()
					.Distinct())
			.Concat(new string[]{
					QuestConst.GetDopingItem().GetIconPath(),
					QuestConst.GetDefenseItem().GetIconPath(),
				})
			.Concat(AreaDataList
					.Select(x => x.GetBgPath())
					.ToList()
					.Distinct())
			.Concat(new string[]{
					bgCommonPath,
				}));

		// 使用アイテム: a zero-count entry when none is owned, so the battle can take one off
		if (!PlayerData.Item.ContainsKey(QuestConst.DopingItemID)) PlayerData.Item[QuestConst.DopingItemID] = new Item() { Id = QuestConst.DopingItemID, Count = 0 };
		if (!PlayerData.Item.ContainsKey(QuestConst.DefenseItemID)) PlayerData.Item[QuestConst.DefenseItemID] = new Item() { Id = QuestConst.DefenseItemID, Count = 0 };
		DopingItem = PlayerData.Item[QuestConst.DopingItemID];
		DefenseItem = PlayerData.Item[QuestConst.DefenseItemID];

		// プリロード処理
		using (var loader = new AssetLoader()) {
			foreach (var path in paths) {
				loader.Add<Object>(path);
				Debug.Log("[PRELOAD]: " + path);
			}
			// Nothing to load: Assets stays null, so callers must handle a null dictionary.
			if (loader.assetNum == 0) {
				yield break;
			}else{
			loader.StartLoad();

			while (true) {
				// A loader error ends the preload through CommonError; otherwise it waits until
				// isDone.
				if (loader.GetError(null) != null) {
					loader.GetError(null).CommonError();
				}

				if (loader.isDone) {
					// Keyed by the same paths as were added, so a lookup for any preloaded path
					// always finds an entry.
					Assets = paths
						.ToDictionary(x => x, x => loader.Get(x));
					yield break;
				}
				yield return null;
			}
		  }
		}
	}

	/// <summary>
	/// APIで取得したデータからディレクションデータを作成
	/// </summary>
	private void SetDirectionFromAPI(GetUserAreaList api)
	{
		// The server sends this as a 0/1 integer flag.
		Direction.NewArea = api.result.new_area_flg == 1;

		// Without defense_status, DefenseStatus and DefenseAreaID keep their earlier values, 0 by
		// default.
		if (api.result.defense_status != null) {
			Direction.DefenseStatus = api.result.defense_status.direction_status;
			Direction.DefenseAreaID = api.result.defense_status.direction_area_id;
		}
		IsEnableVampireCall = api.result.vampire_call_flg != 0;
	}

	/// <summary>
	/// APIで取得したデータから画面上部に表示するエリアデータリストを作成
	/// </summary>
	private List<AbstractAreaData> MakeAreaDataListFromAPI(GetUserAreaList api)
	{
		var result = new List<AbstractAreaData>();
		// Keys are world IDs as strings; int.Parse throws on a non-numeric key.
		foreach (var pair in api.result.user_area_list) {
			var worldID = int.Parse(pair.Key);
			var userAreaList = pair.Value;
			// Inner key "1" holds story areas and "2" event areas; story areas are added first in
			// each world.
			if (userAreaList.Keys.Contains("1") && userAreaList["1"].Count > 0) {
				var areas = userAreaList["1"].Select(x =>
					AreaData.FromAPIResponse(worldID, AreaCategory.Story, int.Parse(x.Key), x.Value)
				);
				result.AddRange(areas.Cast<AbstractAreaData>());
			}
			if (userAreaList.Keys.Contains("2") && userAreaList["2"].Count > 0) {
				var areas = userAreaList["2"].Select(x =>
					AreaData.FromAPIResponse(worldID, AreaCategory.Event, int.Parse(x.Key), x.Value)
				);
				result.AddRange(areas.Cast<AbstractAreaData>());
			}
		}
		// Defense areas always come after all story and event areas in the list. Each world entry
		// carries its own defense_area beside the keyed groups.
		foreach (var userAreaList in api.result.user_area_list.Values) {
			if (userAreaList.defense_area != null && userAreaList.defense_area.Count > 0) {
				var defenseAreaDataents = userAreaList.defense_area.Select(x =>
					DefenseAreaData.FromAPIResponse(int.Parse(x.Key), x.Value));
				result.AddRange(defenseAreaDataents.Cast<AbstractAreaData>());
			}
		}
		return result;
	}
}
