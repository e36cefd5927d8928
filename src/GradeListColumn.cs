/*
 * One row in the grade list that shows a grade's icon, name, required points and two bonus texts.
 * It also keeps the grade id so GradeListView can sort rows by it.
 */
using UnityEngine;

public class GradeListColumn : MonoBehaviour {
	[SerializeField] UISprite rankIcon;
	[SerializeField] UILabel gradeLabel;
	[SerializeField] UILabel point;
	[SerializeField] UILabel bonus;
	[SerializeField] UILabel bonus2;

	public uint id;

	public void Init(Data.Gen.MstGrade master) {
		id = master.mgr_id;
		rankIcon.spriteName = string.Format("rank_icon_{0}", master.mgr_id);
		gradeLabel.text = master.mgr_name;
		point.text = master.mgr_point.ToString();
		bonus.text = GradeScene.GetGradeBonusName (master.mgr_bonus_type1, master.mgr_bonus_param1);
		bonus2.text = GradeScene.GetGradeBonusName (master.mgr_bonus_type2, master.mgr_bonus_param2);
	}

	/// <summary>
	/// Sort helper: reads the id from a row's transform; the transform must carry a
	/// GradeListColumn.
	/// </summary>
	public static uint GetId(Transform t) {
		return t.GetComponent<GradeListColumn> ().id;
	}
}
