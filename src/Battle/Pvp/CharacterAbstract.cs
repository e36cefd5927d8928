/*
 * Represents one character on either side of a PvP battle as an abstract MonoBehaviour, with the
 * subclass supplying its parties, leader skill, animator slot, depth base, direction table and
 * standing positions. Setup reads card master data and the battle-start response to fill base
 * stats, position, special skill, motion key patterns, voice clips and the per-state delegate
 * list. mStatus picks both the motion key pattern and the delegate run by EveryUpdate, and
 * SetStatus is where states change, animations play and sortie, dead and attack targets are
 * settled. UpdateStatus, UpdateEffect and UpdateLiveInfo advance strength level, recovery, status
 * effects, attack timing, stun, leader-skill HP conditions, death and respawn. The Corrected*
 * getters stack strength rates, leader skill effects, the item tablet and timed buffs on the base
 * values. Damage and hit events leave through the static Action hooks, fired from animation events
 * and state changes.
 */
using System;
using UniLinq;
using System.Collections.Generic;
using UniRx;
using Data.Gen;
using static WebAPI.Gen.BeginPvpBattle;
using Data;
using UnityEngine;

namespace Battle.Pvp
{
    /// <summary>
    /// プレイヤーとNPCのキャラクタークラス。
    /// </summary>
    public abstract class CharacterAbstract : MonoBehaviour
    {
        #region Action
        /// <summary>
        /// キャラクター出陣アクション
        /// </summary>
        public static Action<CharacterAbstract> OnSortie { get; set; }

        /// <summary>
        /// キャラクター攻撃アクション
        /// </summary>
        public static Action<CharacterAbstract,CharacterAbstract> OnAttack { get; set; }

        /// <summary>
        /// キャラクター共闘アクション
        /// </summary>
        public static Action<List<CharacterAbstract>, List<CharacterAbstract>> OnUnisonAttack { get; set; }

        /// <summary>
        /// キャラクター必殺アクション
        /// </summary>
        public static Action<CharacterAbstract> OnSpecialAttack { get; set; }

        /// <summary>
        /// キャラクターダメージ受アクション
        /// </summary>
        public static Action<Int32> OnDamaged { get; set; }

        /// <summary>
        /// キャラクター死亡アクション
        /// </summary>
        public static Action<CharacterAbstract> OnDead { get; set; }
        #endregion

        #region Const
        /// <summary>状態：出陣</summary>
        private const Int32 STATE_SORTIE = 0;
        /// <summary>状態：通常</summary>
        private const Int32 STATE_NORMAL = 1;
        /// <summary>状態：攻撃</summary>
        private const Int32 STATE_ATTACK = 2;
        /// <summary>状態：奥義</summary>
        private const Int32 STATE_SP_ATTACK = 3;
        /// <summary>状態：スタン</summary>
        private const Int32 STATE_STUN = 5;
        /// <summary>状態：死亡</summary>
        private const Int32 STATE_DEAD = 7;

        /// <summary>
        /// 前衛ロジック用位置テーブル左/中/右
        /// </summary>
        protected static readonly Int32[][] VANGUARD_POSITIONS = new Int32[][]
        {
            // プレイヤー/左
            new Int32[]{3, 4, 2},
            // プレイヤー/中
            new Int32[]{4, 3},
            // プレイヤー/右
            new Int32[]{4, 3},
            // NPC/左
            new Int32[]{3, 4, 2},
            // NPC/中
            new Int32[]{2, 3},
            // NPC/右
            new Int32[]{2, 3}
        };

        /// <summary>
        /// 前衛ロジック用位置テーブル(広範囲版)
        /// </summary>
        protected static readonly Int32[][][] VANGUARD_WIDE_POSITIONS = new Int32[][][]
        {
            // プレイヤー/左
            new Int32[][]{new Int32[]{3},new Int32[]{2, 4}},
            // プレイヤー/中
            new Int32[][]{new Int32[]{4},new Int32[]{3},new Int32[]{2}},
            // プレイヤー/右
            new Int32[][]{new Int32[]{4},new Int32[]{3},new Int32[]{2}},
            // NPC/左
            new Int32[][]{new Int32[]{3},new Int32[]{2, 4}},
            // NPC/中
            new Int32[][]{new Int32[]{2},new Int32[]{3},new Int32[]{4}},
            // NPC/右
            new Int32[][]{new Int32[]{2},new Int32[]{3},new Int32[]{4}}
        };

        /// <summary>
        /// 後衛ロジック用位置テーブル左/中/右
        /// </summary>
        protected static readonly Int32[][] REARGUARD_POSITIONS = new Int32[][]
        {
           // プレイヤー/左
            new Int32[]{0, 5, 1},
            // プレイヤー/中
            new Int32[]{5, 0},
            // プレイヤー/右
            new Int32[]{5, 0},
            // NPC/左
            new Int32[]{0, 5, 1},
            // NPC/中
            new Int32[]{1, 0},
            // NPC/右
            new Int32[]{1, 0}
        };

        /// <summary>
        /// 後衛ロジック用位置テーブル(広範囲版)
        /// </summary>
        protected static readonly Int32[][][] REARGUARD_WIDE_POSITIONS = new Int32[][][]
        {
            // プレイヤー/左
            new Int32[][]{new Int32[]{0},new Int32[]{1, 5}},
            // プレイヤー/中
            new Int32[][]{new Int32[]{5},new Int32[]{0},new Int32[]{1}},
            // プレイヤー/右
            new Int32[][]{new Int32[]{5},new Int32[]{0},new Int32[]{1}},
            // NPC/左
            new Int32[][]{new Int32[]{0},new Int32[]{1, 5}},
            // NPC/中
            new Int32[][]{new Int32[]{1},new Int32[]{0},new Int32[]{5}},
            // NPC/右
            new Int32[][]{new Int32[]{1},new Int32[]{0},new Int32[]{5}}
        };

        /// <summary>
        /// 同列ロジック用位置テーブル左/中/右
        /// </summary>
        protected static readonly Int32[][] SAME_COLUMN_POSITIONS = new Int32[][]
            {
                // プレイヤー/左
                new Int32[]{3, 0},
                // プレイヤー/中
                new Int32[]{4, 5},
                // プレイヤー/右
                new Int32[]{4, 5},
                // NPC/左
                new Int32[]{3, 0},
                // NPC/中
                new Int32[]{2, 1},
                // NPC/右
                new Int32[]{2, 1}
            };

        /// <summary>
        /// ポジションID（プレイヤー用）からアニメーション・ディレクトリ名前変換テーブル：配置のミラー変換も含む
        /// </summary>
        protected static readonly String[][] PLAYER_POSITION_TO_DIR_NAME_TABLE = new String[][]
        {
            null ,
            null ,
            new String[]{null ,null ,null ,"Front" ,"Left" } ,
            new String[]{null ,null ,"Right" ,"Front" ,"Left" } ,
            new String[]{null ,null ,"Right" ,"Front" } ,
            null
        };

        /// <summary>
        /// ポジションID（敵用）からアニメーション・ディレクトリ名前変換テーブル：配置のミラー変換も含む
        /// </summary>
        protected static readonly String[][] OPPONENT_POSITION_TO_DIR_NAME_TABLE = new String[][]
            {
                null ,
                null ,
                new String[]{null ,null ,null ,"Front" ,"Right" } ,
                new String[]{null ,null ,"Left" ,"Front" ,"Right" } ,
                new String[]{null ,null ,"Left" ,"Front" } ,
                null
            };

        /// <summary>
        /// 気力別の補正倍率マスタ
        /// </summary>
        protected static MstBattleCharaStrengthen[] mMstBattleCharaStrengthen = null;

        #endregion

        #region Property
        /// <summary>0 - 自キャラクター NPCインスタンス上で管理している自分のID</summary>
        public Int32 LocalId
        {
            // Besides identifying the character, Setup uses this value as the position index into
            // the response's party_info entries, and AttachHpGauge passes it to the HP gauge.
            get { return this.mLocalId; }
            private set { this.mLocalId = value; }
        }
        /// <summary>0 - 自キャラクター Partyリスト上での順序ID</summary>
        public Int32 PartyListId
        {
            get { return this.mPartyListId; }
            private set { this.mPartyListId = value; }
        }
        /// <summary>0 - false:NPC true:プレイヤー</summary>
        public Boolean IsPlayer
        {
            // Chooses which controller field info SetStatus searches at sortie, and enables the
            // sound effects and voices that only the player side plays.
            get { return this.mIsPlayer; }
            private set { this.mIsPlayer = value; }
        }
        /// <summary>0 - リーダー設定フラグ</summary>
        public Boolean IsLeader
        {
            // Setup assigns this only when a battle-start response is passed; with a null response
            // the flag keeps its previous value.
            get { return this.mIsLeader; }
            private set { this.mIsLeader = value; }
        }
        /// <summary>0 - カード情報</summary>
        public Data.Player.Card Card
        {
            get { return this.mCard; }
            private set { this.mCard = value; }
        }
        /// <summary>0 - カードID</summary>
        public String CardId
        {
            get { return this.mCardId; }
            private set { this.mCardId = value; }
        }
        /// <summary>0 - 名前</summary>
        public String Name
        {
            get { return this.mName; }
            private set { this.mName = value; }
        }
        /// <summary>0 - レベル</summary>
        public Int32 Level
        {
            get { return this.mLevel; }
            private set { this.mLevel = value; }
        }
        /// <summary>0 - 気力向上必要コスト</summary>
        public Int32[] StrengthCostList
        {
            // Setup fills six entries, the last repeating the level-5 cost, because UpdateStatus
            // indexes this array by the current StrengthLevel (0 to 5) before it checks the level
            // cap.
            get { return this.mStrengthCostList; }
            private set { this.mStrengthCostList = value; }
        }
        /// <summary>0 - 種族</summary>
        public Const.CharaRace Race
        {
            // Setup stores the master race value minus one, so master value 1 maps to enum value
            // 0; UpdateStatus reads it to pick the poison damage rate.
            get { return this.mRace; }
            private set { this.mRace = value; }
        }
        /// <summary>0 - 属性</summary>
        public Const.CharaAttribute Attribute
        {
            // Stored as the master attribute minus one; GetAttrBonus uses it as the defender's row
            // in Const.ATTR_BUFF_TBL and as the attacker's value to match against that row.
            get { return this.mAttribute; }
            private set { this.mAttribute = value; }
        }
        /// <summary>0 - 素早さ</summary>
        public Single Agility
        {
            // Setup stores the master agility divided by 1000, e.g. 1500 becomes 1.5. UpdateStatus
            // compares the corrected value with seconds since the last attack, so it acts as an
            // attack interval where a smaller value means faster attacks.
            get { return this.mAgility; }
            private set { this.mAgility = value; }
        }
        /// <summary>0 - 素早さ補正後の値</summary>
        public Single CorrectedAgility
        {
            get
            {
                // 補正前の値をベースにする
                var main = BattlePvpScene.Instance;
                // Every factor here is divided rather than multiplied, because the result is an
                // interval. Example: agility 2.0 with strength rate 1.25 gives 1.6, an affected
                // AGILITY_UP param of 1.6 gives 1.0, and an active buff rate of 200 gives 0.5
                // seconds.
                var tap = mAgility;
                // 倍率を一旦除く
                tap /= mAgilityRate;

                // The leader skill is fetched on every read. IsAffectedLeaderSkill must have at
                // least as many entries as Cond, since the loop indexes both with the same index.
                var nowLeaderSkill = this.GetLeaderSkill(main);
                var nowLeaderSkillLength = nowLeaderSkill.Cond.Length;
                for (var index = 0; nowLeaderSkillLength > index; index++)
                {
                    // Only entries whose condition was found met are applied; UpdateEffect keeps
                    // these flags current for HP-based conditions.
                    if (!this.IsAffectedLeaderSkill[index])
                    {
                        continue;
                    }
                    // 素早さ
                    if (nowLeaderSkill.Effect[index] == (int)Const.LeaderSkillEffect.AGILITY_UP)
                    {
                        // Each affected AGILITY_UP entry divides the interval again, so two
                        // entries of 1.5 together shorten it by a factor of 2.25.
                        tap /= (Single)nowLeaderSkill.EffectParam[index];
                    }
                }

                var nowTime = UnityEngine.Time.time;
                // A start time of 0 means no buff, which is why Setup and the respawn branch of
                // UpdateEffect clear it. The buff counts while elapsed time is at most
                // AgilityUpTime.
                if (this.AgilityUpStartTime > 0 && (nowTime - this.AgilityUpStartTime) <= this.AgilityUpTime)
                {
                    // AgilityUpRate is a percentage: 200 divides by 2.0 and halves the interval,
                    // 100 leaves it unchanged.
                    tap /= this.AgilityUpRate / (float)100.0f;
                }

                return tap;
            }
        }
        /// <summary>0 - 最大HP</summary>
        public Single MaxHp
        {
            // UpdateEffect may multiply this by an HP_UP leader skill param, and respawn restores
            // Hp to whatever value it holds then.
            get { return this.mMaxHp; }
            private set { this.mMaxHp = value; }
        }
        /// <summary>0 - 最大奮起ポイント</summary>
        public Int32 MaxVitality
        {
            // Stun threshold: UpdateStatus stuns the character once CorrectedVitality reaches this
            // value while HP remains.
            get { return this.mMaxVitality; }
            private set { this.mMaxVitality = value; }
        }
        /// <summary>0 - 有利位置</summary>
        public Boolean[] MatchPositionList
        {
            // Six flags in the order Setup reads the master best-place columns: front1, side1,
            // behind1, behind2, side2, front2.
            get { return this.mMatchPositionList; }
        }
        /// <summary>0 - 奥義情報</summary>
        public SpecialSkill SpecialSkill
        {
            get { return this.mSpecialSkill; }
        }
        /// <summary>0 - リーダースキル適用状態</summary>
        public Boolean[] IsAffectedLeaderSkill
        {
            // The setter is public and nothing in this class creates the array, so it must be
            // assigned before the Corrected* getters or UpdateEffect run, and its length must
            // cover leader.Cond.
            get { return this.mIsAffectedLeaderSkill; }
            set { this.mIsAffectedLeaderSkill = value; }
        }
        /// <summary>0 - 必殺カットインアニメータ</summary>
        public Animator SkillCutinAnimator
        {
            get { return this.mSkillCutinAnimator; }
        }
        /// <summary>0 - フェイスアイコンテクスチャ</summary>
        public Texture2D FaceIconTexture
        {
            get { return this.mFaceIconTexture; }
        }
        /// <summary>0 - 共闘カットインテクスチャ</summary>
        public Texture2D UnisonCutInImage
        {
            get { return this.mUnisonCutInImage; }
        }
        /// <summary>0 - アニメーター</summary>
        public Animator Animator
        {
            get { return this.mAnimator; }
        }

