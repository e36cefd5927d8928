/*
 * Holds an enemy's battle stats and the two ways its HP is reduced. Attacked works out damage from
 * a player's strengthened attack, scaled by attribute matchup, leader skill, field effects and the
 * tablet item, then subtracts defence and adds a small random spread. GiveDamage applies a given
 * amount directly. Both raise damage to at least 1, add the damage to Vitality, and floor HP at 0,
 * or at 1 when bit 1 of the scene's MaskFunction is set. Both read BattleMainScene.Instance, so
 * the scene must exist before they are called.
 */
namespace Battle.Main
{
    public class EnemyStatus : CommonStatus
    {
		public int MoveInterval;
		public int MoveDistance;
		public float MovePoint;
		public int MovePointUpSpeed;
		public float CurrentPosition;
		public float SortieWaitTime;
		public float MoveAttackRate;
		public int DropItemRank;
		public int DropGold;
		public int DropExp;
		public UnityEngine.AudioClip VoiceClip;
		public string VoiceKey;
		public UnityEngine.Animator AttributeAnimator;
		public System.Collections.Generic.List<EnemyAttack> EnemyAttackList;
		public string MotionCharge;
		public bool IsStrongDamageSound;

        public EnemyStatus()
            : base()
        { 
        }

		public override void Dispose()
		{
			VoiceClip = null;
			base.Dispose();
		}

        public int Attacked(PlayerStatus from, EnemyStatus enemy, float attackRate = 1f)
        {
            var mgr = BattleMainScene.Instance;
            var fromAttack = from.AttackStrengthened;
            var info = mgr.Context.StageInfo;

            // 属性による補正
            var damageRate = 1f;
            // Row of the attribute table is this enemy's Attribute; column 0 names the attacker
            // attribute that gets the strong bonus, column 1 the one that gets the weak bonus.
            if (Const.ATTR_BUFF_TBL[Attribute, 0] == from.Attribute) damageRate = Const.ATTR_BONUS_STRONG;
            else if (Const.ATTR_BUFF_TBL[Attribute, 1] == from.Attribute) damageRate = Const.ATTR_BONUS_WEAK;

            // リーダースキルによる増減
            var leaderSkill = info.LeaderSkill;

            // The loop is bounded by the attacker's flag array, so the leader skill's Effect and
            // EffectParam must be at least that long.
            var max = from.IsAffectedLeaderSkill.Length;
            for (int i = 0; i < max; i++)
            {
                if (from.IsAffectedLeaderSkill[i] && leaderSkill.Effect[i] == (int)Const.LeaderSkillEffect.ATTACK_UP)
                {
                    fromAttack *= leaderSkill.EffectParam[i];
                }
            }

            // フィールドエフェクトによる増減
            for (int i = 0; i < info.FieldEffects.Length; i++)
            {
                // Effect 1 raises attack and effect 2 lowers it by EffectParam percent; param 20
                // gives ×1.2 or ×0.8. The loop follows FieldEffects, so the attacker's flag array
                // must be at least that long.
                if (from.IsAffectedFieldEffect[i])
                {
                    if (info.FieldEffects[i].EffectID == 1)
                    {
                        fromAttack *= (100 + info.FieldEffects[i].EffectParam) / 100f;
                    }
                    else if (info.FieldEffects[i].EffectID == 2)
                    {
                        fromAttack *= (100 - info.FieldEffects[i].EffectParam) / 100f;
                    }
                }
            }


            if (mgr.IsUsingItemTablet)
            {
                fromAttack *= mgr.TabletStatusUpValue;
            }

            // 計算する
            fromAttack = fromAttack * damageRate * attackRate;

            var toDefence = Defence;

            // The integer overload excludes the upper bound, so the spread is -2 to 2.
            var rand = UnityEngine.Random.Range(-2, 3);
            // Example: attack 50, defence 30, roll +2 gives 22; attack 10 against defence 30 is
            // raised to 1.
            var dmg = fromAttack - toDefence + rand;
            if (dmg < 1) dmg = 1;
            // The cast truncates, so 22.7 damage removes 22 HP and 22 is returned.
            Hp -= (int)dmg;
            // 被ダメがたまる.
            Vitality += (int)dmg;

            if (Hp <= 0f)
            {
                // With bit 1 clear the enemy can reach 0 HP; with it set the enemy is held at 1.
                if ((BattleMainScene.Instance.MaskFunction & 1u) == 0u)
                {
                    Hp = 0f;
                }
                else
                {
                    Hp = 1f;
                }
            }

            return (int)dmg;
        }

        /// <summary>
        /// 単純なダメージ与える.
        /// </summary>
        /// <returns>ダメージ値を返す</returns>
        public int GiveDamage(int damage)
        {
            BattleMainScene scene = BattleMainScene.Instance;

            // Zero or negative input becomes 1, and that raised value is what is returned.
            if (damage <= 0)
            {
                damage = 1;
            }

            Hp -= damage;

            // 被ダメがたまる.
            Vitality += damage;

            if (Hp <= 0f)
            {
                if ((scene.MaskFunction & 1u) == 0u)
                {
                    Hp = 0f;
                }
                else
                {
                    Hp = 1f;
                }
            }

            return damage;
        }
    }
}
