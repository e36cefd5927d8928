/*
 * Holds a player character's battle stats. Base values are scaled by rates for the current
 * strength level, taken from a master table shared by all instances. They are then adjusted by
 * temporary buffs and by leader-skill, field-effect and cost-halving state read from
 * BattleMainScene.Instance. The first constructor builds the table, and setting StrengthLevel
 * reloads all seven rates. Attacked applies an enemy hit, with a miss chance taken from the enemy
 * controller's BlindMissRate.
 */
namespace Battle.Main
{
	using System;
	using System.Linq;

	[System.Serializable]
	public class PlayerStatus : CommonStatus
	{
		public string CardId;
		public bool CanSortie;
		public float ReturnCount;
		public float CanSortieInterval;
		public int PositionId;
		public UnityEngine.Texture2D PanelIcon;
		public UnityEngine.Texture2D UnisonCutInImage;
		public int Type;
		public float UnisonUpCount;
		public float UnisonUpRate;
		public float AttackUpCount;
		public float AttackUpRate;
		public float DefenseUpCount;
		public float DefenseUpRate;
		public float AgilityUpCount;
		public float AgilityUpRate;
		public float PrevHp;
		public UnityEngine.Animator SkillCutinAnimator;

        public bool IsHpIncreasingLeaderSkill;
        public bool IsHpIncreasingSupporterSkill;
        public bool IsHpIncreasingFieldEffect;

        /// <summary>
        /// 出撃に必要なコストの値
        /// </summary>
        protected int mSortieCost;
		public int[] StrengtheningCostList;
		public SpecialSkill SpecialSkill;
		public bool[] IsAffectedLeaderSkill;
		public bool[] IsAffectedSupporterSkill;
		public bool[] IsAffectedFieldEffect;
		public string MotionAttack;
		public string MotionSpecialAttack;
		public string MotionUnisonAttack;
		public UnityEngine.AudioClip VoiceSortieClip;
		public UnityEngine.AudioClip VoiceFinishClip;
		public UnityEngine.AudioClip VoiceDeathClip;
		public UnityEngine.AudioClip VoiceEscapeClip;
		public UnityEngine.AudioClip VoiceUnisonClip;
		public UnityEngine.AudioClip VoiceSpecialSkillClip;
		public int ListId;
		public int[] MatchPosition;
		public int NormalResist;
		public int MatchResist;
		public int DamageAttrCompatibility;
		public int AttackAttrCompatibility;

        protected int mStrengthLevel;
        protected int mUnison;
        /// <summary>
        /// Static and shared by every instance. CalcRate indexes it by position, so level N maps to
        /// entry N only when master levels run from 1 without gaps; the added level-0 row sorts to
        /// index 0.
        /// </summary>
        protected static Data.Gen.MstBattleCharaStrengthen[] mMstBattleCharaStrengthen;
        protected float mAgilityRate;
        protected float mAttackRate;
        protected float mDefenseRate;
        protected float mHitpointRate;
        protected float mRecoverRate;
        protected float mUnisonRate;
        protected float mVitalityRate;

        public PlayerStatus()
            : base()
        {
            // Filled only once. The added level-0 row has every rate at 100, so level 0 leaves
            // stats unscaled.
            if (mMstBattleCharaStrengthen == null)
            {
                //  追加分
                var tmp = MasterData.All<Data.Gen.MstBattleCharaStrengthen>().ToList();
                tmp.Add(new Data.Gen.MstBattleCharaStrengthen()
                {
                    mbcs_level = 0,
                    mbcs_agility_rate = 100,
                    mbcs_attack_rate = 100,
                    mbcs_defense_rate = 100,
                    mbcs_hitpoint_rate = 100,
                    mbcs_recover_rate = 100,
                    mbcs_unison_rate = 100,
                    mbcs_vitality_rate = 100,
                });
                mMstBattleCharaStrengthen = tmp.ToArray();
                System.Array.Sort(mMstBattleCharaStrengthen, (a, b) => (int)(a.mbcs_level - b.mbcs_level));
            }
            // Sets neutral rates so stats are usable before StrengthLevel is assigned.
            CalcRate(0);
        }

        public int StrengthLevel
        {
            get
            {
                return mStrengthLevel;
            }
            set
            {
                // Rates are loaded before the level is stored, so an out-of-range level throws and
                // leaves the previous level and rates in place.
                CalcRate(value);
                mStrengthLevel = value;
            }
        }