        /// <summary>0 - 生死判定</summary>
        public Boolean IsAlive
        {
            // Alive only while the death-check flag is clear. Setup sets that flag, so a freshly
            // set-up character counts as not alive until SortieDelegate clears it after the sortie
            // animation; SetStatus sets it again on death.
            get { return false == this.mIsCheckedAliveState; }
        }
        /// <summary>0 - 前衛/後衛</summary>
        public Boolean IsVanguad
        {
            // Position ids 2, 3 and 4 form the front group and 0, 1 and 5 the back. Only front
            // characters start normal attacks in UpdateStatus, and only back characters recover HP
            // there.
            get { return 2 <= this.mPositionId && 4 >= this.mPositionId; }
        }
        /// <summary>0 - ポジションID</summary>
        public Int32 PositionId
        {
            get { return this.mPositionId; }
        }
        /// <summary>0 - 気力</summary>
        public Int32 StrengthLevel
        {
            get { return this.mStrengthLevel; }
            set
            {
                // Rates are recalculated before the level is stored, so the Corrected* getters see
                // the new level's multipliers at once. value must be a valid index into the cached
                // strengthen table, or CalcRate throws.
                this.CalcRate(value);
                this.mStrengthLevel = value;
            }
        }
        /// <summary>0 - 気力タイマー</summary>
        public Single LevelUpTimer
        {
            get { return this.mLevelUpTimer; }
            set { this.mLevelUpTimer = value; }
        }
        /// <summary>0 - 待機モーションタイマー</summary>
        public Single ReturnTimer { get { return this.mReturnTimer; } }
        /// <summary>0 - 奮起ポイント</summary>
        public Int32 Vitality
        {
            get
            {
                // Raw damage taken since the last stun or respawn; AttackTo and DamageFromUnison
                // add each hit's damage here.
                return mVitality;
            }
            set { this.mVitality = value; }
        }
        /// <summary>0 - 奮起ポイント補正後の値</summary>
        public Int32 CorrectedVitality
        {
            get
            {
                // Strength rate first, truncated to int, then each affected VITALITY_UP entry.
                // Example: vitality 150 at rate 1.2 gives 180, and an entry of 1.5 gives 270,
                // which UpdateStatus compares with MaxVitality.
                var main = BattlePvpScene.Instance;
                // 補正前の値をベースにする
                var tap = this.mVitality;
                // 気力による倍率を掛ける
                tap = (int)(tap * this.mVitalityRate);

                var nowLeaderSkill = this.GetLeaderSkill(main);
                var nowLeaderSkillLength = nowLeaderSkill.Cond.Length;
                for (var index = 0; nowLeaderSkillLength > index; index++)
                {
                    if (!this.IsAffectedLeaderSkill[index])
                    {
                        continue;
                    }
                    // 倍率が設定されていた場合は、奮起ポイントにその値を掛け合わせて返す
                    if (nowLeaderSkill.Effect[index] == (int)Const.LeaderSkillEffect.VITALITY_UP)
                    {
                        tap = (int)(tap * nowLeaderSkill.EffectParam[index]);
                    }
                }

                return tap;
            }
        }
        /// <summary>0 - 攻撃力</summary>
        public Int32 Attack
        {
            get
            {
                return this.mAttack;
            }
            set { this.mAttack = value; }
        }
        /// <summary>0 - 攻撃力補正後の値</summary>
        public Int32 CorrectedAttack
        {
            get
            {
                // The base attack passes through four multipliers, each truncated to int: strength
                // rate, affected ATTACK_UP entries, the item tablet, then the timed buff. Example:
                // 1000 at rate 1.1 gives 1100, leader 1.2 gives 1320, tablet 1.5 gives 1980, buff
                // 150 gives 2970.
                var main = BattlePvpScene.Instance;
                var ctrl = main.Controller;
                // 補正前の値をベースにする
                var tap = this.mAttack;
                // 気力による倍率を掛ける
                tap = (int)(tap * this.mAttackRate);

                var nowLeaderSkill = this.GetLeaderSkill(main);
                var nowLeaderSkillLength = nowLeaderSkill.Cond.Length;
                for (var index = 0; nowLeaderSkillLength > index; index++)
                {
                    if (!this.IsAffectedLeaderSkill[index])
                    {
                        continue;
                    }
                    // 倍率が設定されていた場合は、攻撃力にその値を掛け合わせて返す
                    if (nowLeaderSkill.Effect[index] == (int)Const.LeaderSkillEffect.ATTACK_UP)
                    {
                        tap = (int)(tap * nowLeaderSkill.EffectParam[index]);
                    }
                }
                // アイテムタブレットの倍率が発動していたら、攻撃力にその値を掛け合わせて返す
                if (ctrl.ItemTabletEnabled)
                {
                    // The item tablet is a controller-wide flag, so it raises the attack of every
                    // character that reads it, on both sides.
                    tap = (int)(tap * ctrl.ItemTabletUpValue);
                }
                var nowTime = UnityEngine.Time.time;
                // Same timing rule as the agility buff; AttackUpRate is a percentage, so 150
                // multiplies by 1.5 and 100 is neutral.
                if ( this.AttackUpStartTime > 0 && (nowTime - this.AttackUpStartTime) <= this.AttackUpTime )
                {
                    tap = (int)( tap * this.AttackUpRate / (float)100.0 );
                }
                return tap;
            }
        }
        /// <summary>0 - 防御力</summary>
        public Int32 Defence
        {
            get
            {
                return this.mDefence;
            }
            set { this.mDefence = value; }
        }
        /// <summary>0 - 防御力補正後の値</summary>
        public Int32 CorrectedDefense
        {
            get
            {
                // Same order as CorrectedAttack: strength rate, affected DEFFENSE_UP entries, item
                // tablet, timed buff, each truncated to int. AttackTo and DamageFromUnison
                // subtract a fifth of the result from the incoming damage.
                var main = BattlePvpScene.Instance;
                var ctrl = main.Controller;
                // 補正前の値をベースにする
                var tap = this.mDefence;
                // 気力による倍率を掛ける
                tap = (int)(tap * this.mDefenseRate);

                var nowLeaderSkill = this.GetLeaderSkill(main);
                var nowLeaderSkillLength = nowLeaderSkill.Cond.Length;
                for (var index = 0; nowLeaderSkillLength > index; index++)
                {
                    if (!this.IsAffectedLeaderSkill[index])
                    {
                        continue;
                    }
                    // 倍率が設定されていた場合は、防御力にその値を掛け合わせて返す
                    if (nowLeaderSkill.Effect[index] == (int)Const.LeaderSkillEffect.DEFFENSE_UP)
                    {
                        tap = (int)(tap * nowLeaderSkill.EffectParam[index]);
                    }
                }
                //アイテムタブレットの倍率が発動していたら、防御力にその値を掛け合わせて返す
                if (ctrl.ItemTabletEnabled)
                {
                    // Example: defense 400 with tablet value 1.5 gives 600, which cuts incoming
                    // damage by 120.
                    tap = (int)(tap * ctrl.ItemTabletUpValue);
                }
                var nowTime = UnityEngine.Time.time;
                if (this.DefenseUpStartTime > 0 && (nowTime - this.DefenseUpStartTime) <= this.DefenseUpTime)
                {
                    tap = (int)(tap * this.DefenseUpRate / (float)100.0);
                }
                return tap;
            }
        }
        /// <summary>0 - リカバー</summary>
        public Single Recover
        {
            get
            {
                return this.mRecover;
            }
            set { this.mRecover = value; }
        }
        /// <summary>0 - リカバー補正後の値</summary>
        public Single CorrectedRecover
        {
            get
            {
                // Although Recover is a Single, every step casts to int, so fractions are dropped.
                // Example: 12.5 at rate 1.0 gives 12, and a RECOVER_UP of 1.3 gives 15 (15.6
                // truncated). UpdateStatus adds this per second to back-row characters.
                var main = BattlePvpScene.Instance;
                var ctrl = main.Controller;
                // 補正前の値をベースにする
                var tap = this.mRecover;
                // 気力による倍率を掛ける
                tap = (int)(tap * this.mRecoverRate);

                var nowLeaderSkill = this.GetLeaderSkill(main);
                var nowLeaderSkillLength = nowLeaderSkill.Cond.Length;
                for (var index = 0; nowLeaderSkillLength > index; index++)
                {
                    if (!this.IsAffectedLeaderSkill[index])
                    {
                        continue;
                    }
                    // 倍率が設定されていた場合はリカバーにその値を掛け合わせて返す
                    if (nowLeaderSkill.Effect[index] == (int)Const.LeaderSkillEffect.RECOVER_UP)
                    {
                        tap = (int)(tap * nowLeaderSkill.EffectParam[index]);
                    }
                }
                // アイテムタブレットの倍率が発動していたら、リカバーにその値を掛け合わせて返す
                if (ctrl.ItemTabletEnabled)
                {
                    // The tablet also raises recovery, with the same truncation.
                    tap = (int)(tap * ctrl.ItemTabletUpValue);
                }
                return tap;
            }
        }
        /// <summary>0 - HP</summary>
        public Int32 Hp
        {
            get
            {
                return mHp;
            }
            set { mHp = value; }
        }
        /// <summary>0 - AGIによって変化する共闘確定率</summary>
        public Int32 Unison
        {
            get
            {
                // Status effects 1 and 10 change mUnisonCorrectValue, which is added before the
                // strength rate. Example: base 30 plus 10 gives 40, rate 1.5 gives 60, and an
                // affected UNISON_UP of 1.2 gives 72.
                var main = BattlePvpScene.Instance;
                // 補正前の値をベースにする
                var tap = mUnison;
                tap += this.mUnisonCorrectValue;
                // 気力による倍率を掛ける
                tap = (int)(tap * mUnisonRate);

                var nowLeaderSkill = this.GetLeaderSkill(main);
                var nowLeaderSkillLength = nowLeaderSkill.Cond.Length;
                for (var index = 0; nowLeaderSkillLength > index; index++)
                {
                    if (!this.IsAffectedLeaderSkill[index])
                    {
                        continue;
                    }
                    // 倍率が設定されていた場合は、共闘確立にその値を掛け合わせて返す
                    if (nowLeaderSkill.Effect[index] == (int)Const.LeaderSkillEffect.UNISON_UP)
                    {
                        tap = (int)(tap * nowLeaderSkill.EffectParam[index]);
                    }
                }

                return tap;
            }
        }
        /// <summary>0 - 状態</summary>
        public Int32 Status
        {
            // Holds one of the STATE_ constants, or -1 after Show or Hide until SetStatus assigns
            // a state.
            get { return mStatus; }
        }
        /// <summary>0 - 必殺音声</summary>
        public AudioClip VoiceSpecialSkill
        {
            get { return mVoiceSpecialSkill; }
        }
        /// <summary>0 - 共闘音声</summary>
        public AudioClip VoiceUnisonAttack
        {
            get { return mVoiceUnisonAttack; }
        }
        /// <summary>0 - 勝利時の音声</summary>
        public AudioClip VoiceFinish
        {
            get { return mVoiceFinish; }
        }
        /// <summary>0 - 毒被弾</summary>
        public Boolean IsPoison { get { return this.mIsPoison; } }
        /// <summary>0 - 攻撃封印</summary>
        public Boolean IsLockAttack { get { return this.mIsLockAttack; } }
        /// <summary>0 - 死亡待ち時間判定</summary>
        public Boolean IsInDeadAnimation { get { return STATE_DEAD == this.mStatus && 1 > UnityEngine.Time.time - this.mAnimStartTime; } }

