/*
 * Before RankingSelectScene starts, fetches the ranking list, records the current time and
 * preloads every banner texture the list will show. It throws on a request error or an asset
 * error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WebAPI.Gen;

public class RankingSelectSceneContext : ISceneContext
{
	public bool fromPVP { get; set; }
	public AssetLoader assets { get; set; }
	public GetRankingList.GetRankingListResponse getRankingListResponse;
	public DateTime currentTime;

	public RankingSelectSceneContext() : base() { this.fromPVP = false; }

	public IEnumerator PreLoad()
	{
		var gen = new GetRankingList();
		gen.Call();
		while (!gen.isDone)
		{
			yield return null;
		}
		if ((object)gen.error != null)
		{
			throw gen.error;
		}
		getRankingListResponse = gen.result;
		// currentTime is set before GetBannerPaths and kept for the banners. PreLoad and
		// RankingSelectBanner.Init therefore make the before/started choice against one instant
		// and produce the same asset key.
		currentTime = WebAPI.Time.Now;

		assets = new AssetLoader();
		assets.Add(GetBannerPaths(getRankingListResponse).ToArray());
		assets.Load();
		while (!assets.isDone)
		{
			yield return null;
		}
		if ((object)assets.error != null)
		{
			throw assets.error;
		}
	}

	List<string> GetBannerPaths(GetRankingList.GetRankingListResponse response)
	{
		// A set drops duplicate paths when rankings share a banner image in the same state.
		// Current items use the started check, and past ones always use the "_after" variant.
		var pathSet = new HashSet<string>();
		foreach (string key in response.now_ranking_list.Keys)
		{
			var node = response.now_ranking_list[key];
			pathSet.Add(RankingSelectScene.GetBannerFullPath(node.banner_img, node.start_date <= currentTime));
		}
		foreach (string key in response.last_ranking_list.Keys)
		{
			var node = response.last_ranking_list[key];
			pathSet.Add(RankingSelectScene.GetBannerFullPath(node.banner_img, true, true));
		}
		if (response.now_ranking_list.pvp != null)
		{
			var pvp = response.now_ranking_list.pvp;
			pathSet.Add(RankingSelectScene.GetBannerFullPath(pvp.banner_img, pvp.start_date <= currentTime));
		}
		if (response.last_ranking_list.pvp != null)
		{
			var pvp = response.last_ranking_list.pvp;
			pathSet.Add(RankingSelectScene.GetBannerFullPath(pvp.banner_img, true, true));
		}
		return new List<string>(pathSet);
	}
}
