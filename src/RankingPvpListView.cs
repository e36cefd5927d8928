using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Vertical PvP ranking list. A press held on a row's card icon for more than THRESHOLD seconds
/// opens that card's details.
/// </summary>
public class RankingPvpListView : MonoBehaviour
{
	private const float THRESHOLD = 0.35f;

	[SerializeField]
	private GameObject ColumnPrefab;

	private RankingPvpScene scene;

	private UIScrollView scrollView;

	private List<RankingPvpListColumn> columns = new List<RankingPvpListColumn>();

	private float columnHeight;

	private float clipSoftnessY;

	private int downIndex = -1;

	private float pressTime;

	public void Init(RankingPvpScene scene)
	{
		this.scene = scene;
		this.scrollView = this.GetComponentInChildren<UIScrollView>();
		this.columnHeight = ColumnPrefab.GetComponent<UIWidget>().height;
		this.clipSoftnessY = this.scrollView.GetComponent<UIPanel>().clipSoftness.y;

		this.Reload();
	}

	public void Reload()
	{
		var res = scene.Context.getPvpRankingDataListResponse;

		// Rows are reused in place; more rows are created when the page is longer.
		int newCount = 0;
		foreach (var v in res.ranking_info.Values)
		{
			RankingPvpListColumn column;
			if (newCount < this.columns.Count)
			{
				column = this.columns[newCount];
			}
			else
			{
				column = NGUITools.AddChild(scrollView.gameObject, ColumnPrefab).GetComponent<RankingPvpListColumn>();
				this.columns.Add(column);
			}
			column.Init(scene, v);
			++newCount;
		}

		// 余ってるやつを消す
		for (int i = this.columns.Count - 1; i >= newCount; --i)
		{
			var t = this.columns[i].transform;
			t.parent = null;
			this.columns.RemoveAt(i);
			Destroy(t.gameObject);
		}

		// レイアウトが崩れるのであえて非表示にして再表示
		this.scrollView.gameObject.SetActive(false);
		this.Reposition();
		this.scrollView.gameObject.SetActive(true);
	}

	private void Reposition()
	{
		// Rows are laid out top to bottom in index order, starting below the clip softness.
		this.columns.Sort((a, b) => a.index.CompareTo(b.index));

		float y = -this.clipSoftnessY;

		for (int i = 0; i < this.columns.Count; ++i)
		{
			y -= this.columnHeight / 2f;
			var p = this.columns[i].transform.localPosition;
			p.y = y;
			this.columns[i].transform.localPosition = p;
			y -= this.columnHeight / 2f;
		}

		// Back to the top; the panel's clip offset follows the moved transform.
		var sp = this.scrollView.transform.localPosition;
		sp.y = 0;
		this.scrollView.transform.localPosition = sp;
		this.scrollView.GetComponent<UIPanel>().clipOffset = -this.scrollView.transform.localPosition;
	}

	private void Update()
	{
		if (downIndex < 0) return;

		// Fires once per press, because downIndex is cleared; dragging or releasing before the
		// threshold cancels it.
		if (RealTime.time - pressTime > THRESHOLD)
		{
			this.columns[downIndex].OnClick();

			downIndex = -1;
		}
	}

	private void OnPress(bool isDown)
	{
		if (isDown)
		{
			// 押し始めた
			downIndex = GetPressColumnIndex(UICamera.lastHit.point);
			pressTime = RealTime.time;
		}
		else
		{
			downIndex = -1;
		}
	}

	private void OnDrag()
	{
		// ドラッグが始まったら長押しはキャンセル
		downIndex = -1;
	}

	/// <summary>
	/// The row whose band holds the pressed point, if the point is on its card icon; otherwise -1.
	/// </summary>
	private int GetPressColumnIndex(Vector3 point)
	{
		for (int i = 0; i < this.columns.Count; ++i)
		{
			var local = this.columns[i].transform.InverseTransformPoint(point);
			if (Mathf.Abs(local.y) <= this.columnHeight / 2f)
			{
				return this.columns[i].ContainsIcon(local.x) ? i : -1;
			}
		}
		return -1;
	}
}