        // 状態
        protected List<StatusEffect> mStatusEffectList = new List<StatusEffect>();

        #endregion

        #region Member
        /// <summary>0 - 素早さ上昇開始時刻</summary>
        public Single AgilityUpStartTime;
        /// <summary>0 - 素早さ上昇時間</summary>
        public Single AgilityUpTime;
        /// <summary>0 - 素早さ上昇率</summary>
        public Single AgilityUpRate;
        /// <summary>0 - 攻撃力上昇開始時刻</summary>
        public Single AttackUpStartTime;
        /// <summary>0 - 攻撃力上昇時間</summary>
        public Single AttackUpTime;
        /// <summary>0 - 攻撃力上昇率</summary>
        public Single AttackUpRate;
        /// <summary>0 - 防御力上昇開始時刻</summary>
        public Single DefenseUpStartTime;
        /// <summary>0 - 防御力上昇時間</summary>
        public Single DefenseUpTime;
        /// <summary>0 - 防御力上昇率</summary>
        public Single DefenseUpRate;

        /// <summary>0 - キャラクターの状態</summary>
        protected Boolean mEnabled = false;
        /// <summary>0 - 状態シャッフル用マスク値</summary>
        protected Int32 mStatusMask;
        /// <summary>0 - ゲームオブジェクト</summary>
        protected GameObject mShellObject;
        /// <summary>0 - 配列内ID</summary>
        protected Int32 mLocalId;
        /// <summary>0 - リスト内順序ID</summary>
        protected Int32 mPartyListId;
        /// <summary>0 - リーダーフラグ</summary>
        protected bool mIsLeader;
        /// <summary>0 - プレイヤーフラグ</summary>
        protected bool mIsPlayer;
        /// <summary>0 - カード情報</summary>
        protected Data.Player.Card mCard;
        /// <summary>0 - カードID</summary>
        protected String mCardId;
        /// <summary>0 - 名前</summary>
        protected String mName;
        /// <summary>0 - レベル</summary>
        protected Int32 mLevel;

        // 種族・属性
        /// <summary>0 - 種族</summary>
        protected Const.CharaRace mRace;
        /// <summary>0 - 属性</summary>
        protected Const.CharaAttribute mAttribute;

        // 基礎値
        /// <summary>0 - HP</summary>
        protected Single mMaxHp;
        /// <summary>0 - 素早さ</summary>
        protected Single mAgility;
        /// <summary>0 - 最大奮起ポイント</summary>
        protected Int32 mMaxVitality;
        /// <summary>0 - リカバー</summary>
        protected Single mRecover;
        /// <summary>0 - 待機中の経過時間タイマー</summary>
        protected Single mReturnTimer;
        /// <summary>0 - 有利判定マスク</summary>
        protected Boolean[] mMatchPositionList;
        /// <summary>0 - 気力上昇に必要なコスト</summary>
        protected Int32[] mStrengthCostList;

        // アセット
        /// <summary>0 - 奥義カットインプレハブ</summary>
        protected GameObject mSkillCutinPrefab;
        /// <summary>0 - 奥義カットインアニメーター</summary>
        protected Animator mSkillCutinAnimator;
        /// <summary>0 - HPゲージスクリプト</summary>
        protected CharacterHpGauge mCharacterHpGauge;
        /// <summary>0 - フェイスアイコンテクスチャ</summary>
        protected Texture2D mFaceIconTexture;
        /// <summary>0 - 共闘カットインテクスチャ</summary>
        protected Texture2D mUnisonCutInImage;

        // 補正値
        /// <summary>0 - HPの補正倍率</summary>
        protected Single mHitpointRate;
        /// <summary>0 - 攻撃力の補正倍率</summary>
        protected Single mAttackRate;
        /// <summary>0 - 防御力の補正倍率</summary>
        protected Single mDefenseRate;
        /// <summary>0 - 素早さの補正倍率</summary>
        protected Single mAgilityRate;
        /// <summary>0 - リカバーの補正倍率</summary>
        protected Single mRecoverRate;
        /// <summary>0 - 共闘確立の補正倍率</summary>
        protected Single mUnisonRate;
        /// <summary>0 - 奮起ｐの補正倍率</summary>
        protected Single mVitalityRate;

        // アセット
        /// <summary>0 - キャラクター出陣時の音声</summary>
        protected AudioClip mVoiceSortie;
        /// <summary>0 - キャラクター勝利時の音声</summary>
        protected AudioClip mVoiceFinish;
        /// <summary>0 - キャラクター死亡時の音声</summary>
        protected AudioClip mVoiceDeath;
        /// <summary>0 - 必殺音声</summary>
        protected AudioClip mVoiceSpecialSkill;
        /// <summary>0 - 奥義情報</summary>
        protected SpecialSkill mSpecialSkill;
        /// <summary>0 - 共闘の音声</summary>
        protected AudioClip mVoiceUnisonAttack;

        /// <summary>0 - 挙動名</summary>
        protected String[] mMotionKeyNameList;
        /// <summary>0 - 挙動別のアクションデリゲート</summary>
        protected Action<BattlePvpScene>[] mActionDelegateList;
        /// <summary>0 - 深度初期値</summary>
        protected Int32[] mOriginalDepthValues;
        /// <summary>0 - UISprite</summary>
        protected UISprite[] mSprites;

        /// <summary>0 - リーダースキル適用状態</summary>
        protected Boolean[] mIsAffectedLeaderSkill;

        /// <summary>0 - アニメーター</summary>
        protected Animator mAnimator;

        /// <summary>0 - ポジションID</summary>
        protected Int32 mPositionId = 0;
        /// <summary>0 - 奮起ポイント</summary>
        protected Int32 mVitality = 0;
        /// <summary>0 - 攻撃力</summary>
        protected Int32 mAttack = 0;
        /// <summary>0 - 防御力</summary>
        protected Int32 mDefence = 0;
        /// <summary>0 - HP</summary>
        protected Int32 mHp = 0;
        /// <summary>0 -前回のHP</summary>
        protected Int32 mPrevHp;
        /// <summary>0 - リカバー端数</summary>
        protected Single mRecoverTemp = 0;
        /// <summary>0 - 毒ダメージ端数</summary>
        protected Single mPoisonDamageTemp = 0;
        /// <summary>0 - 共闘確率</summary>
        protected Int32 mUnison = 0;
        /// <summary>0 - 気力</summary>
        protected Int32 mStrengthLevel = 0;
        /// <summary>0 - 気力ポイント</summary>
        protected Single mLevelUpTimer = 0f;
        /// <summary>0 - 最終アクション時間</summary>
        protected Single mLastAttackTime;
        /// <summary>0 - リーダースキルによるHP増加適用状態</summary>
        protected Boolean mIsHpIncreasingLeaderSkill;

        /// <summary>0 - 状態</summary>
        protected Int32 mStatus;
        /// <summary>0 - 強制状態変更フラグ</summary>
        protected Boolean mIsFourceChangeStatus = false;

        /// <summary>0 - 行動ロック</summary>
        protected Boolean mIsLockTick;
        /// <summary>0 - 前衛判定</summary>
        protected Boolean mIsFront;
        /// <summary>0 - 死亡判定</summary>
        protected Boolean mIsCheckedAliveState;
        /// <summary>0 - 死亡命令発行フラグ</summary>
        protected Boolean mIsSentDeadCommand;
        /// <summary>0 - アニメーション開始時間</summary>
        protected Single mAnimStartTime;
        /// <summary>0 - アニメーション長さ</summary>
        protected Single mAnimLength;
        /// <summary>0 - シャッフル用ベクトル</summary>
        protected Vector3 mShuffleVec;
        /// <summary>0 - 移動先</summary>
        protected Vector3 mMovingPos;
        /// <summary>0 - ターゲット位置</summary>
        protected Int32 mTargetPositionId;
        /// <summary>0 - 毒被弾</summary>
        protected Boolean mIsPoison;
        /// <summary>0 - 攻撃封印</summary>
        protected Boolean mIsLockAttack;
        /// <summary>0 - 間接アタック時に適用されるミス率</summary>
        protected Single mBlindMissRate;
        /// <summary>0 - 道連れなどで現在のAGIが減少値</summary>
        protected Int32 mUnisonCorrectValue;
        /// <summary>0 - プレイ済み勝利セリフ</summary>
        protected Boolean mIsPlayFinishVoice;
        /// <summary>0 - を抽出済みのターゲット(必殺用)</summary>
        protected List<CharacterAbstract> mSpecialAttackTargetList;
        #endregion

        #region Abstract
        /// <summary>
        /// キャラクターが所属する自パーティーのPartyインスタンスを取得
        /// </summary>
        public abstract Party GetParty();
        /// <summary>
        /// キャラクターが所属する相手パーティーのPartyインスタンスを取得
        /// </summary>
        public abstract Party GetOpponentParty();
        /// <summary>
        /// 描画深度の最大値を取得
        /// </summary>
        /// <returns>深度</returns>
        protected abstract int GetBaseDepth();
        /// <summary>
        /// アニメータースロットのインデックスを取得
        /// </summary>
        /// <returns>アニメータースロットのインデックス</returns>
        protected abstract int GetAnimatorIndex();
        /// <summary>
        /// リーダースキルインスタンスを取得
        /// </summary>
        /// <param name="main">メインクラス</param>
        /// <returns>リーダースキルインスタンス</returns>
        protected abstract LeaderSkill GetLeaderSkill(BattlePvpScene main);
        /// <summary>
        /// 相手パーティー、もしくは自パーティーリストの取得
        /// </summary>
        /// <returns></returns>
        protected abstract List<CharacterAbstract> GetOpponentList();
        /// <summary>
        /// プレイヤー情報の取得
        /// </summary>
        /// <returns></returns>
        protected abstract BeginPvpBattleResponse.PlayerBattleInfo GetBattleInfo(BeginPvpBattleResponse response);
        /// <summary>
        /// ポジション→方向セット
        /// </summary>
        /// <returns></returns>
        protected abstract string[][] GetPositionDirectionTable();
        /// <summary>
        /// 立ち位置配列を取得
        /// </summary>
        /// <returns>配列</returns>
        protected abstract GameObject[] GetStandingPositionArray();
        #endregion

        #region MonoBehaviour
        /// <summary>
        /// Captures each child UISprite's starting depth once, so UpdateDepth can always add its
        /// base to the original values instead of compounding earlier offsets.
        /// </summary>
        protected virtual void Awake()
        {
            // Random per-instance value in [0, Int32.MaxValue), since the int overload of
            // Random.Range excludes its maximum.
            this.mStatusMask = UnityEngine.Random.Range(0, Int32.MaxValue);
            var sprites = this.mSprites = this.GetComponentsInChildren<UISprite>();
            var spriteCount = sprites.Length;
            var depths = new Int32[spriteCount];
            for (var index = 0; spriteCount > index; index++)
            {
                depths[index] = sprites[index].depth;
            }
            this.mOriginalDepthValues = depths;
        }
        /// <summary>
        /// The HP gauge and the skill cut-in are separate instances created by AttachHpGauge and
        /// SetSkillCutinParent; the cut-in lives under another parent, so it would outlive this
        /// character if not destroyed here.
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (null != this.mCharacterHpGauge)
            {
                GameObject.Destroy(this.mCharacterHpGauge.gameObject);
                this.mCharacterHpGauge = null;
            }
            if (null != this.mSkillCutinAnimator)
            {
                GameObject.Destroy(this.mSkillCutinAnimator.gameObject);
                this.mSkillCutinAnimator = null;
            }
            // Status effect visuals are destroyed and the list emptied; the remaining assignments
            // drop references to assets and master-derived data.
            foreach (var ef in this.mStatusEffectList)
            {
                ef.DestroyObject();
            }
            this.mStatusEffectList.Clear();

            this.mAnimator = null;
            this.mSkillCutinPrefab = null;
            this.mFaceIconTexture = null;
            this.mUnisonCutInImage = null;
            this.mVoiceDeath = null;
            this.mVoiceFinish = null;
            this.mVoiceSortie = null;
            this.mVoiceSpecialSkill = null;
            this.mVoiceUnisonAttack = null;

            this.mIsAffectedLeaderSkill = null;
            this.mSpecialSkill = null;
            this.mStrengthCostList = null;
            this.mMatchPositionList = null;

            this.mMotionKeyNameList = null;
            this.mOriginalDepthValues = null;
            this.mSprites = null;
        }
        #endregion