        public int Unison
		{
            get
            {
                StageInfo stageInfo = BattleMainScene.Instance.Context.StageInfo;
                // Base unison × level rate, plus a flat UnisonUpRate while the buff lasts, then
                // leader effect 4 multiplies and field effects 11/12 apply percentages. Example:
                // 100 × 1.2 = 120, +10 = 130, field 11 with param 20 gives 156.
                float num = (float)mUnison * mUnisonRate;
                if (0f < UnisonUpCount)
                {
                    num += UnisonUpRate;
                }
                LeaderSkill supporterSkill = stageInfo.LeaderSkill;
                int num2 = 0;
                while (num2 < IsAffectedLeaderSkill.Length)
                {
                    if (IsAffectedLeaderSkill[num2] && supporterSkill.Effect[num2] == 4)
                    {
                        num *= supporterSkill.EffectParam[num2];
                    }
                    num2++;
                }
                // Bounded by this character's flag array, so the stage's FieldEffects must be at
                // least that long.
                for (int i = 0; i < IsAffectedFieldEffect.Length; i++)
                {
                    FieldEffect fieldEffect = stageInfo.FieldEffects[i];
                    if (IsAffectedFieldEffect[i])
                    {
                        if (fieldEffect.EffectID == 11)
                        {
                            num *= ((float)(100 + fieldEffect.EffectParam) / 100f);
                        }
                        else if (fieldEffect.EffectID == 12)
                        {
                            num *= ((float)(100 - fieldEffect.EffectParam) / 100f);
                        }
                    }
                }
                return (int)num;
            }
			set
			{
				mUnison = value;
			}
		}

		public float AttackStrengthened
		{
			get
			{
				// AttackUpRate is a percentage multiplier, not an addition: base 80 × rate 1.1 =
				// 88, then ×150/100 = 132. The result is truncated to a whole number despite the
				// float type.
				var num = (float)(mAttack * mAttackRate);
				if (0f < AttackUpCount)
				{
					num *= (AttackUpRate / 100f);
				}
				return (int)num;
			}
		}

		public float DefenceStrengthened
		{
			get
			{
                // Same scheme as attack: a level rate, then DefenseUpRate percent while the buff
                // lasts, truncated.
                float num = (float)mDefence * mDefenseRate;
                if (0f < DefenseUpCount)
                {
                    num *= (DefenseUpRate / 100f);
                }
                return (int)num;
            }
		}

        public override float Recover
		{
			get
			{
				// Level rate applied, then truncated.
				return (int)((float)mRecover * mRecoverRate);
			}
			set
			{
				mRecover = value;
			}
		}

        public override float MaxHp
		{
			get
			{
                // Not truncated, unlike the other scaled stats.
                return (mMaxHp * mHitpointRate);
			}
			set
			{
				mMaxHp = value;
			}
		}

		public float AgilityStrengthened
		{
			get
			{
                // Divides rather than multiplies, so higher rates give a smaller value: 2.0 / 1.25
                // = 1.6, and a 200 buff makes it 0.8. The result is not truncated.
                var temp = (float)mAgility / mAgilityRate;
                if (0f < AgilityUpCount)
                {
                    temp /= (float)AgilityUpRate / 100f;
                }
                return temp;
            }
		}

		public override int MaxVitality
		{
			get
			{
                return (int)((float)mMaxVitality * mVitalityRate);
            }
			set
			{
				mMaxVitality = value;
			}
		}

        public int SortieCost
		{
			get
			{
                var mgr = BattleMainScene.Instance;
                var info = mgr.Context.StageInfo;

                // Halving and each leader multiplier truncate in turn: 15 × 0.5 = 7, then × 0.8 =
                // 5.6, giving 5.
                var cost = mSortieCost;
                if (0f < mgr.HarfCostCount)
                {
                    cost = (int)(cost * mgr.HarfCostRate);
                }

                LeaderSkill leaderSkill = info.LeaderSkill;
                var max = IsAffectedLeaderSkill.Length;
                for (int i = 0; i < max; ++i)
                {
                    if (IsAffectedLeaderSkill[i]
                        && leaderSkill.Effect[i] == (int)Const.LeaderSkillEffect.SORTIE_COST_DOWN)
                    {
                        cost = (int)(cost * leaderSkill.EffectParam[i]);
                    }
                }

                return cost;
            }
            set
			{
				mSortieCost = value;
			}
		}

        public override void Dispose()
		{
			VoiceSortieClip = null;
			VoiceFinishClip = null;
			VoiceDeathClip = null;
			VoiceEscapeClip = null;
			VoiceUnisonClip = null;
			VoiceSpecialSkillClip = null;
			SkillCutinAnimator = null;
			PanelIcon = null;
			UnisonCutInImage = null;
			if (this.SpecialSkill != null)
			{
				this.SpecialSkill.Dispose();
				this.SpecialSkill = null;
			}
			base.Dispose();
		}

