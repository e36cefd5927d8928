/*
 * Builds one row per grade up to the PLAYER_LIMIT_GRADE_ID cap and lets the UIGrid order the rows
 * by grade id, highest first.
 */
using UnityEngine;

public class GradeListView : MonoBehaviour {
	[SerializeField] GameObject ColumnPrefab;
	
	UIScrollView view;
	UIGrid grid;

	public void Init() {
		view = GetComponentInChildren<UIScrollView>();
		grid = view.GetComponent<UIGrid>();

		grid.onCustomSort = SortById;

		var tmp = MasterData.Get<Data.Gen.MstSettingParams>("PLAYER_LIMIT_GRADE_ID").sp_value;

		foreach (var v in MasterData.All<Data.Gen.MstGrade>()) {
			// Rows with an id above the setting are skipped; the setting must parse as an int.
			if (v.mgr_id > int.Parse (tmp)) {
				continue;
			}
			var col = NGUITools.AddChild(view.gameObject, ColumnPrefab.gameObject).GetComponent<GradeListColumn>();
			col.Init(v);
		}
		grid.Reposition();
	}

	public static int SortById(Transform a, Transform b) {
		// Reversed operands sort rows in descending order: a = 3 and b = 5 give 2, so grade 5
		// comes before grade 3.
		return (int)(GradeListColumn.GetId(b) - GradeListColumn.GetId(a));
	}
}
