/*
 * Builds the rank-range picker. After a short frame delay it adds one column per thousand
 * participants to a scroll grid, tells each column its starting rank and count, then repositions
 * the grid.
 */
using System;
using UnityEngine;
using UniRx;

public class RankingRankSelectListView : MonoBehaviour
{
	[SerializeField] GameObject ColumnPrefab;
	UIScrollView mView;
	UIGrid mGrid;

	static readonly int OPEN_DIALOG_FRAMES = 6;
	
	public void Init(RankingScene scene)
	{
		Observable.Return(Unit.Default)
			.DelayFrame(OPEN_DIALOG_FRAMES)
			.Subscribe(_ => SetColumns(scene) );
	}

	void SetColumns(RankingScene scene)
	{
		mView = GetComponentInChildren<UIScrollView>();
		mGrid = mView.GetComponent<UIGrid>();

		int numCards = scene.Context.getRankingInfoResponse.join_count;
		// With join_count 2500 this makes three columns starting at 1, 1001 and 2001, with counts
		// 999, 999 and 499. Zero participants make no columns.
		for (int columnId = 0, numColumns = Mathf.CeilToInt((float)numCards / 1000); columnId < numColumns; ++columnId)
		{
			RankingRankSelectListColumn column = NGUITools.AddChild(mView.gameObject, ColumnPrefab.gameObject).GetComponent<RankingRankSelectListColumn>();
			int start = columnId*1000 + 1;
			int count = Mathf.Min(numCards - start, 999);
			column.Init(scene, start, count);
			column.name = ColumnPrefab.name + string.Format("_{0:000000}", start);
		}
		mGrid.Reposition();
	}
}
