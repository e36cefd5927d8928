/// <summary>
/// Values of MstLeaderSkill.mls_effect1..3 (0 is no effect). Constants rather than an enum, so
/// that a switch on the uint column can use them as case labels.
/// </summary>
public static class MstLeaderSkillEffect
{
	public const uint AddAtkBuff = 1;			// 攻撃割合アップ
	public const uint AddDefBuff = 2;			// 防御割合アップ
	public const uint AddHpBuff = 3;			// HP割合アップ
	public const uint AddWeakRes = 4;			// 弱体☆ダウンへの耐性
	public const uint AddSleepRes = 5;			// 睡眠スキルへの耐性
	public const uint AddAtkDefHpBuff = 6;		// 攻撃・防御・HP割合アップ
	public const uint AddCriticalRate = 7;		// 会心発生率
	public const uint AddDodgeRate = 8;			// 回避発生率
	public const uint AddNervousRate = 9;		// ひるみ発生率
	public const uint AddAllStatusBuff = 10;	// 能力割合アップ
	public const uint AddExp = 11;				// 経験値増加
	public const uint AddGold = 12;				// ゴールド増加
	public const uint AddStoneTime = 13;		// ストーン時間延長
	public const uint AddSkillGauge = 14;		// スキルゲージ減少
	public const uint AddOverKillDamage = 15;	// オーバーキルの分だけ次の敵に与えるダメージ上昇
	public const uint TranceRefreshTurn = 16;	// 覚醒発動時にカウント回数が回復
	public const uint AddCriticalPower = 17;	// 会心の効果
}
