/*
 * Preloads the first page of a ranking (ranks 1 to 100) and its leader-card icons before
 * RankingScene starts. It throws if either the request or the asset load fails.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WebAPI.Gen;

public class RankingSceneContext : ISceneContext
{
	public string id { get; set; }
	public string lastId { get; set; }
    public int type { get; set; }
    public bool fromPVP { get; set; }
	public AssetLoader assets { get; set; }
	public GetRankingInfo.GetRankingInfoResponse getRankingInfoResponse;

	public RankingSceneContext() : base() { this.fromPVP = false; }

	public IEnumerator PreLoad()
	{
		// A null lastId becomes empty before it is sent; RankingScene later sends this same value
		// with every page request.
		if (lastId == null)
		{
			lastId = string.Empty;
		}
		var gen = new WebAPI.Gen.GetRankingInfo(id, 1, 100, lastId);
		gen.Call();
		while (!gen.isDone)
		{
			yield return null;
		}
		if ((object)gen.error != null)
		{
			throw gen.error;
		}
		getRankingInfoResponse = gen.result;

		assets = new AssetLoader();
		assets.Add(RankingScene.GetIconPaths(getRankingInfoResponse).ToArray());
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
}