		public int GetStrengtheningCost(int index)
		{
            var mgr = BattleMainScene.Instance;

            // The same halving as SortieCost, but with no leader-skill step; index must be within
            // StrengtheningCostList.
            if (0f < mgr.HarfCostCount)
            {
                int cost = StrengtheningCostList[index];
                cost = (int)((float)cost * mgr.HarfCostRate);
                return cost;
            }
            else
            {
                return StrengtheningCostList[index];
            }
        }

        /// <summary>
        /// Master rates are percentages; 120 becomes 1.2.
        /// </summary>
        private void CalcRate(int level)
        {
            var tbl = mMstBattleCharaStrengthen;

            mAgilityRate = (float)tbl[level].mbcs_agility_rate / 100f;
            mAttackRate = (float)tbl[level].mbcs_attack_rate / 100f;
            mDefenseRate = (float)tbl[level].mbcs_defense_rate / 100f;
            mHitpointRate = (float)tbl[level].mbcs_hitpoint_rate / 100f;
            mRecoverRate = (float)tbl[level].mbcs_recover_rate / 100f;
            mUnisonRate = (float)tbl[level].mbcs_unison_rate / 100f;
            mVitalityRate = (float)tbl[level].mbcs_vitality_rate / 100f;
        }

        public int Attacked(EnemyStatus from, PlayerStatus player, float attackRate = 1f)
        {
            // Stays 0 when the enemy has no blind miss rate, so the hit test below always passes.
            float num = 0f;
            float dmg = 0f;

            // The cast throws if the attacker's Controller is not an EnemyObject.
            var fromController = (EnemyObject)from.Controller;

            if (fromController.BlindMissRate > 0f)
            {
                // The float overload can return the upper bound, so a 1 is drawn again to keep the
                // roll below 1.
                do { num = UnityEngine.Random.Range(0f, 1f); } while (num == 1f);
            }

            // 指定した確率未満だと攻撃の命中判定が入る
            if (num < (1f - fromController.BlindMissRate))
            {

                var mgr = BattleMainScene.Instance;

                var info = mgr.Context.StageInfo;

                var damageRate = 1f;
                if (Const.ATTR_BUFF_TBL[Attribute, 0] == from.Attribute)
                {
                    damageRate = Const.ATTR_BONUS_STRONG;
                }
                else if (Const.ATTR_BUFF_TBL[Attribute, 1] == from.Attribute)
                {
                    damageRate = Const.ATTR_BONUS_WEAK;
                }

                // Uses the enemy's raw Attack; only the attribute bonus and attackRate scale it.
                var fromAttack = from.Attack * damageRate * attackRate;
                var toDefence = DefenceStrengthened;
                {
                    // リーダースキルによる増減
                    LeaderSkill leaderSkill = info.LeaderSkill;
                    // Leader-skill and field-effect flags are read from the player argument, while
                    // the base defence comes from this object.
                    var max = player.IsAffectedLeaderSkill.Length;
                    for (int i = 0; i < max; i++)
                    {
                        if (player.IsAffectedLeaderSkill[i]
                            && leaderSkill.Effect[i] == (int)Const.LeaderSkillEffect.DEFFENSE_UP)
                        {
                            toDefence *= leaderSkill.EffectParam[i];
                        }
                    }

                    // フィールドエフェクトによる増減
                    for (int i = 0; i < info.FieldEffects.Length; i++)
                    {
                        if (player.IsAffectedFieldEffect[i])
                        {
                            // Effect 3 raises defence and effect 4 lowers it by EffectParam
                            // percent.
                            if (info.FieldEffects[i].EffectID == 3)
                            {
                                toDefence *= ((float)(100 + info.FieldEffects[i].EffectParam) / 100f);
                            }
                            else if (info.FieldEffects[i].EffectID == 4)
                            {
                                toDefence *= ((float)(100 - info.FieldEffects[i].EffectParam) / 100f);
                            }
                        }
                    }
                }

                if (mgr.IsUsingItemTablet)
                {
                    toDefence *= mgr.TabletStatusUpValue;
                }

                // The integer range excludes 20, so the spread is -19 to 19.
                var rand = UnityEngine.Random.Range(-19, 20);
                // Only a fifth of defence is subtracted: attack 100 against defence 150 gives 70,
                // plus the roll.
                dmg = (fromAttack - toDefence / 5) + rand;
                if (dmg < 1) dmg = 1;


                Hp -= (int)dmg;

                // 被ダメがたまる.
                Vitality += (int)dmg;

                if (Hp <= 0f)
                {
                    // With the character-die mask bit set, characters are held at 1 HP instead of
                    // 0.
                    if ((BattleMainScene.Instance.MaskFunction & Const.MASK_FUNCTION_CHARACTER_DIE) == 0u)
                    {
                        Hp = 0f;
                    }
                    else
                    {
                        Hp = 1f;
                    }
                }
            }
            // Returns 0 on a miss; otherwise the truncated damage, at least 1.
            return (int)dmg;
        }
	}
}