        #region Public Method
        /// <summary>
        /// キャラクターを表示する
        /// </summary>
        public void Show()
        {
            // A last attack time of Single.MaxValue makes "now minus last attack" negative, so no
            // attack can trigger until SetStatus(STATE_SORTIE) sets a real time.
            this.mLastAttackTime = Single.MaxValue;
            // -1 means no state yet; SetStatus assigns the real state after Show returns.
            this.mStatus = -1;
            this.mIsFourceChangeStatus = false;
            this.mEnabled = true;
            this.gameObject.SetActive(true);
        }
        /// <summary>
        /// キャラクターを隠す
        /// </summary>
        public void Hide()
        {
            // mEnabled and the active flag are cleared together, and the status returns to -1 as
            // in Show.
            mStatus = -1;
            this.mEnabled = false;
            this.gameObject.SetActive(false);
        }
        /// <summary>
        /// 深度を初期化する
        /// </summary>
        public void UpdateDepthDefault()
        {
            // The base depth comes from the subclass, so each side can stack its sprites in its
            // own depth range.
            this.UpdateDepth(this.GetBaseDepth());
        }
        /// <summary>
        /// 深度を更新する
        /// </summary>
        /// <param name="baseDepth">基準深度</param>
        public void UpdateDepth(Int32 baseDepth)
        {
            // Each sprite gets its original depth plus the base. Example: a sprite captured at
            // depth 3 with base 100 becomes 103, and calling again with 100 still gives 103.
            var sprites = this.mSprites;
            var spriteCount = sprites.Length;
            var depths = this.mOriginalDepthValues;
            for (var index = 0; spriteCount > index; index++)
            {
                sprites[index].depth = depths[index] + baseDepth;
            }
        }

        /// <summary>
        /// セットアップを行う
        /// </summary>
        /// <param name="localId">0 - 自キャラクター NPCインスタンス上で管理している自分のID</param>
        /// <param name="memberId">配列順インデックス</param>
        /// <param name="shellObject">キャラクターのGameObject</param>
        /// <param name="card">カード情報</param>
        /// <param name="loader">AssetLoader</param>
        /// <param name="response">バトル開始APIのレスポンス</param>
        public virtual void Setup(Int32 localId, Int32 memberId, GameObject shellObject, Data.Player.Card card, AssetLoader loader, BeginPvpBattleResponse response = null)
        {
            // The card id keys the card master; motion and voice masters are found through ids
            // stored on that record.
            var masterCard = MasterData.Get<MstCardInfo>(card.CardId);
            var masterCharaStatus = card.GetMaster();
            var masterMotion = MasterData.Get<MstCardMotion>(masterCard.mci_motion_id.ToString());
            // A voice id of 0 means no voice record, which leaves all voice clips null below.
            var masterVoice = (masterCard.mci_voice_id != 0) ? MasterData.Get<MstCardVoice>(masterCard.mci_voice_id.ToString()) : null;

            // インスタンスのリファレンスを渡す
            this.mShellObject = shellObject;
            // 初期化
            this.LocalId = localId;
            this.mCard = card;
            this.CardId = card.CardId;
            this.Name = masterCard.mci_name;
            this.Level = card.Level;
            // The master values are one higher than the enum values, so master 1 becomes enum
            // value 0.
            this.Race = (Const.CharaRace)(masterCard.mci_race - 1);
            this.Attribute = (Const.CharaAttribute)(masterCard.mci_attribute_id - 1);
            // Master agility is divided by 1000. Example: 1200 becomes 1.2, used as the seconds
            // between attacks before corrections.
            this.Agility = (Single)(masterCharaStatus.mcs_agility) / 1000;
            // 最大奮起ポイント
            this.MaxVitality = (Int32)masterCharaStatus.mcs_vitality;
            // 最大HPの設定
            this.MaxHp = (Int32)card.GetHitpoint();
            // HP starts full; MaxHp was truncated to a whole number on the line above.
            this.Hp = (Int32)this.MaxHp;
            // 状態異常でのHP回復力:発動時回復力 * Const.PVP_BATTLE_HEAL_POINT(回数補正)
            this.mRecover = (Single)card.GetRecover() * Const.PVP_BATTLE_HEAL_POINT;

            // Base unison rate from the card. The Unison getter later adds status-effect
            // corrections and strength and leader multipliers.
            this.mUnison   = (Int32)card.GetUnison();//リストで見えてる倍率分に含まれる倍率補正とは別にAGI補正がかかる共闘確率

            // ElementAt(LocalId) picks the LocalId-th entry of party_info in its enumeration
            // order, so LocalId must be smaller than the number of entries.
            var members = this.GetBattleInfo( response ).pvp_party.party_info.ElementAt(this.LocalId).Value;
            // The leader flag is only taken from a real response.
            if( null != response )
            {
                this.IsLeader = (members.leader == 1 ) ? true : false;
            }
            // The starting position comes from the server. At sortie during ON_GAME, SetStatus may
            // replace it with the first free slot.
            this.mPositionId = members.position_id;
            this.Attack = (Int32)card.GetAttack();
            this.Defence = (Int32)card.GetDefense();
            // Zeroing the start times marks the timed attack, defense and agility buffs as
            // inactive for the Corrected* getters.
            this.AttackUpStartTime = 0;
            this.AttackUpTime = 0;
            this.AttackUpRate = 0;
            this.DefenseUpStartTime = 0;
            this.DefenseUpTime = 0;
            this.DefenseUpRate = 0;
            this.AgilityUpStartTime = 0;
            this.AgilityUpTime = 0;
            this.AgilityUpRate = 0;
            // Each flag is true when the matching master best-place column is non-zero.
            this.mMatchPositionList = new[]{
                    (masterCard.mci_best_place_flont1 != 0), //1
				    (masterCard.mci_best_place_side1 != 0), //2
				    (masterCard.mci_best_place_behind1 != 0), //3
				    (masterCard.mci_best_place_behind2 != 0), //4
				    (masterCard.mci_best_place_side2 != 0), //5
				    (masterCard.mci_best_place_flont2 != 0) //6
                };
            // The sixth entry repeats the level-5 cost so UpdateStatus can read index 5 once the
            // level reaches 5 without going out of range.
            this.StrengthCostList = new[]{
                    (Int32)masterCard.mci_sortiecost_lv1,
                    (Int32)masterCard.mci_sortiecost_lv2,
                    (Int32)masterCard.mci_sortiecost_lv3,
                    (Int32)masterCard.mci_sortiecost_lv4,
                    (Int32)masterCard.mci_sortiecost_lv5,
                    (Int32)masterCard.mci_sortiecost_lv5
                };
            // The strengthen table is static, so it is built by the first Setup and shared by
            // every character afterwards.
            if (mMstBattleCharaStrengthen == null)
            {
                var tql = new List<MstBattleCharaStrengthen>(
                            MasterData.All<MstBattleCharaStrengthen>()
                                .ToList());
                // A synthetic level-0 row with every rate at 100, meaning ×1.0, is added so that
                // strength level 0 has neutral multipliers.
                tql.Add(new MstBattleCharaStrengthen()
                {
                    mbcs_level = 0,
                    mbcs_agility_rate = 100,
                    mbcs_attack_rate = 100,
                    mbcs_defense_rate = 100,
                    mbcs_hitpoint_rate = 100,
                    mbcs_recover_rate = 100,
                    mbcs_unison_rate = 100,
                    mbcs_vitality_rate = 100
                });
                // After sorting by level, CalcRate indexes the array directly by strength level,
                // so index N holds the Nth row in ascending level order and row 0 is the synthetic
                // one.
                var mstBaCharaSrThe = tql.ToArray();
                // Math.Sign turns the level difference into -1, 0 or 1 for the comparison.
                Array.Sort(mstBaCharaSrThe,
                    (
                        (MstBattleCharaStrengthen a, MstBattleCharaStrengthen b) =>
                            Math.Sign((Int32)(a.mbcs_level - b.mbcs_level))
                        )
                    );
                //気力による倍率補正ここまで
                mMstBattleCharaStrengthen = mstBaCharaSrThe;
            }

            // Every character starts at strength level 0 with all multipliers at 1.0.
            this.CalcRate(0);

            // 特殊能力セットアップ
            var mstSp = GetSpecialSkill(masterCard, ( card.SkillLevel - 1));
            // SkillLevel is one-based, hence the minus one on the line above for the four special
            // skill ids. EffectType is stored one lower than the master value, EffectTime converts
            // milliseconds to seconds, HitRate converts a percentage to a fraction, and
            // AttackTarget indexes the candidate table in GetSpecialAttackCandidateArray.
            var spSkill = new SpecialSkill();
            // 名称
            spSkill.Name = mstSp.mss_name;
            // Lv
            spSkill.Level = card.SkillLevel;
            // 特殊能力の効果タイプ
            spSkill.EffectType = (Int32)mstSp.mss_effect1 - 1;
            // 効果を決める係数
            spSkill.EffectValue = mstSp.mss_effect1_param;
            // 持続時間
            spSkill.EffectTime = mstSp.mss_effect2 / (Single)1000.0;
            // 重ね掛けの可否
            spSkill.AllowOverlap = mstSp.mss_effect2_param;
            // 対象
            spSkill.EffectTarget = (Int32)mstSp.mss_effect3;
            // 必殺キック名
            spSkill.MotionKey = null;
            // 攻撃対象
            spSkill.AttackTarget = (Int32)mstSp.mss_effect4;
            // 発動率
            spSkill.HitRate = mstSp.mss_effect3_param / (Single)100.0;
            // 奥義クリップ名
            spSkill.VoiceKey = mstSp.GetVoiceKey();
            //アニメーション名セットアップ
            this.mSpecialSkill = spSkill;
            // Indexed by state. Patterns are passed to String.Format, where {0} is the position id
            // and {1} is the attack direction or the special skill level. Example: an attack key
            // "Atk" at position 3 toward "Left" becomes "Atk3Left", and the special key gets "Lv2"
            // at skill level 2.
            this.mMotionKeyNameList = new String[]{
                masterMotion.mcm_sortie_motion_key,
                masterMotion.mcm_wait_motion_key,
                masterMotion.mcm_attack_motion_key + "{0}{1}",
                mstSp.mss_motion_key + "Lv{1}",
                masterMotion.mcm_unison_attack_motion_key + "{0}",
                masterMotion.mcm_down_motion_key + "{0}",
                masterMotion.mcm_down_motion_key + "{0}",
                masterMotion.mcm_death_motion_key + "{0}"
            };
            // 音声取得
            if (null != masterVoice)
            {
                // GetAudioClip returns null for a null key instead of asking the loader, so a
                // voice record with missing keys leaves those clips null.
                this.mVoiceSortie = this.GetAudioClip(masterVoice.GetSortieVoiceKey(), loader);
                this.mVoiceFinish = this.GetAudioClip(masterVoice.GetFinishVoiceKey(), loader);
                this.mVoiceDeath = this.GetAudioClip(masterVoice.GetDeathVoiceKey(), loader);
                this.mVoiceUnisonAttack = this.GetAudioClip(masterVoice.GetUnisonVoiceKey(), loader);
                // The special skill voice key comes from the skill master, not from the voice
                // record, but it is only loaded when a voice record exists.
                this.mVoiceSpecialSkill = this.GetAudioClip(this.mSpecialSkill.VoiceKey, loader);
            }
            // 顔画像・共闘時立ち絵・必殺技演出セットアップ
            this.mFaceIconTexture = (Texture2D)loader.Get(masterCard.GetIconPath());
            // The assets must already be in the loader; each cast fails if the stored object has
            // another type.
            this.mUnisonCutInImage = (Texture2D)loader.Get(masterCard.GetUnisonCutinPath());
            // Only the prefab is kept here; SetSkillCutinParent instantiates it later.
            this.mSkillCutinPrefab = (GameObject)loader.Get<GameObject>(masterCard.GetSkillCutinPath());

            // デリゲートリストセットアップ
            this.mActionDelegateList = new Action<BattlePvpScene>[]{
                this.SortieDelegate ,
                null ,
                this.AttackDelegate ,
                this.WaitAnimationDelegate ,
                this.WaitAnimationDelegate ,
                this.StunDelegate ,
                this.ShuffleDelegate ,
                this.DeadDelegate
            };

            // The subclass's animator index picks which controller from the AnimatorContainer
            // drives this character.
            var animator = this.mAnimator = this.GetComponent<Animator>();
            var ac = this.GetComponent<AnimatorContainer>();
            animator.runtimeAnimatorController = ac.Controllers[this.GetAnimatorIndex()];

            // Animation events from the dispatcher arrive at HitMarkAnimationEvent, which turns
            // hit frames into the static OnAttack, OnUnisonAttack and OnSpecialAttack hooks.
            var dp = this.GetComponent<AnimationEventDispatcher>();
            dp.SetCallback(this.HitMarkAnimationEvent);

            // The character counts as dead until its sortie animation ends, so SetStatus rejects
            // any state other than STATE_SORTIE before then.
            this.mIsCheckedAliveState = true;
        }

        /// <summary>
        /// 親を設定
        /// </summary>
        /// <param name="parent">設定する親</param>
        /// <param name="child">設定する子</param>
        /// <param name="layer">レイヤー名</param>
        public void SetParent(GameObject parent, GameObject child = null, String layer = null)
        {
            // With no child, the shell object is the one reparented.
            var go = mShellObject;
            if (null != layer)
            {
                // The layer goes on the child when one is given, otherwise on the shell object,
                // and is set before reparenting.
                this.SetLayer(layer, child);
            }
            if (null != child)
            {
                go = child;
            }
            // Local position and scale are reset so the object sits exactly on the parent's anchor
            // at unit scale.
            go.transform.parent = parent.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
        }

