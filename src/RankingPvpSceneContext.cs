using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WebAPI.Gen;

public class RankingPvpSceneContext : ISceneContext
{
	/// <summary>
	/// pvp_id of the event, as a string.
	/// </summary>
	public string id { get; set; }
	/// <summary>
	/// "nowpvp" for the event that is running, empty for a past one.
	/// </summary>
	public string lastId { get; set; }
	public bool fromPVP { get; set; }
	public AssetLoader assets { get; set; }
	public GetPvpRankingData.GetPvpRankingDataResponse getPvpRankingDataResponse;
	public GetPvpRankingDataList.GetPvpRankingDataListResponse getPvpRankingDataListResponse;

	/// <summary>
	/// Keys of the active leagues, in league order; the league selector's buttons follow it.
	/// </summary>
	public List<string> leagueKeys;
	/// <summary>
	/// The shown league, as an index into leagueKeys.
	/// </summary>
	public int leagueIndex;
	/// <summary>
	/// Zero-based index of the first shown entry.
	/// </summary>
	public int offset;

	public RankingPvpSceneContext() : base() { this.fromPVP = false; }

	public IEnumerator PreLoad()
	{
		var gen = new GetPvpRankingData(int.Parse(id));
		gen.Call();
		while (!gen.isDone)
		{
			yield return null;
		}
		if ((object)gen.error != null)
		{
			throw gen.error;
		}
		getPvpRankingDataResponse = gen.result;

		// Keys are league numbers as strings, sorted numerically as the reward dialog's tabs are.
		var leagueList = getPvpRankingDataResponse.league_list;
		leagueKeys = leagueList.Keys
			.OrderBy(x => int.Parse(x))
			.Where(x => leagueList[x].active == 1)
			.ToList();

		// The player's own league is shown first; without one, the first league is.
		int ownLeague = leagueKeys.FindIndex(x => leagueList[x].affiliation == 1);
		yield return LoadRankingList(Mathf.Max(0, ownLeague), 0);
	}

	/// <summary>
	/// Fetches RankingPvpScene.RANKING_LIST_MAX entries of a league from offset, and the icons of
	/// their leader cards. The shown league and offset change only when both succeed; an error is
	/// thrown.
	/// </summary>
	public IEnumerator LoadRankingList(int leagueIndex, int offset)
	{
		var gen = new GetPvpRankingDataList(int.Parse(id), int.Parse(leagueKeys[leagueIndex]), offset, RankingPvpScene.RANKING_LIST_MAX);
		gen.Call();
		while (!gen.isDone)
		{
			yield return null;
		}
		if ((object)gen.error != null)
		{
			throw gen.error;
		}

		var loader = new AssetLoader();
		loader.Add(GetIconPaths(gen.result).ToArray());
		loader.Load();
		while (!loader.isDone)
		{
			yield return null;
		}
		if ((object)loader.error != null)
		{
			loader.Dispose();
			throw loader.error;
		}

		// The previous page's icons are released only once the new page is ready.
		if (assets != null)
		{
			assets.Dispose();
		}
		assets = loader;
		getPvpRankingDataListResponse = gen.result;
		this.leagueIndex = leagueIndex;
		this.offset = offset;
	}

	static List<string> GetIconPaths(GetPvpRankingDataList.GetPvpRankingDataListResponse response)
	{
		// A leader card used by many players is loaded a single time.
		var idSet = new HashSet<int>();
		foreach (var rankingInfo in response.ranking_info.Values)
		{
			idSet.Add(rankingInfo.leader_card_id);
		}
		var pathList = new List<string>();
		foreach (int id in idSet)
		{
			pathList.Add(MasterData.Get<Data.Gen.MstCardInfo>(id.ToString()).GetIconPath());
		}
		return pathList;
	}
}
