/*
 * Updates the common header each frame from PlayerData.Status and master data: name, level,
 * experience bar, grade, currency counts, AP with its bar, and the time to the next AP recovery.
 * Awake registers one watcher per value into the shared onUpdate delegate, and Update runs them
 * all. Each watcher redraws only when its value has changed.
 */
using UnityEngine;
using System;
using Data;
using Data.Gen;

/// <summary>
/// Header
///
/// 共通ヘッダのロジック
/// </summary>
public class Header : MonoBehaviour
{
	/// <summary>プレイヤー名表示ラベル</summary>
	public UILabel NameLabel;
	/// <summary>Level表示用ラベル</summary>
	public UILabel LevelLabel;
	/// <summary>称号表示ラベル</summary>
	public UILabel GradeLabel;
	public UILabel GradeEffectLabel;
	/// <summary>所持石数表示ラベル</summary>
	public UILabel StonesLabel;
	/// <summary>所有ゴールド表示ラベル</summary>
	public UILabel GoldLabel;
	/// <summary>所有友情メダル表示ラベル</summary>
	public UILabel MedalLabel;
	/// <summary>スタミナ数表示ラベル</summary>
	public UILabel APLabel;
	/// <summary>スタミナ回復時間表示ラベル</summary>
	public UILabel RecoverAPLabel;
	/// <summary>スタミナ数表示用バー</summary>
	public UISprite APBar;
	/// <summary>経験値バー</summary>
	public UISprite ExpBar;
	/// <summary>称号ランク</summary>
	public UISprite RankIcon;

	/// <summary>
	/// Multicast delegate built in Awake and called once per frame from Update.
	/// </summary>
	private Action onUpdate;

	/// <summary>
	/// Awake
	///
	/// アプリケーション開始時に呼ばれる
	/// </summary>
	void Awake ()
	{
		RegisterUpdateLabel<string>(() => PlayerData.Status.Name, name => NameLabel.text = name);
		RegisterUpdateLabel<int>(() => PlayerData.Status.Level, level => LevelLabel.text = level.ToString());
		// Anonymous-type values compare by field, so the bar redraws when either level or exp
		// changes. Example: a current-level threshold of 100, a next of 250 and exp 175 give (175
		// - 100) / 150 = 0.5.
		RegisterUpdateLabel(() => new { level = PlayerData.Status.Level, exp = PlayerData.Status.Exp }, pair => {
			if (pair.level == 0) {
				return;
			}
			var currentPlayerLevel = MasterData.Get<MstPlayerLevel>(pair.level.ToString());
			var nextPlayerLevel = MasterData.Get<MstPlayerLevel>((pair.level + 1).ToString());
			// At a level with no next row, the bar is empty.
			if (currentPlayerLevel == null || nextPlayerLevel == null) {
				ExpBar.fillAmount = 0;
			}
			else {
				ExpBar.fillAmount = (pair.exp - currentPlayerLevel.mpl_exp) / (float)(nextPlayerLevel.mpl_exp - currentPlayerLevel.mpl_exp);
			}
		});

		RegisterUpdateLabel<int>(() => PlayerData.Status.Grade, grade => {
			// Grade 0 leaves the label, icon and effect as they were.
			if (grade == 0) {
				return;
			}
			var mstGrade = MasterData.Get<MstGrade>(grade.ToString());
			GradeLabel.text = (mstGrade != null) ? mstGrade.mgr_name : string.Empty;
			RankIcon.spriteName = string.Format("rank_icon_{0}", grade);

			if (mstGrade != null && mstGrade.mgr_bonus_param1 > 100) {
				GradeEffectLabel.gameObject.SetActive(true);
			}
			else {
				GradeEffectLabel.gameObject.SetActive(false);
			}
		});
		RegisterUpdateLabel<int>(() => PlayerData.Status.Stones, stones => StonesLabel.text = stones.ToString());
		RegisterUpdateLabel<int>(() => PlayerData.Status.Gold, gold => GoldLabel.text = gold.ToString());
		RegisterUpdateLabel<int>(() => PlayerData.Status.Medal, medal => MedalLabel.text = medal.ToString());

		RegisterUpdateLabel(
			() => new { AP = PlayerData.Status.MathAP(), MaxAP = PlayerData.Status.MaxAP },
			pair => {
				// AP above the maximum is tinted with the NGUI color tag [fff948]. The bar is
				// clamped to 0..1, and a MaxAP of 0 leaves it empty.
				APLabel.text = (pair.AP > pair.MaxAP) ? string.Format("[fff948]{0}[-]/{1}", pair.AP, pair.MaxAP) : string.Format("{0}/{1}", pair.AP, pair.MaxAP);
				var progress = 0f;
				if( pair.MaxAP != 0 ) {
					progress = (float)pair.AP / pair.MaxAP;
					progress = Mathf.Clamp(progress, 0, 1);
				}
				APBar.fillAmount = progress;
			}
		);

		onUpdate += () => {
			var remainingTime = PlayerData.Status.RecoveryTime - WebAPI.Time.Now;
			// The countdown hides when less than one second remains.
			if (remainingTime.TotalSeconds < 1) {
				if (RecoverAPLabel.gameObject.activeSelf) {
					RecoverAPLabel.gameObject.SetActive(false);
				}
			}
			else {
				if (!RecoverAPLabel.gameObject.activeSelf) {
					RecoverAPLabel.gameObject.SetActive(true);
				}
				var recoveryAP = MasterData.Get<MstSettingParams>("ACTION_POINT_RECOVERY_INTERVAL_TIME");
				// Shows the time until the next single AP, in the range 1 to interval seconds.
				// With an interval of 300 and 450 s remaining, (449 % 300) + 1 = 150, shown as
				// "あと02:30".
				var sec = (Mathf.FloorToInt((float)remainingTime.TotalSeconds) - 1) % int.Parse(recoveryAP.sp_value) + 1;
				RecoverAPLabel.text = string.Format("あと{0:00}:{1:00}", Mathf.FloorToInt(sec / 60), (sec % 60));
			}
		};
	}

	void RegisterUpdateLabel<T>(Func<T> getProp, Action<T> applier)
	{
		// Applies the first value at once, so labels are filled before the first Update.
		var last = getProp();
		applier(last);
		onUpdate += () => {
			var prop = getProp();
			if (prop == null && last == null) {
				return;
			}
			// prop.Equals(last) also covers a null last, since a non-null value never equals null.
			if ((prop == null && last != null) || !prop.Equals(last)) {
				applier(prop);
				last = prop;
			}
		};
	}

	void Update()
	{
		if (onUpdate != null) {
			onUpdate();
		}
	}
}