        /// <summary>
        /// レイヤーを設定
        /// </summary>
        /// <param name="layer">レイヤー名</param>
        /// <param name="target">対象オブジェクト</param>
        public void SetLayer(String layer, GameObject target = null)
        {
            var go = this.mShellObject;
            if (null != target)
            {
                go = target;
            }
            // NGUITools.SetChildLayer applies the layer to the object and all of its children.
            NGUITools.SetChildLayer(go.transform, LayerMask.NameToLayer(layer));
        }
        /// <summary>
        /// 必殺カットインをセットアップ
        /// </summary>
        /// <param name="parent">親となる要素</param>
        public void SetSkillCutinParent(GameObject parent)
        {
            // The cut-in is placed under the given parent, not under this character, and moved to
            // the "BattleFront" layer; OnDestroy destroys it separately.
            var instance = NGUITools.AddChild(parent, this.mSkillCutinPrefab);
            this.SetLayer("BattleFront", instance);
            // The Animator is kept so the cut-in can be played through SkillCutinAnimator.
            this.mSkillCutinAnimator = instance.GetComponent<Animator>();
        }
        /// <summary>
        /// HPゲージを親にアタッチ
        /// </summary>
        /// <param name="prefab">プレハブ</param>
        public void AttachHpGauge(GameObject prefab)
        {
            var instance = NGUITools.AddChild(this.gameObject, prefab);
            var ctrl = this.mCharacterHpGauge = instance.GetComponent<CharacterHpGauge>();
            // The gauge is initialised with the attribute, local id, own party and side.
            ctrl.Initialize(this.Attribute, this.LocalId, this.GetParty(), this.IsPlayer);
        }

        /// <summary>
        /// レベルに適した奥義情報を取得する
        /// </summary>
        /// <param name="mci"></param>
        /// <param name="skillLevel"></param>
        /// <returns></returns>
        public static MstSpecialSkill GetSpecialSkill(MstCardInfo mci, Int32 skillLevel)
        {
            // skillLevel is zero-based: 0 selects the first special skill id and 3 the fourth; any
            // other value throws IndexOutOfRangeException.
            var mstSpIds = new[]{
                mci.mci_specialskill1_id,
                mci.mci_specialskill2_id,
                mci.mci_specialskill3_id,
                mci.mci_specialskill4_id
            };
            // Ids are converted to strings because the master lookup is keyed by string.
            var mstSp = MasterData.Get<MstSpecialSkill>(mstSpIds[skillLevel].ToString());
            return mstSp;
        }
        /// <summary>
        /// AnimationNameを返す
        /// </summary>
        /// <param name="state">state</param>
        /// <param name="param">パラメータ</param>
        protected String GetMotionKeyName(Int32 state, params Int32[] param)
        {
            // Fills the pattern for a state with the given values. Example: attack pattern
            // "Atk{0}{1}" with (3, "Left"-style values) resolves by position then second argument.
            return String.Format(this.mMotionKeyNameList[state], param);
        }

        /// <summary>
        /// AudioClipインスタンスを取得
        /// </summary>
        /// <param name="key">キー</param>
        /// <param name="loader">AssetLoader</param>
        /// <returns>AudioClip</returns>
        protected AudioClip GetAudioClip(String key, AssetLoader loader)
        {
            // A null key gives a null clip without touching the loader.
            return (null == key) ? null : (AudioClip)loader.Get(key);
        }

        /// <summary>
        /// 最終アクション時間を設定する
        /// </summary>
        /// <param name="time">設定する値</param>
        public void SetLastAttackTime(Single time)
        {
            // UpdateStatus measures the attack interval from this time, so setting it to now makes
            // the character wait a full CorrectedAgility before attacking again.
            this.mLastAttackTime = time;
        }

        /// <summary>
        /// アタックを呼び出し
        /// </summary>
        public void NormalAttack()
        {
            // mTargetPositionId was chosen when SetStatus entered STATE_ATTACK.
            var opponentParty = this.GetOpponentParty();
            var opponents = opponentParty.CharacterList;
            // The target must still stand at that position and be alive; if it died or moved
            // meanwhile, no damage is dealt.
            var to = opponents.FirstOrDefault(p => p.PositionId == mTargetPositionId && p.IsAlive);
            if (null != to)
            {
                var dmg = this.AttackTo(to);
                // Reports the dealt damage, which is 0 when the attack missed or the game is not
                // running.
                if (null != OnDamaged)
                {
                    OnDamaged(dmg);
                }
            }
        }

        /// <summary>
        /// 属性補正の計算。相性が良い時はさらに威力が上がる仕様
        /// </summary>
        /// <param name="toAttr">攻撃される側の属性</param>
        /// <param name="fromAttr">攻撃する側の属性</param>
        public Single GetAttrBonus(Const.CharaAttribute toAttr, Const.CharaAttribute fromAttr)
        {
            // Returns 1.0 when neither relation holds.
            var controller = BattlePvpScene.Instance.Controller;
            float attrBonus = 1f;
            float stsEffectValue = 0;
            // ATTR_BUFF_TBL holds, per defender attribute, the attacker attribute that is strong
            // against it in column 0 and weak in column 1.
            if (Const.ATTR_BUFF_TBL[(Int32)toAttr, 0] == (Int32)fromAttr)
            {
                attrBonus = Const.ATTR_BONUS_STRONG;
                if (controller.AttrBonusEnabled && controller.AttrBonusAttributeId == (Int32)fromAttr)
                {
                    stsEffectValue = (Single)controller.AttrBonusStrongValue / 100;
                }
            }
            else if (Const.ATTR_BUFF_TBL[(Int32)toAttr, 1] == (Int32)fromAttr)
            {
                // The event bonus is added only when the controller's bonus attribute matches the
                // attacker's. Example: strong relation with AttrBonusStrongValue 20 returns
                // ATTR_BONUS_STRONG + 0.2.
                attrBonus = Const.ATTR_BONUS_WEAK;
                if (controller.AttrBonusEnabled && controller.AttrBonusAttributeId == (Int32)fromAttr)
                {
                    stsEffectValue = (Single)controller.AttrBonusWeakValue / 100;
                }
            }
            // The bonus is added to the multiplier, not multiplied into it.
            return attrBonus + stsEffectValue;
        }

        /// <summary>
        /// 奥義攻撃処理
        /// </summary>
        public void SpecialAttackTo()
        {
            // Targets come from the AttackTarget table and are filtered to living characters, then
            // damage, status effects and a strength reset follow in that order.
            PvpController controller = BattlePvpScene.Instance.Controller;
            var myParty = this.GetParty();
            var opponentParty = this.GetOpponentParty();
            var mstSp = this.mSpecialSkill;

            // 攻撃対象取得
            int[] targetPositions = this.GetSpecialAttackCandidateArray(opponentParty.CharacterList);

            // 奥義ヒット処理
            List<CharacterAbstract> targets = mSpecialAttackTargetList = opponentParty.CharacterList.Where(c => targetPositions.Any(p => p == c.PositionId && c.IsAlive)).ToList();
            // 攻撃倍率指定
            var attackRate = mstSp.EffectType == 4 ? mstSp.EffectValue / 100f : 1.0f;
            // Effect type 4 scales damage by EffectValue as a percentage; every other type starts
            // at 1.0. Both are then scaled by SPECIAL_ATTACK_RATE.
            attackRate *= Const.SPECIAL_ATTACK_RATE;
            float constant = 0;
            // 固定ダメージ
            if (mstSp.EffectType == 14)
            {
                // Effect type 14 deals EffectValue as fixed damage, bypassing attack, defense and
                // attribute bonus in AttackTo.
                constant = mstSp.EffectValue;
            }

            // 平均分割ダメージ策定
            if (mstSp.EffectType >= 15 && mstSp.EffectType <= 21)
            {
                // Types 15 to 21 replace the rate entirely with an even split and drop
                // SPECIAL_ATTACK_RATE. Example: three targets each take a third of normal damage;
                // with no targets the rate is 0.
                attackRate = targets.Count > 0 ? 1.0f / targets.Count : 0;
            }

            // Results are kept in hitTargetOpponents and also stored in mSpecialAttackTargetList
            // for later use.
            var hitTargetOpponents = new List<CharacterAbstract>();
            targets.ForEach(p =>
            {
                var hit = this.AttackTo(p, attackRate, constant);
                // Only targets that took damage go into the hit list, so misses receive no status
                // effect below.
                if (hit != 0)
                {
                    hitTargetOpponents.Add(p);
                }
                // The damage effect is shown for every target, misses included.
                controller.ShowDamageEffect(this, p, true);
            });

            // 状態異常生成
            opponentParty.SetStatusEffect(mstSp, myParty, opponentParty, targetPositions, hitTargetOpponents, this, this.IsPlayer);

            // 気力をリセット
            this.StrengthLevel = 0;
            // Assigning StrengthLevel through the property also resets the multipliers to level 0
            // through CalcRate; clearing the timer restarts progress toward level 1.
            this.mLevelUpTimer = 0;
        }
        /// <summary>
        /// 共闘小キック（全体ヒット）にて被弾処理
        /// </summary>
        /// <param name="totalAttack">総攻撃力</param>
        /// <param name="attribute">攻撃側属性</param>
        public void DamageFromUnison(Int32 totalAttack, Const.CharaAttribute attribute)
        {
            // Outside ON_GAME no damage is applied.
            var controller = BattlePvpScene.Instance.Controller;
            if (controller.Status == PvpController.GameStatus.ON_GAME)
            {
                var party = this.GetParty();
                var def = CorrectedDefense;
                var attrbonus = this.GetAttrBonus(this.mAttribute, attribute);
                // This character is the defender here, so its own attribute is passed as the
                // defender side of the attribute lookup.
                totalAttack = (Int32)(totalAttack * attrbonus);
                // The int overload excludes its maximum, so the swing is -19 to 19.
                var waveDmg = UnityEngine.Random.Range(-19, 20);
                float dmg = totalAttack - def / 5f + waveDmg;
                // Damage never falls below 1. Example: total attack 500 with bonus 1.0 against
                // defense 300 gives 500 - 60 = 440, plus the swing.
                if (dmg <= 0)
                {
                    dmg = 1;
                }

                this.Hp -= (Int32)dmg;
                // Damage taken also raises vitality, which drives the stun check in UpdateStatus.
                this.mVitality += (Int32)dmg;
                party.TotalIncomingDamage += (Int32)dmg;

                // The pop is drawn as strong when the multiplier reaches ATTR_BONUS_STRONG.
                BattlePvpScene.Instance.ShowDamagePop((Int32)dmg, this.gameObject, Const.ATTR_BONUS_STRONG <= attrbonus);
            }
        }

        /// <summary>
        /// 状態異常を設定
        /// </summary>
        /// <param name="state">状態異常の状態</param>
        /// <param name="length">効果時間</param>
        /// <param name="param">効果</param>
        /// <param name="type">付与されて来る値(0:ステータス効果更新,1:ステータス効果上書き,2:クリア)</param>
        public void SetStatusEffect(Int32 state, Single length, Single param, Int32 type)
        {
            // A pooled instance is always taken and added at the end; type only decides what
            // happens to existing effects first.
            var main = BattlePvpScene.Instance;
            var controller = main.Controller;
            var ef = controller.StatusEffectManager.GetNextInstance();

            // Type 0 restarts the timer of existing effects with the same state, type 1 expires
            // them, and type 2 expires every existing effect whose Type is 2, whatever its state.
            if (type == 0)
            {
                // 効果時間更新
                this.mStatusEffectList.Where(e => e.State == state).ToList().ForEach(e =>
                {
                    e.StartTime = UnityEngine.Time.time;
                    e.TimeLength = length;
                });
            }
            else if (type == 1)
            {
                // 残り効果時間を0秒にして上書きさせる
                mStatusEffectList.Where(e => e.State == state).ToList().ForEach(e => e.TimeLength = 0);
            }
            else if (type == 2)
            {
                // クリア指定の効果は残り時間を0秒にする
                mStatusEffectList.Where(e => e.Type == 2).ToList().ForEach(e => e.TimeLength = 0);
            }
            // The new effect is not yet initialised; UpdateStatus applies its start effect on the
            // next update.
            ef.Set(gameObject, state, length, param, type);
            this.mStatusEffectList.Add(ef);
        }

        /// <summary>
        /// ポジション変更を適用
        /// </summary>
        /// <param name="newPosition">シャッフル後ポジション</param>
        public void ShufflePosition(Int32 newPosition)
        {
            // Only the id changes; the movement itself is done by ShuffleDelegate.
            this.mPositionId = newPosition;
        }

