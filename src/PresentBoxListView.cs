/*
 * Builds and refreshes the scrolling grid of present rows in one of two modes: 0 for unclaimed
 * presents, anything else for received history. Init always adds new rows. Reload reuses existing
 * children by index, creates any extras and destroys the surplus. Both methods install a comparer
 * before Reposition and show the empty message only when the grid ends up with no children.
 */
using System.Collections.Generic;
using UnityEngine;

public class PresentBoxListView : MonoBehaviour
{
	[SerializeField]
	private PresentBoxListColumn columnPrefab;

	[SerializeField]
	private UIScrollView scrollView;

	[SerializeField]
	private UIGrid grid;

	[SerializeField]
	private UILabel message;

	private PresentBoxScene scene;

	/// <summary>
	/// Stored so that Reload rebuilds the same list that Init chose.
	/// </summary>
	private int mode;

	public void Init(PresentBoxScene scene, int mode)
	{
		this.scene = scene;
		this.mode = mode;
		WebAPI.Gen.GetUserPresentBox.GetUserPresentBoxResponse res = scene.Context.getUserPresentBoxResponse;
		List<Transform> list = grid.GetChildList();
		if (mode == 0)
		{
			foreach (string presentId in res.present_list.Keys)
			{
				// With index and count left at zero, GetColumn always instantiates a new row here.
				PresentBoxListColumn column = GetColumn(list);
				column.Init(scene, presentId);
			}
			grid.onCustomSort = SortByLimit;
		}
		else
		{
			foreach (string presentId2 in res.received_present_list.Keys)
			{
				PresentBoxListColumn column2 = GetColumn(list);
				column2.InitHistory(scene, presentId2);
			}
			// Only history mode overwrites the message text; mode 0 keeps whatever text the label
			// already has.
			message.text = "受け取り履歴はありません。";
			grid.onCustomSort = SortByDate;
		}
		message.gameObject.SetActive(grid.GetChildList().Count == 0);
		grid.Reposition();
	}

	public static int SortByLimit(Transform a, Transform b)
	{
		// Comparing b to a gives descending order, so the row expiring latest is placed first.
		// Rows with equal deadlines fall back to ascending id, which keeps their order
		// deterministic.
		int num = PresentBoxListColumn.GetLimit(b).CompareTo(PresentBoxListColumn.GetLimit(a));
		if (num == 0)
		{
			num = PresentBoxListColumn.GetPresentId(a).CompareTo(PresentBoxListColumn.GetPresentId(b));
		}
		return num;
	}

	public static int SortByDate(Transform a, Transform b)
	{
		int num = PresentBoxListColumn.GetDate(b).CompareTo(PresentBoxListColumn.GetDate(a));
		if (num == 0)
		{
			num = PresentBoxListColumn.GetPresentId(a).CompareTo(PresentBoxListColumn.GetPresentId(b));
		}
		return num;
	}

	public void Reload()
	{
		WebAPI.Gen.GetUserPresentBox.GetUserPresentBoxResponse getUserPresentBoxResponse = scene.Context.getUserPresentBoxResponse;
		int num;
		List<Transform> childList = grid.GetChildList();
		int count = childList.Count;
		if (mode == 0)
		{
			num = 0;
			using (Dictionary<string, WebAPI.Gen.GetUserPresentBox.GetUserPresentBoxResponse.PresentList>.KeyCollection.Enumerator enumerator = getUserPresentBoxResponse.present_list.Keys.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					string current = enumerator.Current;
					PresentBoxListColumn column = GetColumn(childList, num, count);
					column.Init(scene, current);
					num++;
				}
			}
			grid.onCustomSort = SortByLimit;
		}
		else
		{
			num = 0;
			using (Dictionary<string, WebAPI.Gen.GetUserPresentBox.GetUserPresentBoxResponse.ReceivedPresentList>.KeyCollection.Enumerator enumerator2 = getUserPresentBoxResponse.received_present_list.Keys.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					string current2 = enumerator2.Current;
					PresentBoxListColumn column2 = GetColumn(childList, num, count);
					column2.InitHistory(scene, current2);
					num++;
				}
			}
			grid.onCustomSort = SortByDate;
		}
		// Walks back from the end to remove rows left over from a longer earlier list. For
		// example, 5 children and 3 keys destroys indices 4 and then 3.
		for (int num3 = count - 1; num3 >= num; num3--)
		{
			Transform transform = childList[num3];
			// Destroy only takes effect at the end of the frame. Detaching the row first keeps it
			// out of Reposition and the child count below.
			transform.parent = null;
			UnityEngine.Object.Destroy(transform.gameObject);
		}
		grid.Reposition();
		scrollView.ResetPosition();
		message.gameObject.SetActive(grid.GetChildList().Count == 0);
	}

	private PresentBoxListColumn GetColumn(List<Transform> list, int index = 0, int count = 0)
	{
		// With 2 children and 4 keys, indices 0 and 1 are reused and rows 2 and 3 are created from
		// the prefab.
		if (index < count)
		{
			return list[index].GetComponent<PresentBoxListColumn>();
		}
		return NGUITools.AddChild(scrollView.gameObject, columnPrefab.gameObject).GetComponent<PresentBoxListColumn>();
	}
}
