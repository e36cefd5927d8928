/*
 * Grade screen: it shows the player's grade, points, and the distance to the next and previous
 * thresholds above a list of all grades. On first visit it also starts a tutorial slideshow. The
 * static helpers read grade master rows and are shared with GradeListColumn.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using Data;
using WebAPI;
using UniRx;

public class GradeScene : MonoBehaviour, IScene {
	[SerializeField]
	UISprite rankIcon;

	[SerializeField]
	UILabel gradeLabel;

	[SerializeField]
	UILabel pointLabel;

	[SerializeField]
	UILabel nextLabel;

	[SerializeField]
	UILabel prevLabel;

	[SerializeField]
	GradeListView listView;

	public IEnumerator Init() {
		SetPlayerInfo();

		listView.Init();

		if (!TutorialController.IsFinished (TutorialFlag.SlideshowGrade)) {
			// Runs without holding up Init; the finish flag is sent only after the slideshow
			// completes, and errors go to the scene manager.
			TutorialController.ShowSlideShow ("54-1", 3).SelectMany (_ =>
				TutorialController.SendFinishFlag (TutorialFlag.SlideshowGrade)
		                                                         ).Subscribe (_ => {
			}, ex => SceneManager.ErrorHandler (ex));
		}

		CommonUI.BackButton.AddCallback (OnTapBack, true);

		yield break;
	}

	public IEnumerator Unload() {
		yield break;
	}

	public IEnumerator Dispose() {
		yield break;
	}

	public void OnTapBack() {
		SoundManager.Play(SoundID.SE_0003, false, 2);

		SceneManager.ChangeScene ("RecordMenuScene");
	}

	private void SetPlayerInfo() {
		var grade = PlayerData.Status.Grade;
		var gradePoint = PlayerData.Status.GradePoint;
		var master = MasterData.Get<Data.Gen.MstGrade>(grade.ToString());

		rankIcon.spriteName = string.Format("rank_icon_{0}", grade);
		gradeLabel.text = master != null ? master.mgr_name : string.Empty;
		pointLabel.text = gradePoint.ToString();

		var nextGradePoint = GetNextGradePoint (grade);
		var prevGradePoint = GetPrevGradePoint (grade);
		// Example: grade 3 needs 100 points, the player has 130 and the next grade needs 200, so
		// next shows 70 and prev shows 130 - 99 = 31; a -1 result leaves the label empty.
		nextLabel.text = nextGradePoint >= 0 ? (nextGradePoint - gradePoint).ToString() : string.Empty;
		prevLabel.text = prevGradePoint >= 0 ? (gradePoint - prevGradePoint).ToString() : string.Empty;
	}

	public static int GetNextGradePoint(int grade) {

		var tmp = MasterData.Get<Data.Gen.MstSettingParams>("PLAYER_LIMIT_GRADE_ID").sp_value;

		// Picks the lowest grade id above the current one that is still within the cap, so the top
		// allowed grade gets -1.
		var ret = MasterData.All<Data.Gen.MstGrade> ()
			.OrderBy(v => v.mgr_id)
			.FirstOrDefault(v => v.mgr_id > grade && !(v.mgr_id > int.Parse(tmp)));

		if (ret == null) {
			return -1;
		}
		return (int)ret.mgr_point;
	}
	
	public static int GetPrevGradePoint(int grade) {
		var prevMaster = MasterData.Get<Data.Gen.MstGrade>(grade.ToString());
		if (prevMaster == null) {
			return -1;
		}
		// One below the current grade's threshold, so a player exactly on the threshold shows 1 in
		// the previous label.
		return (int)prevMaster.mgr_point - 1;
	}

	public static string GetGradeBonusName(uint type, uint param) {
		const int EventRare = 1;
		const int BattleCost = 4;
		switch (type) {
		case EventRare:
			// Param is in hundredths, e.g. 150 shows as 1.5; the bracket codes are NGUI colour
			// markup around the number.
			var rate = param / 100f;
			return "イベントレアドロップ率[FFFF62]" + rate + "[-]倍";
		case BattleCost:
			// A zero cost bonus shows nothing; types other than 1 and 4 also give an empty string.
			if (param > 0) {
				return "部隊コスト[FFFF62]" + param + "[-]アップ";
			}
			else {
				return string.Empty;
			}
		}
		return string.Empty;
	}

	GameObject IScene.gameObject { get { return this.gameObject; } }
}