        /// <summary>
        /// ポジションロテーション
        /// </summary>
        /// <param name="dir">方向(右回りが正、左回りが負)</param>
        public void RotatePosition(Int32 dir)
        {
            // When attacking, the last attack time moves one second later, delaying the next
            // attack by that much.
            if (this.mStatus == STATE_ATTACK)
            {
                // ++ on a Single adds 1.0.
                mLastAttackTime++;
            }
            if (dir == 0)
            {
                return;
            }
            this.mPositionId = this.GetRotatedPositionId(this.mPositionId, dir);
        }

        /// <summary>
        /// 仮想的にポジションをシャッフルした時の結果IDを返す
        /// </summary>
        /// <param name="nowPositionId">現在のポジション</param>
        /// <param name="dir">回転方向</param>
        /// <returns>回転後のポジション</returns>
        public Int32 GetRotatedPositionId(Int32 nowPositionId, Int32 dir)
        {
            // Moves exactly one slot whatever the size of dir, wrapping within 0 to 5. Example: 5
            // with +1 gives 0, 0 with -1 gives 5, 2 with +3 gives 3.
            Int32 newPosition = nowPositionId;
            if (dir != 0)
            {
                // Sign only, so a dir of 3 still moves a single slot.
                dir = Math.Sign(dir);
                newPosition += dir;
                // Stepping below 0 wraps to 5 here; the modulo below handles stepping past 5.
                if (newPosition < 0)
                {
                    newPosition = 5;
                }
                // Example: 6 % 6 gives 0.
                newPosition %= 6;
            }
            return newPosition;
        }

        /// <summary>
        /// アニメーションを使って立ち位置に移動
        /// </summary>
        /// <param name="standingPositions">立ち位置</param>
        public void MoveToStandPosition(GameObject[] standingPositions)
        {
            // Each call moves the shell a quarter of the remaining gap between this transform and
            // the target slot, so repeated calls approach the slot without ever overshooting.
            // Example: 8 units away moves 2, then 1.5, then 1.125.
            var v = standingPositions[this.mPositionId].transform.position;
            var w = base.transform.position;
            // The z coordinate is left unchanged.
            var z = new Vector3((v.x - w.x) / 4, (v.y - w.y) / 4, 0);
            mShellObject.transform.position += z;
        }

        /// <summary>
        /// 立ち位置に固定
        /// </summary>
        /// <param name="standingPositions">立ち位置</param>
        public void FixToStandPosition(GameObject[] standingPositions)
        {
            // Snaps the shell to the slot for the current position id.
            var v = standingPositions[this.mPositionId].transform.position;
            mShellObject.transform.position = v;
            // Reparenting under the slot also resets local position and scale, so the shell stays
            // on the slot if the slot moves.
            this.SetParent(standingPositions[this.mPositionId]);
        }

        /// <summary>
        /// キャラクターのエフェクトを更新
        /// </summary>
        /// <param name="main">メインクラス</param>
        public void UpdateEffect(BattlePvpScene main)
        {
            // First handles respawn after death, then re-evaluates HP-based leader skill
            // conditions and applies HP_UP effects.
            var controller = BattlePvpScene.Instance.Controller;
            // 死亡後、規定時間待ったら再出陣する
            if ((Const.PVP_BATTLE_SORTIE_REMAIN_TIME <= mReturnTimer) && (mStatus == STATE_DEAD))
            {
                // Once the return timer reaches PVP_BATTLE_SORTIE_REMAIN_TIME, a sortie state
                // change is queued to the controller instead of calling SetStatus here.
                controller.PushOpCommand(OpCommand.ChangeStatus(this, STATE_SORTIE));
                // HP is restored and vitality, the return timer and all timed buffs are cleared,
                // and the attack timer starts from now.
                this.Hp = (Int32)MaxHp;
                this.mVitality = 0;
                this.mReturnTimer = 0;
                this.SetLastAttackTime(UnityEngine.Time.time);
                AttackUpStartTime = 0;
                AttackUpTime = 0;
                AttackUpRate = 0;
                DefenseUpStartTime = 0;
                DefenseUpTime = 0;
                DefenseUpRate = 0;
                AgilityUpStartTime = 0;
                AgilityUpTime = 0;
                AgilityUpRate = 0;
            }

            // リーダースキル条件チェック
            LeaderSkill leader = GetLeaderSkill(main);
            // Loop bound comes from Cond, so Effect, EffectParam, CondParam and
            // mIsAffectedLeaderSkill must be at least this long.
            int len = leader.Cond.Length;
            var hp = MaxHp;
            for (int i = 0; i < len; i++)
            {
                // HP条件毎判定
                if (leader.Cond[i] == 0 && mPrevHp != Hp)
                {
                    // Cond 0 is an HP ratio condition, met when HP divided by truncated MaxHp is
                    // at or below CondParam. Example: Hp 300 of 1000 gives 0.3, which meets a
                    // CondParam of 0.3.
                    mIsAffectedLeaderSkill[i] = leader.Cond[i] == 0 && (float)Hp / (Int32)MaxHp <= leader.CondParam[i];
                    mPrevHp = Hp;
                }
                // リーダースキル[HP増加]対策
                if (leader.Effect[i] == (int)Const.LeaderSkillEffect.HP_UP && mIsAffectedLeaderSkill[i] && !mIsHpIncreasingLeaderSkill)
                {
                    // Max and current HP are both scaled. Example: MaxHp 1000 and Hp 500 with
                    // param 1.2 become 1200 and 600.
                    MaxHp *= leader.EffectParam[i];
                    Hp = (int)(Hp * leader.EffectParam[i]);
                }
            }
            // Any change to MaxHp in this call flips the flag, which blocks HP_UP from applying
            // again on the next call.
            if (hp != MaxHp)
            {
                mIsHpIncreasingLeaderSkill = !mIsHpIncreasingLeaderSkill;
            }
        }

        /// <summary>
        /// キャラクターのステータスを更新
        /// </summary>
        /// <param name="main">メインクラス</param>
        public void UpdateStatus(BattlePvpScene main)
        {
            // Only characters not in STATE_DEAD are updated.
            var controller = main.Controller;
            var now = UnityEngine.Time.time;

            var party = this.GetParty();

            if (this.mStatus != STATE_DEAD)
            {
                // ロックされてなくて、回転中・スタン中ではないなら気力アップ
                if (false == controller.IsLockUpdatePoint && false == party.IsRotating && STATE_STUN != mStatus && 5 > this.mStrengthLevel)
                {
                    // Strength grows only while updates are unlocked, the party is not rotating,
                    // the character is not stunned and the level is below 5. Each frame's gain is
                    // truncated to an integer. Example: speed 120 with deltaTime 0.016 adds 1
                    // (1.92 truncated).
                    this.mLevelUpTimer += (int)(Const.PVP_BATTLE_STRENGTHEN_SPEED * UnityEngine.Time.deltaTime);
                }
                // Levels up once the timer reaches the cost for the current level.
                if (mStrengthCostList[StrengthLevel] <= this.mLevelUpTimer && this.mStrengthLevel < 5)
                {
                    if (IsPlayer)
                    {
                        SoundManager.Play(SoundID.SE_0031);
                    }
                    main.PlayParamFluctuateEffect(this, "FxPvpBattleStateCharacterRunkUp");
                    // The property setter recalculates the multipliers for the new level.
                    StrengthLevel += 1;
                    this.mLevelUpTimer = 0;
                }

                // ロックされているか、攻撃封印中なら行動可能時刻の調整
                if (controller.IsLockUpdatePoint || this.mIsLockAttack)
                {
                    // Adding the frame time to the last attack time freezes the attack countdown
                    // while updates are locked or attacks are sealed.
                    this.mLastAttackTime += UnityEngine.Time.deltaTime;
                }

                // リカバ処理
                if (!IsVanguad && Hp < (int)MaxHp && IsAlive && !controller.IsLockUpdatePoint)
                {
                    // Fractional recovery builds up until a whole point can be added. Example: 12
                    // per second at deltaTime 0.05 adds 0.6, then 1.2, which heals 1 and keeps
                    // 0.2.
                    this.mRecoverTemp += CorrectedRecover * UnityEngine.Time.deltaTime;
                    if (1 <= mRecoverTemp)
                    {
                        // Only the whole part is applied and subtracted from the carry.
                        Hp += (int)mRecoverTemp;
                        mRecoverTemp -= (int)mRecoverTemp;
                        // Overheal is clamped to MaxHp and the carry discarded.
                        if ((int)MaxHp < Hp)
                        {
                            Hp = (int)MaxHp;
                            mRecoverTemp = 0;
                        }
                    }
                }

                // ステータス効果更新
                this.mStatusEffectList.ForEach(e =>
                {
                    // Each effect passes through start, ongoing and end. On its first update it
                    // applies its state: 1 raises unison, 7 seals attacks, 8 poisons, 9 sets the
                    // miss rate, 10 lowers unison.
                    if (false == e.IsInitialized)
                    {
                        // 開始処理
                        e.StartTime = now;
                        e.IsInitialized = true;
                        switch (e.State)
                        {
                            // Unison changes are followed by a party-wide recompute against the
                            // opposing party.
                            case 1:
                                // 共闘確率上昇
                                this.mUnisonCorrectValue += (int)e.Param;
                                this.GetParty().UpdateUnisonRate(this.GetOpponentParty());
                                break;
                            case 7:
                                // 攻撃封印
                                this.mIsLockAttack = true;
                                break;
                            case 8:
                                // 毒
                                this.mIsPoison = true;
                                break;
                            // Miss rate comes from a percentage Param. Example: 30 gives a 0.3
                            // chance that AttackTo misses.
                            case 9:
                                // 命中率低下
                                this.mBlindMissRate = e.Param / 100.0f;
                                break;
                            case 10:
                                // 共闘確率低下
                                this.mUnisonCorrectValue -= (int)e.Param;
                                this.GetParty().UpdateUnisonRate(this.GetOpponentParty());
                                break;
                        }
                    }
                    else if (now - e.StartTime >= e.TimeLength || false == this.IsAlive)
                    {
                        // 終了処理
                        e.IsComplete = true;
                        // An effect also ends when the character is no longer alive. Its visual is
                        // destroyed here; the pool gets it back after the loop.
                        e.DestroyObject();
                        switch (e.State)
                        {
                            case 1:
                                // The correction is set to zero outright instead of subtracting
                                // this effect's Param, clearing contributions from all unison
                                // effects.
                                this.mUnisonCorrectValue = 0;
                                this.GetParty().UpdateUnisonRate(this.GetOpponentParty());
                                break;
                            case 7:
                                this.mIsLockAttack = false;
                                break;
                            case 8:
                                this.mIsPoison = false;
                                break;
                            case 9:
                                this.mBlindMissRate = 0;
                                break;
                            case 10:
                                this.mUnisonCorrectValue = 0;
                                this.GetParty().UpdateUnisonRate(this.GetOpponentParty());
                                break;
                        }
                    }
                    else if (e.State == 8 && false == controller.IsLockUpdatePoint)
                    {
                        // 毒は持続時間内は常にダメージ判定
                        var rate = this.mRace == Const.CharaRace.HUMAN ?
                            Const.PVP_BATTLE_HUMAN_POISON_RATE :
                            Const.PVP_BATTLE_VAMPIRE_POISON_RATE;
                        // Poison takes MaxHp times Param percent times a race rate per second,
                        // built up fractionally. Example: MaxHp 1000, Param 5, rate 1.0 and
                        // deltaTime 0.02 build 1.0, so 1 HP is lost.
                        this.mPoisonDamageTemp += (int)MaxHp * (e.Param / 100.0f) * rate * UnityEngine.Time.deltaTime;
                        if (1 <= mPoisonDamageTemp)
                        {
                            // HP is not clamped at 0 here; UpdateLiveInfo deals with HP at or
                            // below zero.
                            Hp -= (int)mPoisonDamageTemp;
                            mPoisonDamageTemp -= (int)mPoisonDamageTemp;
                        }
                    }
                });

                // 終了した効果をリストから削除
                this.mStatusEffectList
                    .Where(a => a.IsComplete)
                    .ToList()
                    .ForEach(a => controller.StatusEffectManager.FreeObject(a));
                // Completed effects go back to the pool first, then the list is rebuilt without
                // them.
                this.mStatusEffectList = this.mStatusEffectList.Where(a => !a.IsComplete).ToList();

                // 決められた時間を過ぎていて、行動可能な場合は攻撃
                if (mStatus == STATE_NORMAL && IsVanguad && controller.IsAcceptCharacterAction && !party.IsRotating && !party.IsShuffling && CorrectedAgility <= (now - mLastAttackTime) && !mIsLockAttack)
                {
                    // Attacks only start from STATE_NORMAL in the front group, when the controller
                    // accepts actions, the party is neither rotating nor shuffling, the corrected
                    // interval has passed and attacks are not sealed. The state change goes
                    // through the controller's queue.
                    controller.PushOpCommand(OpCommand.ChangeStatus(this, STATE_ATTACK));
                }

                // HPが残っているのに奮起ポイントが最大値以上ならスタン状態へ
                if (Hp > 0 && this.mMaxVitality <= this.CorrectedVitality)
                {
                    // Reaching max vitality with HP left stuns the character, restarts its attack
                    // timer and empties vitality. SetStatus ignores the stun while the death-check
                    // flag is set.
                    this.SetStatus(main, STATE_STUN);
                    this.SetLastAttackTime(UnityEngine.Time.time);
                    this.mVitality = 0;
                }
            }
        }

