/*
 * Fills the battle header's route panel with the enemy count, remaining distance, progress gauge,
 * gold and item totals, a gold bonus badge and a move alert. StartListening first sets the fixed
 * values from the scene, including the badge when some player is affected by a GOLD_UP leader
 * skill effect. It then registers a callback with BattleMainListener. The callback counts the gold
 * and item labels up toward the scene's totals, moves the RestGauge marker and fires the alert on
 * the call after an enemy jump ends.
 */
using System;
using UniRx;
using UnityEngine;
using Battle;
using System.Linq;

using Debug = UnityEngine.Debug;

namespace Battle.Main {
    public class WayInfoPanel :  BattleMainListener {
        // ~ Member's ~  ~  ~  ~  ~  ~
        #region Member's

        //行程戦足.
        [SerializeField]
            public RestGauge        RestGauge;              // 行程戦足.
        [SerializeField]
            public Numerics         CurrentEnemyLabel;          // 現在敵数
        [SerializeField]
            public Numerics         MaxEnemyLabel;          // 全体敵数
        [SerializeField]
            public Numerics         RestDistanceLabel;          // 残り距離
        [SerializeField]
            public Numerics         GetGoldLabel;               //  獲得金貨.
        [SerializeField]
            public Numerics         GetItemLabel;               // 獲得アイテム数.
        [SerializeField]
            public Numerics         GoldUpValue;               // 金貨UP数.
        [SerializeField]
            public Animator         MoveAlert;              // 移動警告アラート
        [SerializeField]
            public UILabel          MoveAlertLabel;         // 移動警告アラート

        /// <summary>
        /// Counters shown on screen, held as floats so they can climb gradually toward the scene's
        /// totals.
        /// </summary>
        protected float mCurrentDrawItemNum;
        protected float mCurrentDrawGoldNum;
        /// <summary>
        /// Step per call for the gold counter; it is fixed when a count-up starts and reset to
        /// zero, meaning no count-up is running, when the total is reached.
        /// </summary>
        protected float mIncreaseGoldNum;
        protected int mMaxEnemyCount;
        /// <summary>
        /// IsJumpingEnemy from the previous call, used to catch the call on which a jump ends.
        /// </summary>
        protected bool mIsJumpingEnemyBefore = false;

        #endregion

        #region Disposable

        protected CompositeDisposable mEventResources = new CompositeDisposable();

        #endregion

        // ~ Unit's listener ~
        public IDisposable StartListening() {
            BattleMainScene main = BattleMainScene.Instance;

            mMaxEnemyCount = main.EnemyStatusList.Count;
            MaxEnemyLabel.IsZeroFix = true;
            MaxEnemyLabel.Text = mMaxEnemyCount.ToString();

            // The gauge max is set before any Current write, because the gauge divides by it.
            this.RestGauge.Max = main.WayLength;
            mCurrentDrawGoldNum = 0;
            GetGoldLabel.Text = 0.ToString();
            GetItemLabel.Text = 0.ToString();

            var leaderSkillInfo = main.Context.StageInfo.LeaderSkill;
            var playerData = main.PlayerStatusList;

            // The GoldUpValue badge is only shown when some player is affected by a leader skill
            // effect GOLD_UP; its parameter is shown to one decimal.
            for(var i = 0; i < leaderSkillInfo.Effect.Length; i++) {

                if(leaderSkillInfo.Effect[i] == (int)Const.LeaderSkillEffect.GOLD_UP )
                {
                    // i is the effect's index; each player's IsAffectedLeaderSkill is indexed by
                    // the same i.
                    int numOfPlayerAffected = playerData.Where(p => p.IsAffectedLeaderSkill[i] == true).Count();

                    if(0 < numOfPlayerAffected){
                        GoldUpValue.gameObject.SetActive(true);
                        GoldUpValue.Prefix = "coin_up_number_";
                        GoldUpValue.Text = leaderSkillInfo.EffectParam[i].ToString("F1");
                    }
                }
            }


            return StartListening((main_) => {


                if( main_.DropGold != mCurrentDrawGoldNum ) {
                    if(mIncreaseGoldNum == 0) {
                        // The step is the gap scaled by deltaTime: a gap of 300 at deltaTime 0.02
                        // gives 6 per call, so the label closes the gap in about one second at
                        // that frame rate.
                        mIncreaseGoldNum = (main_.DropGold - mCurrentDrawGoldNum) * Time.deltaTime;
                    }
                    mCurrentDrawGoldNum += mIncreaseGoldNum;
                    if(main_.DropGold <= mCurrentDrawGoldNum){
                        mCurrentDrawGoldNum = main_.DropGold;
                        mIncreaseGoldNum = 0;
                    }
                    GetGoldLabel.Text = ((int)mCurrentDrawGoldNum).ToString();
                }

                var itemNum = main_.DropItem.Sum();
                if( itemNum != mCurrentDrawItemNum  ) {
                    // Items rise by exactly one per call, whatever the gap, and are clamped to the
                    // total.
                    mCurrentDrawItemNum++;
                    if(itemNum <= mCurrentDrawItemNum){
                        mCurrentDrawItemNum = itemNum;
                    }
                    GetItemLabel.Text = ((int)mCurrentDrawItemNum).ToString(); 
                }

                this.RestGauge.Current = main_.CurrentPosition;

                // Shows a 1-based count while enemies remain; once the index reaches the total,
                // the raw index is shown so the label stops at the total.
                if(main_.CurrentEnemyIndex < mMaxEnemyCount) {
                    CurrentEnemyLabel.IsZeroFix = true;
                    CurrentEnemyLabel.Text = (main_.CurrentEnemyIndex+1).ToString();
                } else {
                    CurrentEnemyLabel.IsZeroFix = true;
                    CurrentEnemyLabel.Text = (main_.CurrentEnemyIndex).ToString();
                }

                RestDistanceLabel.Text = ((int)(Math.Round(main_.RestDistance))).ToString();

                // Fires on the first call after IsJumpingEnemy turns false and shows
                // DecreasedMoveDistance.
                if(!main_.IsJumpingEnemy && mIsJumpingEnemyBefore) {
                    MoveAlert.SetTrigger("Alert");
                    MoveAlertLabel.text = main_.DecreasedMoveDistance.ToString();
                }

                mIsJumpingEnemyBefore = main_.IsJumpingEnemy;


            }).AddTo(mEventResources);
        }


        public void OnDestroy() {
            mEventResources.Dispose();
            mEventResources.Clear();
        }
    }
};
