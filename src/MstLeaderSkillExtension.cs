/*
 * Extension methods that decode leader skill master records into zero-based ids and scaled
 * parameters, and rank a skill's first effect for battle and PvP use.
 */
using System.Linq;

public static class MstLeaderSkillExtension {
	/// <summary>
	/// Stored attribute ids start at 1, so 1 becomes 0 here.
	/// </summary>
	public static int GetAttributeId(this Data.Gen.MstLeaderSkill skill) {
		return (int)skill.mls_skill_attributeid - 1;
	}

	/// <summary>
	/// Each stored id is shifted to start at 0, so an unset slot stored as 0 becomes -1 and is
	/// filtered out; effects 3, 0 and 5 give [2, 4].
	/// </summary>
	public static int[] GetEffectIdList(this Data.Gen.MstLeaderSkill skill) {
		return new int[]{
			(int)skill.mls_effect1 - 1,
			(int)skill.mls_effect2 - 1,
			(int)skill.mls_effect3 - 1,
		}.Where(e => e >= 0).ToArray();
	}

	/// <summary>
	/// Parameters are stored multiplied by 100, so 150 becomes 1.5; count keeps only the first
	/// count slots.
	/// </summary>
	public static float[] GetEffectParamList(this Data.Gen.MstLeaderSkill skill, int count) {
		return new float[]{
			skill.mls_effect1_param / 100f,
			skill.mls_effect2_param / 100f,
			skill.mls_effect3_param / 100f,
		}.Take(count).ToArray();
	}

	/// <summary>
	/// No filtering is done here, so an unset condition inside the first count slots comes back as
	/// -1.
	/// </summary>
	public static int[] GetCondIdList(this Data.Gen.MstLeaderSkill skill, int count) {
		return new int[]{
			(int)skill.mls_cond1 - 1,
			(int)skill.mls_cond2 - 1,
			(int)skill.mls_cond3 - 1,
		}.Take(count).ToArray();
	}

	public static float[] GetCondParamList(this Data.Gen.MstLeaderSkill skill, int count) {
		return new float[]{
			skill.mls_cond1_param / 100f,
			skill.mls_cond2_param / 100f,
			skill.mls_cond3_param / 100f,
		}.Take(count).ToArray();
	}

	/// <summary>
	/// Every effect, listed or not, currently yields 0.
	/// </summary>
	public static int GetPropernessInBattle(this Data.Gen.MstLeaderSkill skill) {
		switch(skill.mls_effect1) {
		case MstLeaderSkillEffect.AddAtkBuff:		// 攻撃割合アップ
		case MstLeaderSkillEffect.AddDefBuff:		// 防御割合アップ
		case MstLeaderSkillEffect.AddHpBuff:		// HP割合アップ
		case MstLeaderSkillEffect.AddWeakRes:		// 弱体☆ダウンへの耐性
		case MstLeaderSkillEffect.AddSleepRes:	// 睡眠スキルへの耐性
		case MstLeaderSkillEffect.AddAtkDefHpBuff:	// 攻撃・防御・HP割合アップ
		case MstLeaderSkillEffect.AddAllStatusBuff:	// 能力割合アップ
		case MstLeaderSkillEffect.AddExp:				// 経験値増加
		case MstLeaderSkillEffect.AddGold:			// ゴールド増加
		case MstLeaderSkillEffect.AddStoneTime:		// ストーン時間延長
		case MstLeaderSkillEffect.AddSkillGauge:	// スキルゲージ減少
		case MstLeaderSkillEffect.AddOverKillDamage:	// オーバーキルの分だけ次の敵に与えるダメージ上昇
		case MstLeaderSkillEffect.TranceRefreshTurn:	// 覚醒発動時にカウント回数が回復
		case MstLeaderSkillEffect.AddCriticalPower:		// 会心の効果
			return 0;
		default:
			return 0;
		}
	}

	/// <summary>
	/// Critical, dodge and flinch rates, experience, gold and skill gauge effects rank 2; every
	/// other effect, including unknown ones, ranks 0.
	/// </summary>
	public static int GetPropernessInPvP(this Data.Gen.MstLeaderSkill skill) {
		switch(skill.mls_effect1) {
		case MstLeaderSkillEffect.AddAtkBuff:		// 攻撃割合アップ
		case MstLeaderSkillEffect.AddDefBuff:		// 防御割合アップ
		case MstLeaderSkillEffect.AddHpBuff:		// HP割合アップ
		case MstLeaderSkillEffect.AddWeakRes:		// 弱体☆ダウンへの耐性
		case MstLeaderSkillEffect.AddSleepRes:	// 睡眠スキルへの耐性
		case MstLeaderSkillEffect.AddAtkDefHpBuff:	// 攻撃・防御・HP割合アップ
			return 0;
		case MstLeaderSkillEffect.AddCriticalRate:	// 会心発生率
		case MstLeaderSkillEffect.AddDodgeRate:		// 回避発生率
		case MstLeaderSkillEffect.AddNervousRate:	// ひるみ発生率
			return 2;
		case MstLeaderSkillEffect.AddAllStatusBuff:	// 能力割合アップ
			return 0;
		case MstLeaderSkillEffect.AddExp:			// 経験値増加
		case MstLeaderSkillEffect.AddGold:			// ゴールド増加
			return 2;
		case MstLeaderSkillEffect.AddStoneTime:		// ストーン時間延長
			return 0;
		case MstLeaderSkillEffect.AddSkillGauge:	// スキルゲージ減少
			return 2;
		case MstLeaderSkillEffect.AddOverKillDamage:	// オーバーキルの分だけ次の敵に与えるダメージ上昇
		case MstLeaderSkillEffect.TranceRefreshTurn:	// 覚醒発動時にカウント回数が回復
		case MstLeaderSkillEffect.AddCriticalPower:		// 会心の効果
		default:
			return 0;
		}
	}
}