        /// <summary>
        /// ライフ状態更新
        /// </summary>
        /// <param name="main">メインクラス</param>
        /// <returns>死亡確認の状態が切り替わった場合はtrueを返す</returns>
        public bool UpdateLiveInfo(BattlePvpScene main)
        {
            // Death runs in two phases: HP at or below 0 queues one dead state change, and once
            // SetStatus has marked the death as checked, the second branch runs the death
            // bookkeeping once.
            var isChanged = false;
            if (Hp <= 0 && false == this.mIsCheckedAliveState && false == this.mIsSentDeadCommand)
            {
                // 死亡確認の状態にする
                main.Controller.PushOpCommand(OpCommand.ChangeStatus(this, STATE_DEAD, true, true));
                // The flag stops the command from being queued again on later frames.
                mIsSentDeadCommand = true;
            }
            else if (mIsSentDeadCommand && mIsCheckedAliveState)
            {
                // 死亡コールバック処理
                if (IsPlayer)
                {
                    BattlePvpScene.PlayVoice(mVoiceDeath);
                }
                StrengthLevel = 0;
                mLevelUpTimer = 0;
                mRecoverTemp = 0;

                var opponentParty = GetOpponentParty();
                // The opponent's defeat count rises by one per death, up to
                // PVP_BATTLE_BORDER_MAX_DEFEAT_COUNT.
                if (Const.PVP_BATTLE_BORDER_MAX_DEFEAT_COUNT > opponentParty.DefeatingCount)
                {
                    opponentParty.DefeatingCount++;
                }
                // The death changes who is alive, so this party's unison rate is recomputed.
                this.GetParty().UpdateUnisonRate(opponentParty);
                this.mIsSentDeadCommand = false;
                isChanged = true;
            }

            return isChanged;
        }

        /// <summary>
        /// 毎update
        /// </summary>
        /// <param name="main">メインクラス</param>
        public void EveryUpdate(BattlePvpScene main)
        {
            // Also runs the delegate for the current state.
            var controller = main.Controller;
            if (controller.Status != PvpController.GameStatus.ON_GAME || mStatus != STATE_NORMAL || mIsLockTick)
            {
                // Outside ON_GAME, outside STATE_NORMAL or while tick-locked, the attack countdown
                // is frozen by shifting the last attack time forward.
                this.mLastAttackTime += UnityEngine.Time.deltaTime;
            }
            // Delegate slots by state: 0 sortie, 1 none, 2 attack, 3 and 4 wait, 5 stun, 6
            // shuffle, 7 dead.
            var action = this.mActionDelegateList[this.mStatus];
            if (null != action)
            {
                action(main);
            }
        }

        /// <summary>
        /// アニメーションをセットする
        /// </summary>
        /// <param name="main">メインクラス</param>
        /// <param name="status">ステータス</param>
        public void SetStatus(BattlePvpScene main, Int32 status)
        {
            // Once the character counts as dead, only a sortie can change its state.
            if (status != STATE_SORTIE && this.mIsCheckedAliveState)
            {
                //既に死んでいると判断されたキャラは動作しないようにする
                return;
            }
            var motionKeyName = this.mMotionKeyNameList[status];
            if (status == STATE_SORTIE)
            {
                // 出陣時は優先順に空いているポジションに配置される
                var pvpController = main.Controller;
                if (pvpController.Status == PvpController.GameStatus.ON_GAME)
                {
                    // Fields for this character's side are searched in SORTIE_PRIORITY_LIST order,
                    // and the first empty slot becomes the position; if none is empty, the
                    // position is kept.
                    var fields = this.IsPlayer ? pvpController.PlayerFieldInfo : pvpController.OpponentFieldInfo;
                    for (var index = 0; index < Const.SORTIE_PRIORITY_LIST.Length; index++)
                    {
                        // A null field entry marks an empty slot.
                        if (null == fields[(Int32)Const.SORTIE_PRIORITY_LIST[index]])
                        {
                            this.mPositionId = Const.SORTIE_PRIORITY_LIST[index];
                            break;
                        }
                    }
                }
                this.Show();
                this.SetParent(this.GetStandingPositionArray()[this.mPositionId]);
                // The last attack time is set up to PVP_BATTLE_FIRSTATTACK_RANGE seconds in the
                // past, so characters entering together do not all attack at once.
                this.mLastAttackTime = UnityEngine.Time.time - UnityEngine.Random.Range(0f, Const.PVP_BATTLE_FIRSTATTACK_RANGE);
                if (null != OnSortie)
                {
                    OnSortie(this);
                }
            }
            else if (status == STATE_ATTACK)
            {
                // 前衛用の攻撃アニメーションへの誘導
                var hitFlag = false;
                // Targets the first living opponent in this position's VANGUARD_POSITIONS row; for
                // rows of three candidates, PikupNearTarget keeps the first and shuffles the rest.
                var targets = this.PikupNearTarget(this.GetOpponentParty().CharacterList, VANGUARD_POSITIONS[this.mPositionId]);

                if (targets.Length >= 1)
                {
                    mTargetPositionId = targets[0];
                    // Positions without a direction row get no attack animation.
                    if (null != GetPositionDirectionTable()[mPositionId])
                    {
                        // The direction depends on own and target position. Example: from position
                        // 3 toward 2, the player table gives "Right", so the pattern becomes key +
                        // "3Right".
                        var vec = GetPositionDirectionTable()[this.mPositionId][targets[0]];
                        if (null != vec)
                        {
                            SoundManager.Play(SoundID.SE_0030);
                            motionKeyName = String.Format(motionKeyName, mPositionId, vec);
                            hitFlag = true;
                        }
                    }
                }
                // Without a target or direction the attack is dropped: the state becomes normal
                // and the attack timer restarts from now.
                if (false == hitFlag)
                {
                    // 攻撃対象なし
                    status = STATE_NORMAL;
                    this.SetLastAttackTime(UnityEngine.Time.time);
                    // Built from the normal-state pattern, because status was just changed.
                    motionKeyName = String.Format(mMotionKeyNameList[status], this.mPositionId);
                }

            }
            else if (status == STATE_SP_ATTACK)
            {
                // 奥義のレベル別のアニメーションへの誘導
                motionKeyName = String.Format(motionKeyName, this.mPositionId, this.mSpecialSkill.Level);
            }
            else
            {
                // Remaining states take only the position id in their pattern.
                motionKeyName = String.Format(motionKeyName, this.mPositionId);
                // 死亡モーションへの誘導
                if (status == STATE_DEAD && null != OnDead)
                {
                    // The death is marked as checked only when OnDead has a subscriber;
                    // UpdateLiveInfo waits on this mark before its death bookkeeping.
                    this.mIsCheckedAliveState = true;
                    OnDead(this);
                }
            }
            // State and animation are both set after the per-state branches, so a dropped attack
            // is stored as STATE_NORMAL.
            this.mStatus = status;
            // Plays the state on layer 0 from the start.
            this.mAnimator.Play(motionKeyName, 0);
            this.mAnimStartTime = UnityEngine.Time.time;
            // The length is unknown until the animator switches state, so it is held at
            // Single.MaxValue and IsAnimationEnded stays false until then.
            this.mAnimLength = Single.MaxValue;
            // UniRx delivers the next fixed update once, then the real clip length is read from
            // layer 0.
            Observable.EveryFixedUpdate().Take(1).Subscribe(_ => { this.mAnimLength = this.mAnimator.GetCurrentAnimatorStateInfo(0).length; });
        }

        /// <summary>
        /// 攻撃処理
        /// </summary>
        /// <dtl>
        /// 1.奥義の時
        ///     ・確定ダメージの時(例特功)
        ///         ・int(特功攻撃力*鞄補正*sp攻撃倍率/sp対象人数 - スバ防御/5 + 波形ゆれ)
        ///     ・攻撃値÷人数
        ///         ・int(特功攻撃力*鞄補正*sp攻撃倍率 - スバ防御/5 + 波形ゆれ)ｘ次の敵
        ///     ・前列１列目
        ///         ・int(特功攻撃力*鞄補正*sp攻撃倍率 - スバ防御/5 + 波形ゆれ)
        /// </dtl>
        /// <param name="to">ターゲット</param>
        /// <param name="rate">攻撃倍率</param>
        /// <param name="constant">固定ダメージ値(指定があった場合、自動でこの値のダメージになります)</param>
        protected Int32 AttackTo(CharacterAbstract to, Single rate = 1.0f, Single constant = 0)
        {
            // Returns the damage dealt, or 0 when missed or outside ON_GAME.
            var controller = BattlePvpScene.Instance.Controller;
            var waveDmg = 0f;
            var dmg = 0f;
            if (controller.Status == PvpController.GameStatus.ON_GAME)
            {
                if (0 < this.mBlindMissRate)
                {
                    // A hit roll is taken only when a miss rate is set. Random.Range with floats
                    // can return its maximum, so 1.0 is rerolled to keep the roll in [0, 1).
                    do
                    {
                        waveDmg = UnityEngine.Random.Range(0f, 1f);
                    } while (waveDmg == 1.0f);
                }
                // With no miss rate the roll stays 0, which is below 1 and always hits. Example:
                // miss rate 0.3 and roll 0.75 misses.
                if (waveDmg < 1 - this.mBlindMissRate)
                {
                    var party = this.GetOpponentParty();
                    var atk = this.CorrectedAttack;
                    var def = to.CorrectedDefense;
                    var ratio = this.GetAttrBonus(to.mAttribute, this.mAttribute);
                    // A constant of 0 means normal damage; any other value is applied as-is.
                    if (constant == 0)
                    {
                        atk = (int)(atk * ratio * rate);
                        // waveDmg is reused here for the integer swing of -19 to 19.
                        waveDmg = UnityEngine.Random.Range(-19, 20);
                        // Example: attack 1000 with attribute 1.5 and rate 1.0 gives 1500; defense
                        // 400 subtracts 80, giving 1420 plus the swing. Normal damage never falls
                        // below 1.
                        dmg = atk - def / 5f + waveDmg;
                        if (dmg < 1.0f)
                        {
                            dmg = 1.0f;
                        }
                    }
                    else
                    {
                        // Zeroing the ratio keeps fixed damage from being shown as a strong hit.
                        ratio = 0.0f;
                        dmg = constant;
                    }
                    to.Hp -= (int)dmg;
                    // Damage also raises the target's vitality toward stun, and is added to the
                    // target party's incoming damage total.
                    to.mVitality += (int)dmg;
                    party.TotalIncomingDamage += (int)dmg;
                    // The finish voice plays once per attack, on the hit that brings the target's
                    // HP to 0; AttackDelegate clears the flag.
                    if (to.Hp <= 0 && this.IsPlayer && !mIsPlayFinishVoice)
                    {
                        BattlePvpScene.PlayVoice(mVoiceFinish);
                        mIsPlayFinishVoice = true;
                    }
                    BattlePvpScene.Instance.ShowDamagePop((int)dmg, to.gameObject, Const.ATTR_BONUS_STRONG <= ratio);
                }
                else
                {
                    // A miss shows a miss pop and deals no damage.
                    BattlePvpScene.Instance.ShowMissPop(to.gameObject);
                }
            }
            // Damage is truncated when returned.
            return (Int32)dmg;
        }

        /// <summary>
        /// 待機中のアニメーションの情報を取得しながら実行
        /// </summary>
        /// <param name="main">メインクラス</param>
        protected void WaitAnimationDelegate(BattlePvpScene main)
        {
            // Shared by states 3 and 4: returns to normal when the animation ends.
            if (IsAnimationEnded())
            {
                this.SetStatus(main, STATE_NORMAL);
            }
        }

        /// <summary>
        /// 出陣のアニメーションの情報を取得しながら実行
        /// </summary>
        /// <param name="main">メインクラス</param>
        protected void SortieDelegate(BattlePvpScene main)
        {
            // Waits for the sortie animation; the voice plays only during ON_GAME, the sound
            // effect always.
            if (IsAnimationEnded())
            {
                var controller = BattlePvpScene.Instance.Controller;
                if (controller.Status == PvpController.GameStatus.ON_GAME)
                {
                    BattlePvpScene.PlayVoice(mVoiceSortie);
                }
                SoundManager.Play(SoundID.SE_0024);
                // The death-check flag must be cleared before the call below, or SetStatus would
                // reject STATE_NORMAL.
                this.mIsCheckedAliveState = false;
                this.SetStatus(main, STATE_NORMAL);
            }
        }

