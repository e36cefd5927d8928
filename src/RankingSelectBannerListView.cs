/*
 * Fills one scroll grid with banners for either current rankings (VIEWMODE_PRESENT) or past ones
 * (any other mode). It adds one banner per keyed ranking, then one for PvP when the response has
 * it, and repositions the grid once all are added. RankingSelectScene runs one instance per mode.
 */
using UnityEngine;
using Data.Gen;
using WebAPI.Gen;

public class RankingSelectBannerListView : MonoBehaviour
{
	[SerializeField] GameObject BannerPrefab;
	UIScrollView mView;
	UIGrid mGrid;

	public void Init(RankingSelectScene scene, int mode)
	{
		mView = GetComponentInChildren<UIScrollView>();
		mGrid = mView.GetComponent<UIGrid>();

		GetRankingList.GetRankingListResponse response = scene.Context.getRankingListResponse;

		if (mode == RankingSelectScene.VIEWMODE_PRESENT)
		{
			GetRankingList.GetRankingListResponse.NowRankingListNode node = null;
			foreach (string key in response.now_ranking_list.Keys)
			{
				RankingSelectBanner banner = GetColumn();
				node = response.now_ranking_list[key];
				banner.Init(scene, key, node);
				// The GameObject name gets the three-digit order: order 7 adds "007" here and
				// "_007" in the result branch.
				banner.name = BannerPrefab.name + string.Format("{0:000}", node.order);
			}

			if (response.now_ranking_list.pvp != null)
			{
				RankingSelectBanner banner = GetColumn();
				banner.Init(scene, response.now_ranking_list.pvp.pvp_name, true, response.now_ranking_list.pvp);
				banner.name = BannerPrefab.name + string.Format("{0:000}", response.now_ranking_list.pvp.order);
			}
		}
		else
		{
			GetRankingList.GetRankingListResponse.LastRankingListNode node = null;
			foreach (string key in response.last_ranking_list.Keys)
			{
				RankingSelectBanner banner = GetColumn();
				node = response.last_ranking_list[key];
				banner.Init(scene, key, node);
				banner.name = BannerPrefab.name + string.Format("_{0:000}", node.order);
			}

			if (response.last_ranking_list.pvp != null)
			{
				RankingSelectBanner banner = GetColumn();
				banner.Init(scene, response.last_ranking_list.pvp.pvp_name, false, response.last_ranking_list.pvp);
				banner.name = BannerPrefab.name + string.Format("_{0:000}", response.last_ranking_list.pvp.order);
			}
		}

		mGrid.Reposition();
	}

	RankingSelectBanner GetColumn(int index = 0, int count = 0)
	{
		// Every call here uses the defaults, so 0 < 0 fails and a new banner is instantiated under
		// the scroll view each time.
		if (index < count)
		{
			return mGrid.GetChildList()[index].GetComponent<RankingSelectBanner>();
		}
		else
		{
			return NGUITools.AddChild(mView.gameObject, BannerPrefab.gameObject).GetComponent<RankingSelectBanner>();
		}
	}
}
