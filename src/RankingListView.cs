/*
 * Lays out RankingListColumn rows in a UIScrollView and opens a row's detail after a long press on
 * its icon. Init creates one row per ranking_info entry. Reload reuses existing rows in order,
 * adds rows when the response is longer and destroys the surplus when it is shorter. Reposition
 * stacks rows by index at the prefab's height. OnPress records which row's icon was pressed,
 * OnDrag cancels it, and Update fires OnClick once the press lasts longer than THRESHOLD seconds
 * of RealTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static WebAPI.Gen.GetRankingInfo;
using UnityEngine;

public class RankingListView : MonoBehaviour
{
	private const float THRESHOLD = 0.35f;

	[SerializeField]
	private GameObject ColumnPrefab;

	private RankingScene scene;

	private UIScrollView scrollView;

	private List<RankingListColumn> columns = new List<RankingListColumn>();

	private float columnHeight;

	private float clipSoftnessY;

	private int downIndex = -1;

	private float pressTime;

	public void Init(RankingScene scene)
	{
		this.scene = scene;
		this.scrollView = this.GetComponentInChildren<UIScrollView>();
		// Every row is assumed to have the prefab's height, both for layout and for hit testing.
		this.columnHeight = ColumnPrefab.GetComponent<UIWidget>().height;
		this.clipSoftnessY = this.scrollView.GetComponent<UIPanel>().clipSoftness.y;


		var res = scene.Context.getRankingInfoResponse;

		foreach (var v in res.ranking_info)
		{
            RankingListColumn card = this.GetColumn();

			// カードに座標データ設定
			card.Init(scene, v);
		}

		this.Reposition();
	}

	public void Reload()
	{
		var res = scene.Context.getRankingInfoResponse;

		int newCount = 0;
		// oldCount is read before GetColumn appends rows, so only rows that existed before are
		// reused.
		int oldCount = this.columns.Count;
		foreach (var v in res.ranking_info)
		{
			// 新規挿入か再利用か判定
			var column = GetColumn(newCount, oldCount);

            // カードに座標データ設定
            column.Init(scene, v);

			++newCount;
		}

		// 余ってるやつを消す
		for (int i = oldCount - 1; i >= newCount; --i)
		{
			// The loop runs backwards so the earlier indices stay valid; the row is detached first
			// because Destroy only takes effect at the end of the frame.
			var t = this.columns[i].transform;
			t.parent = null;
			this.columns.Remove(this.columns[i]);
			Destroy(t.gameObject);
		}

		// レイアウトが崩れるのであえて非表示にして再表示
		this.scrollView.gameObject.SetActive(false);
		this.Reposition();
		this.scrollView.gameObject.SetActive(true);
	}


	private void Reposition()
	{
		if (this.columns.Count == 0)
		{
			return;
		}

		// Sorting makes list order equal server order, which GetPressColumnIndex relies on.
		this.columns.Sort((a, b) => a.index.CompareTo(b.index));

		// Row centres start half a row below the clip softness; with height 100 and softness 10
		// they sit at -60, -160, -260 and so on.
		float y = -this.clipSoftnessY;

		for (int i = 0; i < this.columns.Count; ++i)
		{
			y -= this.columnHeight / 2f;
			SetPositionY(this.columns[i].transform, y);
			y -= this.columnHeight / 2f;
		}

		// Scrolls back to the top after every layout.
		SetScrollViewPositionY(scrollView, 0);
	}

	// index番目以降を再利用、ない場合は新規作成する
    private RankingListColumn GetColumn(int index = 0, int count = 0)
	{
		// Init's default arguments (0, 0) always take the create branch.
		if (index < count)
		{
			return this.columns[index].GetComponent<RankingListColumn>();
		}
		else
		{
            var newItem = NGUITools.AddChild(scrollView.gameObject, ColumnPrefab.gameObject).GetComponent<RankingListColumn>();
			this.columns.Add(newItem);
			return newItem;
		}
	}

	private void Update()
	{
		UpdateLongPress();
	}

	private void OnPress(bool isDown)
	{
		var hitPoint = this.transform.InverseTransformPoint(UICamera.lastHit.point);

		if (isDown)
		{
			// 押し始めた
			downIndex = GetPressColumnIndex(hitPoint);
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

	private int GetPressColumnIndex(Vector3 point)
	{
		float top = this.scrollView.transform.localPosition.y - this.clipSoftnessY;
		float posY = top - point.y;
		float posX = this.scrollView.transform.localPosition.x - point.x;
		// Row number is the distance below the top edge divided by row height; with the scroll
		// view at y 250, softness 10, height 100 and a press at y 80, posY is 160 and the row is
		// 1.
		var lineNo = Mathf.FloorToInt(posY / this.columnHeight);

		if (lineNo < 0 || lineNo >= this.columns.Count)
		{
			return -1;
		}

        if (!this.columns[lineNo].ContainsIcon(posX))
		{
			return -1;
		}

		return lineNo;
	}

	private void UpdateLongPress()
	{
		if (downIndex < 0) return;

		float diff = RealTime.time - pressTime;

		if (diff > THRESHOLD)
		{
            // Fires once per press, because downIndex is reset right after.
            this.columns[downIndex].OnClick();

			downIndex = -1;
		}
	}

	private static void SetPositionY(Transform t, float y)
	{
		var p = t.localPosition;
		p.y = y;
		t.localPosition = p;
	}

	private static void SetScrollViewPositionY(UIScrollView sv, float y)
	{
		SetPositionY(sv.transform, y);

		var panel = sv.GetComponent<UIPanel>();

		// The clip offset is set to the negated position so the visible area stays in the same
		// place after the move.
		panel.clipOffset = -sv.transform.localPosition;
	}
}
