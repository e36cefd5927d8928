/*
 * Works like Header, except that AP comes from the caller-set AP and RecoveryTime properties and
 * the PvP master settings, not from PlayerData.Status. Each frame the AP count is derived from the
 * time left until full recovery, and the label, bar and countdown follow it. Other values use the
 * same watcher pattern: Awake registers per-value callbacks into onUpdate, and Update calls them.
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
public class HeaderLobby : MonoBehaviour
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

	/// <summary>PvP時に渡す値 AP現在値</summary>
	public int AP { get; set; }
	/// <summary>PvP時に渡す値 AP回復時刻</summary>
	public DateTime RecoveryTime { get; set; }

	/// <summary>
	/// Built in Awake and called each frame by Update.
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
		// Redraws when either level or exp changes; a missing next-level row empties the bar.
		RegisterUpdateLabel(() => new { level = PlayerData.Status.Level, exp = PlayerData.Status.Exp }, pair => {
			if (pair.level == 0) {
				return;
			}
			var currentPlayerLevel = MasterData.Get<MstPlayerLevel>(pair.level.ToString());
			var nextPlayerLevel = MasterData.Get<MstPlayerLevel>((pair.level + 1).ToString());
			if (currentPlayerLevel == null || nextPlayerLevel == null) {
				ExpBar.fillAmount = 0;
			}
			else {
				ExpBar.fillAmount = (pair.exp - currentPlayerLevel.mpl_exp) / (float)(nextPlayerLevel.mpl_exp - currentPlayerLevel.mpl_exp);
			}
		});

		RegisterUpdateLabel<int>(() => PlayerData.Status.Grade, grade => {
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

		onUpdate += () => {
			// Settings are read and parsed every frame; a missing row gives 0 for the maximum or
			// the interval.
			var mstMaxAp = MasterData.Get<MstPvPSettingParam>("PVP_MAX_BATTLE_AP");
			var maxAp = mstMaxAp != null ? int.Parse(mstMaxAp.mpsp_value) : 0;
			var mstApInterval = MasterData.Get<MstPvPSettingParam>("PVP_BATTLE_AP_RECOVERY_INTERVAL");
			var prevInterval = mstApInterval != null ? int.Parse(mstApInterval.mpsp_value) : 0;
			var remainingTime = RecoveryTime - WebAPI.Time.Now;
			var nowAp = 0;
			// An AP above the maximum is shown as given and tinted.
			if (AP > maxAp) { //回復中に同じ人とマッチング場合
				nowAp = AP;
			}
			else if (remainingTime.TotalSeconds < 1) {
				nowAp = maxAp;
			}
			else if (prevInterval != 0) {
				// Each started interval still remaining is one missing AP. With max 5, interval
				// 600 and 1250 s left, ceil(1250 / 600) = 3, so 2 is shown.
				nowAp = maxAp - Mathf.CeilToInt(Mathf.Floor((float)remainingTime.TotalSeconds) / prevInterval);
			}
			else {
				// With no interval setting, the given AP is shown as it is.
				nowAp = AP;
			}

			APLabel.text = (nowAp > maxAp) ? string.Format("[fff948]{0}[-]/{1}", nowAp, maxAp) : string.Format("{0}/{1}", nowAp, maxAp);
			var progress = 0f;
			if (maxAp != 0) {
				progress = Mathf.Clamp((float)nowAp / maxAp, 0, 1);
			}
			APBar.fillAmount = progress;

			// The countdown is hidden at full AP.
			if (nowAp >= maxAp) {
				if (RecoverAPLabel.gameObject.activeSelf) {
					RecoverAPLabel.gameObject.SetActive(false);
				}
			}
			else {
				if (!RecoverAPLabel.gameObject.activeSelf) {
					RecoverAPLabel.gameObject.SetActive(true);
				}
				var sec = (int)remainingTime.TotalSeconds;
				if (prevInterval != 0) {
					// Seconds until the next single AP, from 1 to interval. With 1250 s left and
					// interval 600, floor(1249) % 600 + 1 = 50, shown as "あと00:50". Without an
					// interval, the total remaining seconds are shown.
					sec = Mathf.FloorToInt((float)remainingTime.TotalSeconds - 1) % prevInterval + 1;
				}
				RecoverAPLabel.text = string.Format("あと{0:00}:{1:00}", Mathf.FloorToInt(sec / 60f), (sec % 60));
			}
		};
	}

	void RegisterUpdateLabel<T>(Func<T> getProp, Action<T> applier)
	{
		// The first value is applied immediately; after that, a change by Equals, or a change to
		// or from null, calls applier.
		var last = getProp();
		applier(last);
		onUpdate += () => {
			var prop = getProp();
			if (prop == null && last == null) {
				return;
			}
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