        /// <summary>
        /// 攻撃のアニメーションの情報を取得しながら実行
        /// </summary>
        /// <param name="main">メインクラス</param>
        protected void AttackDelegate(BattlePvpScene main)
        {
            // Leaves attack once the animation ends and allows the finish voice again.
            if (IsAnimationEnded())
            {
                mIsPlayFinishVoice = false;
                this.SetStatus(main, STATE_NORMAL);
            }
        }
        /// <summary>
        /// 攻撃を受けた時のアニメーションの情報を取得しながら実行
        /// </summary>
        /// <param name="main">メインクラス</param>
        protected void StunDelegate(BattlePvpScene main)
        {
            // Stun lasts at least Const.STUN_TIME seconds and until the animation ends, whichever
            // is later.
            if (UnityEngine.Time.time - mAnimStartTime >= Const.STUN_TIME && IsAnimationEnded())
            {
                this.SetStatus(main, STATE_NORMAL);
            }
        }
        /// <summary>
        /// シャッフル移動中
        /// </summary>
        /// <param name="main">メインクラス</param>
        protected void ShuffleDelegate(BattlePvpScene main)
        {
            // Moves the shell from its old slot to the new one in 0.3 seconds with a small hop,
            // then snaps and returns to normal.
            var standPositions = this.GetStandingPositionArray();
            // True only when the current time equals mAnimStartTime, that is in the update where
            // SetStatus started this state; the move is set up then.
            if (this.mAnimStartTime == UnityEngine.Time.time)
            {
                // The animator is switched to run with the physics step.
                mAnimator.updateMode = AnimatorUpdateMode.AnimatePhysics;
                var pos = standPositions.ElementAt<GameObject>(this.mPositionId).transform.position;
                // The offset is measured from this character's transform, while movement starts
                // from the shell's position.
                mShuffleVec = new Vector3(pos.x - base.transform.position.x, pos.y - base.transform.position.y, pos.z - base.transform.position.z);
                mMovingPos = mShellObject.transform.position;
            }

            // The sine runs from 0 up to 1 and back to 0 over 0.3 seconds, giving the hop's height
            // curve.
            var gauss = Math.Sin(Math.PI / 0.3f * (UnityEngine.Time.time - mAnimStartTime));
            // Linear travel covers the whole offset in 0.3 seconds.
            mMovingPos += mShuffleVec / 0.3f * UnityEngine.Time.deltaTime;
            mShellObject.transform.position = new Vector3(mMovingPos.x, mMovingPos.y + 0.3f * (float)gauss, mMovingPos.z);

            // After 0.3 seconds the shell snaps and reparents to its slot, and the attack timer
            // restarts.
            if (UnityEngine.Time.time - mAnimStartTime >= 0.3f)
            {
                FixToStandPosition(standPositions);
                this.SetStatus(main, STATE_NORMAL);
                this.SetLastAttackTime(UnityEngine.Time.time);
            }
        }

        /// <summary>
        /// 死亡時の待機時間を計測
        /// </summary>
        /// <param name="main">メインクラス</param>
        protected void DeadDelegate(BattlePvpScene main)
        {
            // The return timer counts only after the death animation and while updates are
            // unlocked; UpdateEffect respawns the character when it reaches the limit.
            if (IsAnimationEnded() && false == main.Controller.IsLockUpdatePoint)
            {
                this.mReturnTimer += UnityEngine.Time.deltaTime;
            }
        }

        /// <summary>
        /// 攻撃ターゲットをピックアップする
        /// 選ばれた攻撃場所から一番近い相手から順番に指定人数を抜き出す
        /// </summary>
        /// <param name="opponentList">相手リスト</param>
        /// <param name="candidateList">攻撃候補</param>
        /// <param name="takeCount">対象人数</param>
        protected Int32[] PikupNearTarget(List<CharacterAbstract> opponentList, Int32[] candidateList, Int32 takeCount = 1)
        {
            // Returns up to takeCount positions, in candidate order, that hold a living opponent;
            // empty when none match.
            int[] generateCandidateList;
            // Rows of three or more keep their first entry and shuffle the rest. Example: [3, 4,
            // 2] becomes [3, 4, 2] or [3, 2, 4].
            if (candidateList != null && candidateList.Length > 0 && candidateList.Length >= 3)
            {
                int[] top = new int[] { candidateList[0] };
                var rest = candidateList.Where(e => top[0] != e);
                // Ordering by fresh GUIDs gives a random order.
                generateCandidateList = rest.OrderBy(_ => Guid.NewGuid()).ToArray();
                candidateList = top.Concat(generateCandidateList).ToArray();
            }
            // Candidates without a living opponent are skipped. Example: with 3 dead and 4 and 2
            // alive, [3, 2, 4] with takeCount 1 gives [2].
            var picked = candidateList.Where(c => Array.IndexOf(opponentList.Where(o => o.IsAlive).Select(o => o.PositionId).ToArray(), c) >= 0);
            var result = picked.Take(takeCount);
            return result.ToArray();
        }

        /// <summary>
        /// 範囲攻撃ターゲットをピックアップする
        /// 選ばれた攻撃場所から一番近い相手から順番に指定人数を抜き出す
        /// </summary>
        /// <param name="opponentList">相手リスト</param>
        /// <param name="candidateList">攻撃候補</param>
        /// <param name="takeCount">対象人数</param>
        protected Int32[] PikupNearTargetWide(List<CharacterAbstract> opponentList, Int32[][] candidateList, Int32 takeCount = 1)
        {
            // Flattens a wide table into three ordered slots, then keeps those with a living
            // opponent.
            var checkList = new Int32[3];
            
            if (candidateList != null && candidateList.Length > 0)
            {
                var collength = candidateList.Length;
                // Two-row tables put the single entry first and the pair after it in random order.
                // Example: [[3], [2, 4]] becomes [3, 2, 4] or [3, 4, 2].
                if (collength == 2)
                {
                    for (var index = 0; index < collength; index++)
                    {
                        // A two-entry row fills its slot and the next one.
                        if (candidateList[index].Length == 2)
                        {
                            var col = candidateList[index].ToList();
                            var tsTap = col.OrderBy(_ => Guid.NewGuid()).ToArray();
                            checkList[index] = tsTap[0];
                            // The bound check keeps the second entry inside the three slots.
                            if (index + 1 < checkList.Length)
                            {
                                checkList[index + 1] = tsTap[1];
                            }
                        }
                        else
                        {
                            checkList[index] = candidateList[index][0];
                        }
                    }
                }
                else
                {
                    // Three-row tables take the first entry of each row in order. Example: [[2],
                    // [3], [4]] becomes [2, 3, 4].
                    for (var index = 0; index < collength; index++)
                    {
                        checkList[index] = candidateList[index][0];
                    }
                }
            }
            // Filtering keeps the slot order, so Take returns the nearest living targets first.
            var candidate = checkList.ToList().Where(c => Array.IndexOf(opponentList.Where(o => o.IsAlive).Select(o => o.PositionId).ToArray(), c) >= 0);
            var result = candidate.Take(takeCount);
            return result.ToArray();
        }
        /// <summary>
        /// 奥義キャラクターアニメーション時の演出パターン
        /// </summary>
        /// <param name="opponentList">opponent</param>
        /// <returns>array</returns>
        protected Int32[] GetSpecialAttackCandidateArray(List<CharacterAbstract> opponentList )
        {
            // Indexed by the special skill's AttackTarget, 0 to 11: 0 nearest target from the
            // front rows, falling back to the back rows; 1 every living opponent; 2 to 4 one to
            // three from the front table; 5 to 7 from the back table; 8 to 10 from the front table
            // when this character is in the back group and the back table otherwise; 11 two in the
            // same column.
            System.Func<Int32[]>[] table = {
                () => {
                    var targets = PikupNearTargetWide( opponentList , VANGUARD_WIDE_POSITIONS[ this.mPositionId ] , 1 );
                    if( 1 > targets.Length )
                    {
                        targets = PikupNearTargetWide( opponentList , REARGUARD_WIDE_POSITIONS[ this.mPositionId ] , 1 );
                    }
                    return targets;
                } ,
                () => { return opponentList.Where( c => c.IsAlive ).Select( c => c.PositionId ).ToArray(); } ,
                () => { return PikupNearTargetWide( opponentList , VANGUARD_WIDE_POSITIONS[ this.mPositionId ] , 1 ); } ,
                () => { return PikupNearTargetWide( opponentList , VANGUARD_WIDE_POSITIONS[ this.mPositionId ] , 2 ); } ,
                () => { return PikupNearTargetWide( opponentList , VANGUARD_WIDE_POSITIONS[ this.mPositionId ] , 3 ); } ,
                () => { return PikupNearTargetWide( opponentList , REARGUARD_WIDE_POSITIONS[ this.mPositionId ] , 1 ); } ,
                () => { return PikupNearTargetWide( opponentList , REARGUARD_WIDE_POSITIONS[ this.mPositionId ] , 2 ); } ,
                () => { return PikupNearTargetWide( opponentList , REARGUARD_WIDE_POSITIONS[ this.mPositionId ] , 3 ); } ,
                () => { return PikupNearTargetWide( opponentList , ( ( !this.IsVanguad ) ? VANGUARD_WIDE_POSITIONS[ this.mPositionId ] : REARGUARD_WIDE_POSITIONS[ this.mPositionId ]) , 1 ); } ,
                () => { return PikupNearTargetWide( opponentList , ( ( !this.IsVanguad ) ? VANGUARD_WIDE_POSITIONS[ this.mPositionId ] : REARGUARD_WIDE_POSITIONS[ this.mPositionId ]) , 2 ); } ,
                () => { return PikupNearTargetWide( opponentList , ( ( !this.IsVanguad ) ? VANGUARD_WIDE_POSITIONS[ this.mPositionId ] : REARGUARD_WIDE_POSITIONS[ this.mPositionId ]) , 3 ); } ,
                () => { return PikupNearTarget( opponentList , SAME_COLUMN_POSITIONS[ this.mPositionId ] , 2 ); }
            };
            // An AttackTarget outside 0 to 11 throws IndexOutOfRangeException.
            return table[ this.mSpecialSkill.AttackTarget ]();
        }
        /// <summary>
        /// アニメーションが終了しているかを判定する
        /// </summary>
        /// <returns>アニメーションが終了しているならtrue</returns>
        protected Boolean IsAnimationEnded()
        {
            // Stays false while the length is still Single.MaxValue after SetStatus.
            return UnityEngine.Time.time - this.mAnimStartTime >= this.mAnimLength;
        }

        /// <summary>
        /// Receives animation event messages and turns each hit frame into its static hook; any
        /// other message is ignored.
        /// </summary>
        protected virtual void HitMarkAnimationEvent( string message , object obj = null )
        {
            var myParty = this.GetParty();
            var opponentParty = this.GetOpponentParty();
            switch( message )
            {
                case "PvpAttackHitEffect":
                    // 通常攻撃ヒット処理
                    this.SetLastAttackTime( UnityEngine.Time.time );
                    // The last attack time is reset at the hit frame. The target is found by
                    // position only, alive or not, and OnAttack fires only when both a subscriber
                    // and a character there exist.
                    var opp = opponentParty.CharacterList.FirstOrDefault( c => c.PositionId == mTargetPositionId );
                    if( null != OnAttack && null != opp )
                    {
                        OnAttack( this , opp );
                    }
                    break;
                case "PvpCoopAttackHitEffect":
                    // 共闘攻撃ヒット処理
                    var myChars = myParty.CharacterList;
                    var oppChars = opponentParty.CharacterList;
                    // Passes both full character lists, including characters not alive.
                    if( null != OnUnisonAttack && null != oppChars && null != myChars )
                    {
                        OnUnisonAttack( myChars , oppChars );
                    }
                    break;
                case "PvpSpAttackHitEffect":
                    // 奥義ヒット処理
                    if( null != OnSpecialAttack )
                    {
                        // OnSpecialAttack gets only the attacker, which has to work out the
                        // targets itself.
                        OnSpecialAttack( this );
                    }
                    break;
                // Unknown messages have no effect.
                default:
                    break;
            }
        }

        /// <summary>
        /// 各気力時の能力補正倍率を算出
        /// </summary>
        /// <param name="level">level</param>
        protected void CalcRate( int level )
        {
            // The static table must already be built by Setup; level is a direct index into it and
            // an out-of-range level throws.
            var mbcs = mMstBattleCharaStrengthen;
            // Master rates are percentages. Example: an attack rate of 120 becomes a multiplier of
            // 1.2, and the synthetic level-0 row gives 1.0 throughout.
            this.mAgilityRate = (float)mbcs[level].mbcs_agility_rate / 100.0f;
            this.mAttackRate = (float)mbcs[level].mbcs_attack_rate / 100.0f;
            this.mDefenseRate = (float)mbcs[level].mbcs_defense_rate / 100.0f;
            this.mHitpointRate = (float)mbcs[level].mbcs_hitpoint_rate / 100.0f;
            this.mRecoverRate = (float)mbcs[level].mbcs_recover_rate / 100.0f;
            this.mUnisonRate = (float)mbcs[level].mbcs_unison_rate / 100.0f;
            this.mVitalityRate = (float)mbcs[level].mbcs_vitality_rate / 100.0f;
        }
        #endregion
    }
}
