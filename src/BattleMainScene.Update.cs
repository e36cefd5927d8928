/*
 * Runs the battle scene each frame and handles how a battle ends. UpdateBattle takes the frame's
 * delta time and switches on mGameState. WAIT plays the start effect. ENEMY_SORTIE brings the
 * current enemy out. ON_GAME runs queued actions, heals benched players, fills the enemy move
 * gauge and the summon and unison points, and scrolls the stage until the enemy reaches the end,
 * which sets LOSE. WIN and LOSE switch to NOP and, after a delay, start WinImpl or open the
 * continue screen, while the menu's retire dialog leads to LoseImpl and ContinueBattle moves to
 * CONTINUE. The animation event handlers change the same fields (mGameState, mIsMovingReverse,
 * mSaveInfos and others) that UpdateBattle reads on later frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Battle;
using Battle.Main;
using UniLinq;
using UniRx;
using UnityEngine;
using Math = System.Math;

/// <summary>
/// バトルメイン
/// </summary>
public partial class BattleMainScene : MonoBehaviour, IScene, IScene<BattleMainSceneContext>
{
    /// <summary>バトル更新要求</summary>
    protected void UpdateBattle()
    {
        // Scaled frame time, so every per-second rate below (healing, gauge, points, scrolling,
        // timers) follows Time.timeScale and adds nothing while it is 0.
        var delta = Time.deltaTime;

        var saveInfos = mSaveInfos;
        var playerList = mFieldPlayers;
        var enemy = mFieldEnemy;

        // Status holds the state number of the character's BattleStatus. An empty player list
        // counts as all waiting.
        mIsPlayersStateAllWait = mFieldPlayers.All(s => (int)PlayerObject.BattleStatus.WAIT == s.Status);
        // A null or dead enemy counts as not waiting, so mIsEnemyStateWait is true only for a
        // living enemy in WAIT.
        mIsEnemyStateWait = enemy != null && 0 < enemy.Hp && (int)EnemyObject.BattleStatus.WAIT == enemy.Status;

        // ======================== 1.味方プレイヤー移動 =========================
        if (null != mPlayerPositionIcon)
        {
            // The icon starts moving forward once an enemy scroll has lasted more than 0.75 s
            // since mAnimStartTime. The forward flag is cleared when no jump is running, and the
            // reverse flag is cleared when reverse movement has stopped. Because this is an
            // else-if chain, at most one flag changes per frame, so the reverse flag is cleared
            // only in a frame where neither forward branch applies.
            if (mIsEnemyMoveScroll && !mPlayerPositionIcon.IsMoveForward)
            {
                if ((Time.time - mAnimStartTime) > 0.75f)
                {
                    mPlayerPositionIcon.IsMoveForward = true;
                }
            }
            else if (!mIsJumpingEnemy && mPlayerPositionIcon.IsMoveForward)
            {
                mPlayerPositionIcon.IsMoveForward = false;
            }
            else if (!mIsMovingReverse && mPlayerPositionIcon.IsMoveReverse)
            {
                mPlayerPositionIcon.IsMoveReverse = false;
            }
        }

        // ======================== 2.ステート処理 =========================
        {
            // Every queued character plays the same trigger. The trigger and the queue are then
            // reset, so each batch plays only once.
            if (mFluctuateEffectPlayCharacters != null)
            {
                mFluctuateEffectPlayCharacters.ForEach(c =>
                    {
                        PlayParamFluctuateEffect(c, mFluctuateEffectTrigger);
                    });
                mFluctuateEffectTrigger = string.Empty;
                mFluctuateEffectPlayCharacters.Clear();
            }
            // Pending unison bonus is fed in over several frames rather than all at once. Each
            // frame adds the smaller of the truncated speed and the remaining value, and at least
            // 1. For example, with speed 7.8 and 20 pending, the frames add 7, 7 and then 6, after
            // which nothing is pending. Reaching MaxUnisonPoints clamps the points and drops
            // whatever is still pending.
            if (0 < mSpecialSkillUnisonUpValue)
            {
                var up = mSpecialSkillUnisonUpSpeed < mSpecialSkillUnisonUpValue ? (int)mSpecialSkillUnisonUpSpeed : mSpecialSkillUnisonUpValue;
                // A speed below 1 truncates to 0, so this floor keeps the pending value draining
                // by at least 1 per frame.
                if (up < 1)
                {
                    up = 1;
                }
                saveInfos.UnisonPoints += up;
                mSpecialSkillUnisonUpValue -= up;
                if (MaxUnisonPoints <= saveInfos.UnisonPoints)
                {
                    saveInfos.UnisonPoints = MaxUnisonPoints;
                    mSpecialSkillUnisonUpValue = 0;
                }
                else if (mSpecialSkillUnisonUpValue <= 0)
                {
                    mSpecialSkillUnisonUpValue = 0;
                }
            }
            // The switch works on a snapshot, so a state set inside a case is handled by the
            // switch on the next frame. The warning block after the switch reads mGameState again
            // and sees the new state in the same frame.
            var state = mGameState;
            switch (state)
            {
                // ================== 特に何もしない  =====================
                case GameState.NOP:
                    break;

                // ================== 戦闘開始していいですか？  =====================
                case GameState.WAIT:
                    // mIsDrawEffect makes the time scale restore, start trigger, sound and voice
                    // run only once while the state stays WAIT.
                    if (!mIsDrawEffect)
                    {
                        Time.timeScale = mTimeScale;
                        ScreenEffectAnimator.SetTrigger("BattleStart");
                        mIsDrawEffect = true;
                        SoundManager.Play(SoundID.SE_0019, false);
                        PlayVoiceRandom(SystemVoiceID.v_001_004_001, SystemVoiceID.v_007_004_002,
                            SystemVoiceID.v_005_004_001);
                    }
                    break;

                // ================== エネミー登場！  =====================
                case GameState.ENEMY_SORTIE:
                    {
                        // On the first sortie frame the enemy at CurrentEnemyIndex becomes the
                        // field enemy. If no enemy icons exist yet, it is placed at the current
                        // stage position, given an icon created with true, and counted in
                        // SortieEnemyCount.
                        if (mFieldEnemy == null)
                        {
                            var bossEnemy = mFieldEnemy = mEnemyStatusList[saveInfos.CurrentEnemyIndex];

                            CreateFieldEnemyObject(bossEnemy, false);
                            if (1 > mEnemyPositionIcon.Count())
                            {
                                bossEnemy.CurrentPosition = saveInfos.StageCurrentPostion;
                                CreateEnemyIcon(true, saveInfos.SortieEnemyCount);
                                ++saveInfos.SortieEnemyCount;
                            }
                        }
                        // The round starts only when at least one player is present, all players
                        // wait and the reverse move has run. With no players, the ReverseLoop
                        // ground event moves to ROUND_START instead.
                        if (0 < playerList.Count() && mIsPlayersStateAllWait && mIsMovingReverse)
                        {
                            mGameState = GameState.ROUND_START;
                            mIsMovingReverse = false;
                        }
                    }
                    break;

                // ================== WAVE○/○ティアスタート！  =====================
                case GameState.ROUND_START:
                    DrawLogoEffect();
                    break;

                // ================== 続けますか？  =====================
                case GameState.CONTINUE:
                    DrawLogoEffect();
                    break;

                // ================== ボスステージへ行こう！  =====================
                case GameState.BOSS_SORTIE:
                    DrawLogoEffect();
                    break;

                // ================== バトル中です！ =====================
                case GameState.ON_GAME:
                    {
                        // After a shuffle, move-point decrease and unison parameters are
                        // recomputed once, as soon as every field player is back in WAIT.
                        if (mIsShuffling && mIsPlayersStateAllWait)
                        {
                            UpdateMovePointDecrease();
                            UpdateUnisonParams();
                            mIsShuffling = false;
                        }
                        // At most one queued action runs per frame, in this priority order: skill
                        // chain, special skill, support skill, shuffle, enemy move.
                        if (mIsExecSkillChain)
                        {
                            ExecSkillChain();
                        }
                        else if (mIsExecSpecialSkillAttack)
                        {
                            ExecSpecialSkill(mSpecialSkillSetId);
                        }
                        else if (mIsExecSupporterSkill)
                        {
                            ExecSupportSkill();
                        }
                        else if (mIsExecShuffle)
                        {
                            ExecShuffle();
                        }
                        else if (mIsExecEnemyMove)
                        {
                            ExecEnemyMove();
                        }

                        // IsLockUpPoint freezes these two countdowns, and below it also freezes
                        // the summon and unison gains and the next-enemy timer.
                        if (!IsLockUpPoint)
                        {
                            //テンション効果時のエネミー移動力の一時的な増加と復帰処理
                            if (0 < saveInfos.MovePointDecreaseCount)
                            {
                                // The value is clamped at 0 so that the 0 < checks, here and in
                                // the gauge code below, stop applying once time runs out.
                                saveInfos.MovePointDecreaseCount -= delta;
                                if (saveInfos.MovePointDecreaseCount < 0)
                                {
                                    saveInfos.MovePointDecreaseCount = 0;
                                }
                            }
                            //リーダースキル発動時の連携ポイントの再増加抑制カウント
                            if (0 < saveInfos.SkillHarfCostCount)
                            {
                                saveInfos.SkillHarfCostCount -= delta;
                                if (saveInfos.SkillHarfCostCount < 0)
                                {
                                    saveInfos.SkillHarfCostCount = 0;
                                }
                            }
                        }

                        // 待機状態のプレイヤー回復処理
                        // ステータス（ステートではない）
                        if (!IsJumpingEnemy && !IsLockAction && null != FieldEnemy)
                        {
                            // Players off the field regain Recover HP per second, scaled by leader
                            // skills, field effects and the tablet item. Healing happens only when
                            // their CanSortieInterval is the short one. For example, with Recover
                            // 15, a 1.5 leader skill and field effect 9 at 20, the rate is 15 ×
                            // 1.5 = 22 (truncated), then 22 × 1.2 = 26.4; a delta of 0.5 s heals
                            // 13.2.
                            var playerCount = mPlayerStatusList.Count;
                            for (var i = 0; i < playerCount; i++)
                            {
                                var p = mPlayerStatusList[i];

                                if (!p.IsOnField && p.Hp < (int)p.MaxHp)
                                {
                                    float fp = p.Recover;
                                    // A RECOVER_UP leader skill multiplies the heal rate and then
                                    // truncates it to an integer. For example, 15 × 1.5 gives 22.
                                    for(int li=0;li<p.IsAffectedLeaderSkill.Length;++li){
                                        if(p.IsAffectedLeaderSkill[li]
                                        && mLeaderSkill.Effect[li] == (int)Const.LeaderSkillEffect.RECOVER_UP){
                                            fp = (int)((float)fp*mLeaderSkill.EffectParam[li]);
                                        }
                                    }
                                    for (int ei = 0; ei < mContextResult.StageInfo.FieldEffects.Length; ++ei)
                                    {
                                        var fe = mContextResult.StageInfo.FieldEffects[ei];
                                        if(p.IsAffectedFieldEffect[ei])
                                        {
                                            // Effect 9 multiplies by (100 + EffectParam) / 100 and
                                            // effect 10 by (100 − EffectParam) / 100, so a
                                            // parameter of 20 gives ×1.2 or ×0.8. Several
                                            // affecting effects compound.
                                            if(fe.EffectID == 9){
                                                fp *= (100+fe.EffectParam)/100f;
                                            }else if( fe.EffectID == 10){
                                                fp *= (100-fe.EffectParam)/100f;
                                            }
                                        }
                                    }
                                    if(mIsUsingItemTablet){
                                        fp *= mTabletStatusUpValue;
                                    }
                                    if (Const.SORTIE_REMAIN_TIME_SHORT == p.CanSortieInterval)
                                    {
                                        p.Hp += fp * delta;
                                    }
                                }
                                // The clamp runs for every player in the list, whether or not they
                                // were healed this frame.
                                if ((int)p.MaxHp < p.Hp)
                                {
                                    p.Hp = (int)p.MaxHp;
                                }
                                // A player may sortie again once ReturnCount has reached 0 or
                                // below. With the long interval, HP is refilled at that moment
                                // instead of over time.
                                if (!p.CanSortie && 0 >= p.ReturnCount)
                                {
                                    p.ReturnCount = 0;
                                    p.CanSortie = true;

                                    if (Const.SORTIE_REMAIN_TIME_LONG == p.CanSortieInterval)
                                    {
                                        p.Hp = (int)p.MaxHp;
                                    }
                                }
                            }
                        }

                        if (null != FieldEnemy)
                        {
                            // While the enemy waits or attacks, the attribute animator plays that
                            // attribute's trigger. Every other status returns it to Idle.
                            switch (mFieldEnemy.Status)
                            {
                                case (int)EnemyObject.BattleStatus.WAIT:
                                case (int)EnemyObject.BattleStatus.ATTACK:
                                case (int)EnemyObject.BattleStatus.SPECIAL_ATTACK:
                                case (int)EnemyObject.BattleStatus.MOVE_ATTACK:
                                    // Attribute indexes mEnemyAttributeEffectTrigger. Values at or
                                    // above NONE have no attribute effect, so they are skipped.
                                    if (mFieldEnemy.Attribute < (int)Const.CharaAttribute.NONE)
                                    {
                                        mFieldEnemy.AttributeAnimator.SetTrigger(mEnemyAttributeEffectTrigger[mFieldEnemy.Attribute]);
                                    }
                                    break;

                                default:
                                    if (mFieldEnemy.Attribute < (int)Const.CharaAttribute.NONE)
                                    {
                                        mFieldEnemy.AttributeAnimator.SetTrigger("Idle");
                                    }
                                    break;
                            }

                            // フィールド更新
                            // ゲージ増加
                            if( mFieldEnemy.Status	!= (int)EnemyObject.BattleStatus.MOVE
                            &&	mFieldEnemy.Status	!= (int)EnemyObject.BattleStatus.MOVE_ATTACK
                            &&	mFieldEnemy.Status	!= (int)EnemyObject.BattleStatus.DEAD
                            &&	mFieldEnemy.Status	!= (int)EnemyObject.BattleStatus.ATTACK
                            &&	!IsLockAction)
                            {
                                // The gauge fills only while the enemy is not moving,
                                // move-attacking, attacking or dead, and actions are not locked.
                                float value = 0;
                                // The gauge stays at 0 per frame when the ENEMY_JUMP mask bit
                                // is set.
                                if(0 == (MaskFunction&Const.MASK_FUNCTION_ENEMY_JUMP)){
                                    // The per-second gain is the enemy's up speed minus the
                                    // decrease. A gain of 0 or less becomes a flat 1 per frame,
                                    // not scaled by delta, unless time is paused. For example, up
                                    // speed 10 and decrease 12 give −2 × delta, so the gain
                                    // becomes 1. The tension rate and then fast mode (×5) multiply
                                    // the result.
                                    value = (mFieldEnemy.MovePointUpSpeed-mMovePointDecreaseValue) * delta;
                                    if(0>=value && 0.0f!=Time.timeScale){
                                        value = 1;
                                    }
                                    if(0 < saveInfos.MovePointDecreaseCount)
                                    {
                                        value *= saveInfos.MovePointDecreaseRate;
                                    }
                                    if(mIsMoveGaugeFastMode){
                                        value *= 5;
                                    }
                                }
                                // Clearing the flag on an empty gauge lets the warning trigger
                                // fire again on the next fill.
                                if (mFieldEnemy.MovePoint == 0f && mIsMoveGaugeWarning)
                                {
                                    mIsMoveGaugeWarning = false;
                                }
                                mFieldEnemy.MovePoint += value;
                                // The trigger is set in each frame that the gauge is at or above
                                // 75 % of MOVE_POINT_MAX while mIsMoveGaugeWarning is false. This
                                // method only ever clears that flag.
                                if ((mFieldEnemy.MovePoint / (float)Battle.Const.MOVE_POINT_MAX) >= 0.75f && !mIsMoveGaugeWarning)
                                {
                                    ChargeGaugeAnimator.SetTrigger("Warning");
                                }
                            }

                            // The distance is rebuilt from the enemy's own value every frame, so
                            // leader skill reductions never accumulate across frames.
                            mDecreasedMoveDistance = mFieldEnemy.MoveDistance;

                            var rateMovePoint = 1f;

                            // スリップ   移動力ダウン（リーダースキル）
                            for (int i = 0; i < mLeaderSkill.Cond.Count(); ++i)
                            {
                                // ENEMY_MOVE_DECRESE counts only when at least one player is affected
                                // by that leader skill slot. The rates of several such skills
                                // multiply together.
                                if (Battle.Const.LeaderSkillEffect.ENEMY_MOVE_DECRESE == (Battle.Const.LeaderSkillEffect)mLeaderSkill.Effect[i]
                                && 0 < mPlayerStatusList.Where(p => true == p.IsAffectedLeaderSkill[i]).Count())
                                {
                                    rateMovePoint *= mLeaderSkill.EffectParam[i];
                                }
                            }
                            if (rateMovePoint != 1f)
                            {
                                // 条件付きの効果
                                var dvalue = (int)(mDecreasedMoveDistance - mDecreasedMoveDistance * rateMovePoint);
                                if (dvalue < 0)
                                {
                                    dvalue = 1;
                                }

                                mDecreasedMoveDistance -= dvalue;
                            }

                            // 距離を1以下にしない
                            if (mDecreasedMoveDistance < 1)
                            {
                                mDecreasedMoveDistance = 1;
                            }
                            if (!IsLockUpPoint)
                            {
                                //連携ポイントをMaxまで回復
                                var dcost = mSummonCostUpRate;
                                if(mIsSummonPointFastMode){
                                    dcost *=3;
                                }
                                saveInfos.SummonPoints += dcost * delta;
                                if (mMaxSummonPoints < saveInfos.SummonPoints)
                                {
                                    saveInfos.SummonPoints = mMaxSummonPoints;
                                }

                                //ユニゾンポイントを貯める。
                                if (saveInfos.UnisonPoints < mMaxUnisonPoints)
                                {
                                    // Unison points rise by mUnisonCountUpRate per second, or ten
                                    // times that in fast mode, and stop once they reach
                                    // mMaxUnisonPoints.
                                    if(mIsUnisonPointFastMode){
                                        saveInfos.UnisonPoints += mUnisonCountUpRate*10 * delta;
                                    }else{
                                        saveInfos.UnisonPoints += mUnisonCountUpRate * delta;
                                    }
                                    // The sound plays only when a frame's gain goes past the max.
                                    // After the clamp the outer check fails, so it does not
                                    // repeat, and a gain landing exactly on the max plays nothing.
                                    if (mMaxUnisonPoints < saveInfos.UnisonPoints)
                                    {
                                        saveInfos.UnisonPoints = mMaxUnisonPoints;
                                        //クリスタルを吸い込んで光る音
                                        SoundManager.Play(SoundID.SE_0040, false);
                                    }
                                }
                            }

                            //エネミーのアニメーションがRUNならステージを進める。
                            if (mFieldEnemy.Status == (int)EnemyObject.BattleStatus.WAIT && !IsLockAction)
                            {
                                // While the enemy waits it advances 1 unit per second, and the
                                // stage position and the enemy position are assigned the same
                                // value.
                                mFieldEnemy.CurrentPosition = saveInfos.StageCurrentPostion += 1f * delta;

                                // The +1 ends the stage one unit early. When ENEMY_GOAL is not
                                // set, reaching the end is a loss. The enemy positions and state
                                // are saved right away so that a continue can restore them.
                                if (mStageWayLength <= saveInfos.StageCurrentPostion + 1)
                                {
                                    // エネミー無限大
                                    if (0 == (MaskFunction & Const.MASK_FUNCTION_ENEMY_GOAL))
                                    {
                                        mFieldEnemy.CurrentPosition = saveInfos.StageSavedPosition = saveInfos.StageCurrentPostion = mStageWayLength;
                                        mGameState = GameState.LOSE;
                                        saveInfos.IsLoseScreen = true;
                                        saveInfos.IsSkipPrologue = true;
                                        saveInfos.NextEnemyAppearTimer = 0;
                                        // One slot is saved for each enemy that has sortied so
                                        // far, holding its current position.
                                        saveInfos.EnemyPositon = new float[saveInfos.SortieEnemyCount];
                                        for (int i = 0; i < saveInfos.EnemyPositon.Length; i++) {
                                            saveInfos.EnemyPositon[i] = mEnemyStatusList[i].CurrentPosition;
                                        }
                                        BattleMainScene.SaveData(saveInfos, this);
                                    }
                                    else
                                    {
                                        // When ENEMY_GOAL is set, the position is held one
                                        // unit short of the end, so the stage never finishes.
                                        mFieldEnemy.CurrentPosition = saveInfos.StageCurrentPostion = mStageWayLength - 1;
                                    }
                                }
                            }
                            else if (mIsEnemyMoveScroll)
                            {
                                // During an enemy move scroll the stage advances at
                                // mEnemyMoveSpeed. The end of the way is clamped as above but does
                                // not cause a loss here. Otherwise only the enemy's own position
                                // is held at mMovePositionResult, while the stage position keeps
                                // the larger value.
                                mFieldEnemy.CurrentPosition = saveInfos.StageCurrentPostion += mEnemyMoveSpeed * delta;

                                if (mStageWayLength <= saveInfos.StageCurrentPostion + 1)
                                {
                                    // エネミー無限大
                                    if (0 == (MaskFunction & Battle.Const.MASK_FUNCTION_ENEMY_GOAL))
                                    {
                                        mFieldEnemy.CurrentPosition = saveInfos.StageCurrentPostion = mStageWayLength;
                                    }
                                    else
                                    {
                                        mFieldEnemy.CurrentPosition = saveInfos.StageCurrentPostion = mStageWayLength - 1;
                                    }
                                }
                                else if (mFieldEnemy.CurrentPosition >= mMovePositionResult)
                                {
                                    mFieldEnemy.CurrentPosition = mMovePositionResult;
                                }
                            }

                            // Enemies appear in list order. The timer counts toward the next
                            // enemy's SortieWaitTime, then resets, and the new enemy starts at
                            // position 0.
                            if (saveInfos.SortieEnemyCount < mEnemyStatusList.Count && !IsLockUpPoint)
                            {
                                saveInfos.NextEnemyAppearTimer += delta;

                                if (mEnemyStatusList[saveInfos.SortieEnemyCount].SortieWaitTime <= saveInfos.NextEnemyAppearTimer)
                                {
                                    CreateEnemyIcon(false, saveInfos.SortieEnemyCount);
                                    saveInfos.NextEnemyAppearTimer = 0;

                                    mEnemyStatusList[saveInfos.SortieEnemyCount].CurrentPosition = 0;

                                    ++saveInfos.SortieEnemyCount;
                                }
                            }

                            // Enemies that have sortied behind the current one creep forward at
                            // 1.5 units per second, but they are held at least
                            // mCharacterLowestDistance behind the one ahead. For example, if the
                            // one ahead is at 10 and the distance is 2, this one is at most at 8.
                            // Index order means each one uses the already clamped position of its
                            // predecessor.
                            for (int i = saveInfos.CurrentEnemyIndex + 1; i < saveInfos.SortieEnemyCount; i++)
                            {
                                EnemyStatusList[i].CurrentPosition += 1.5f * delta;
                                var ldistance = EnemyStatusList[i - 1].CurrentPosition - EnemyStatusList[i].CurrentPosition;
                                if (ldistance < mCharacterLowestDistance)
                                {
                                    EnemyStatusList[i].CurrentPosition = EnemyStatusList[i - 1].CurrentPosition - mCharacterLowestDistance;
                                }
                            }
                        }
                    }
                    break;

                // ================== 勝利！  =====================
                case GameState.WIN:
					LockMenuButton();
                    // Switching to NOP makes this block run once. The UI stays blocked and the
                    // menu locked while the win effect plays.
                    mIsBlockUI = mIsWin = true;
                    WarningEffectAnimator.SetTrigger("Idle");
                    ScreenEffectAnimator.SetTrigger("Win");
                    mGameState = GameState.NOP;

                    SoundManager.Play(SoundID.SE_0021, false);
                    // Take(1) fires a single tick after 5 seconds, which restores normal speed and
                    // starts WinImpl. AddTo ties the subscription to mEventResources.
                    Observable.Interval(TimeSpan.FromSeconds(5)).Take(1).Subscribe(
						_ =>
                        {
                            Time.timeScale = 1.0f;
                            StartCoroutine(WinImpl());
                        }).AddTo(mEventResources);
                    break;

                // ================== ゲームオーバー  =====================
                case GameState.LOSE:
                    // Like WIN, this runs once before switching to NOP. It stops both battle BGMs,
                    // and after 7 seconds it restores normal speed and opens the continue screen.
                    LockMenuButton();
                    mIsBlockUI = true;
					ScreenEffectAnimator.SetTrigger("Lose");
					mGameState = GameState.NOP;
					SoundManager.Play(SoundID.SE_0022, false);
					SoundManager.Stop(SoundID.BGM_0005);
                    SoundManager.Stop(SoundID.BGM_0006);
                    PlayVoiceRandom(SystemVoiceID.v_001_004_002, SystemVoiceID.v_007_004_003,
                                    SystemVoiceID.v_005_004_002);
					Observable.Interval(TimeSpan.FromSeconds(7)).Take(1).Subscribe(
						_ =>
						{
                            WarningEffectAnimator.SetTrigger("Idle");
							Time.timeScale = 1.0f;

							mContinueScreen.Open();
						})
						.AddTo(mEventResources);
                    break;
            }

            // ボス戦へ向かえ アラートアニメーションコントローラ
            if (null != WarningEffectAnimator && WarningEffectAnimator.gameObject.activeInHierarchy && GameState.NOP != mGameState)
            {
                // The alert runs only when ENEMY_GOAL is not set. The rate is the fraction of the
                // way the enemy still has to cover. For example, with length 100, position 85
                // gives 0.15 (red Warning) and position 65 gives 0.35 (WarningYellow).
                if ((MaskFunction & Const.MASK_FUNCTION_ENEMY_GOAL) == 0)
                {
                    var logicPositionRate = 1f - (saveInfos.StageCurrentPostion / mStageWayLength);
                    if (logicPositionRate <= 0.2f)
                    {
                        // mWarningAnimationTrigger remembers the last level, so the sound and
                        // trigger fire only when the level changes. Resetting the other triggers
                        // keeps a pending stale trigger from overriding the new one.
                        if (mWarningAnimationTrigger != "Warning")
                        {
                            SoundManager.Play(SoundID.SE_0023, false);
                            mWarningAnimationTrigger = "Warning";
                            WarningEffectAnimator.SetTrigger(mWarningAnimationTrigger);
                            WarningEffectAnimator.ResetTrigger("WarningYellow");
                        }
                    }
                    else if (logicPositionRate <= 0.4f)
                    {
                        if (mWarningAnimationTrigger != "WarningYellow")
                        {
                            SoundManager.Play(SoundID.SE_0023, false);
                            mWarningAnimationTrigger = "WarningYellow";
                            WarningEffectAnimator.SetTrigger(mWarningAnimationTrigger);
                            WarningEffectAnimator.ResetTrigger("Warning");
                        }
                    }
                    else
                    {
                        if (mWarningAnimationTrigger != "Idle")
                        {
                            mWarningAnimationTrigger = "Idle";
                            WarningEffectAnimator.SetTrigger(mWarningAnimationTrigger);
                            WarningEffectAnimator.ResetTrigger("WarningYellow");
                            WarningEffectAnimator.ResetTrigger("Warning");
                        }
                    }
                }
            }
        }
	}

    /// <summary>勝利演出の実処理</summary>
    /// <returns>IEnumerator</returns>
	protected IEnumerator WinImpl()
	{
		// Assigned inside the loading block and passed to BattleResult after the indicator is
		// gone.
		TmpPlayerData prevPlayerData = null;
		// The loading indicator is disposed when the using block ends, including through the yield
		// break on error.
		using (CommonUI.ShowLoadingIndicator(false)) {
			//サーバーへ通信
			var questInfo = mContextResult.QuestInfo;
			// The server call is wrapped as a lazy task so the coroutine can wait on it and then
			// inspect Exception or Result.
			var endBattle = CallEndBattle(questInfo.QuestId, questInfo.AreaManagedId, questInfo.AreaType, mContextResult).ToLazyTask();
			// As in LoseImpl, a failed call frees the objects and goes to the error handler.
			yield return endBattle.Start();
			if(null != endBattle.Exception){
				FreeObjects();
				SceneManager.ErrorHandler(endBattle.Exception);
				yield break;
			}

			// The result screens read the response from the context.
			mContextResult.EndBattleResult = endBattle.Result;
			mResultCompRewardInfo = endBattle.Result.result_comp_reward_info;
			// Player status is updated from the response, and the value UpdatePlayerStatus returns
			// is kept for the result performance.
			prevPlayerData = UpdatePlayerStatus(endBattle.Result);

			// The battle is over, so there is nothing left to resume.
			DeleteData();
		}

		DeleteAllEnemyIcon();
		// The result and reward screens play through BattleResult, and the coroutine waits until
		// that performance ends.
		mResult = new BattleResult(mQuestResultScreen, mQuestRewardScreen, prevPlayerData);
		yield return StartCoroutine(mResult.StartPerformance());

		// A supporter who is a player and no friend is offered a friend request, until the dialog closes.
		var supporter = mContextResult.SupporterStatus;
		if (null != supporter && supporter.PlayerId > 0 && !supporter.IsFriend)
		{
			// The dialog's close callback sets isClosed, and the loop waits one frame at a time
			// until then.
			var isClosed = false;
			var supportInfo = mContextResult.EndBattleResult.result_support_info;
			CommonUI.OpenDialog(InviteFriendDialogPrefab, () => isClosed = true).GetComponent<InviteFriendDialog>()
				.DrawSupporterStatus(supporter, null, supportInfo.support_point, supportInfo.total_card_exp);
			while (!isClosed)
			{
				yield return null;
			}
		}

		// The scene change runs as a task too, so any exception is caught here, the objects are
		// freed and the error handler is called.
		var changeScene = Observable.FromCoroutine(GotoNextscene).ToLazyTask();
		yield return changeScene.Start();
		if(changeScene.Exception != null){
			FreeObjects();
			SceneManager.ErrorHandler(changeScene.Exception);
		}
	}

	/// <summary>メニュー画面（旧救護院画面）を開く</summary>
	protected void OnMenu()
	{
		// The menu opens only during play states, not in NOP or WAIT. When the menu coroutine
		// finishes, the RETIRE return code opens the retire dialog.
		if( GameState.NOP != GameStatus
		&&	GameState.WAIT != GameStatus) {
			Observable.FromCoroutine(mMenuScreen.Run)
				.Subscribe((_) =>
				{
					if( mMenuScreen.Code == MenuScreen.ReturnCode.RETIRE) {
						Lose();						// リタイア選択
					}
				});
		}
	}

	/// <summary>メニューボタンを操作不可にする</summary>
	protected void LockMenuButton()
	{
		// Bit 0 of the mask corresponds to the first entry of Colliders in UpdateUiMask.
		MaskUI |= 1;
		MenuButton.state = UIButtonColor.State.Normal;
	}

    /// <summary>
    /// 敗北時処理のダイアログを開く
    /// </summary>
	protected void Lose()
	{
		// LoseImpl sets mIsLockDialog, so the retire dialog cannot reopen once a retire is under
		// way.
		if(!mIsLockDialog)
		{
            var isPushOk = false;
            // The close callback branches on isPushOk: OK starts LoseImpl, and any other close
            // returns to the menu through InitMenuScreen.
            var dialog = CommonUI.OpenDialog(MessageDialogPrefab,
                () =>
                {
                    mIsViewContinueDialog = false;
                    if (isPushOk)
                    {
                        StartLoseCoroutine();
                    }
                    else
                    {
                        InitMenuScreen();
                    }
                },
                false).GetComponent<MessageDialog>();

            var stage = mContextResult.StageInfo;
            int lossValue = stage.LoseGradePoint;

            // A negative LoseGradePoint is shown as its absolute value of points to be lost.
            // Otherwise the message has no point line.
            if (lossValue < 0)
            {
                dialog.SetMessage("リタイアしますか？", string.Format("このバトルで取得した経験値、ゴールド、\nアイテムは入手できなくなります。\nまた、リタイアにより階級ポイント[ff0000]{0}[-]を\n失います。\n\n本当にリタイアしますか？", Math.Abs(lossValue)));
            }
            else
            {
                dialog.SetMessage("リタイアしますか？", "このバトルで取得した経験値、ゴールド、\nアイテムは入手できなくなります。\n" + "\n" + "本当にリタイアしますか？");
            }

            dialog.AddButton("キャンセル", () =>
                {
                    dialog.Close();
                    isPushOk = false;
                }, "red");

            dialog.AddButton("OK", () =>
                {
                    dialog.Close();
                    isPushOk = true;
                }, "bule");
		}
	}

	protected void StartLoseCoroutine()
	{
		StartCoroutine(LoseImpl());
	}

	protected void InitMenuScreen()
	{
		if(GameState.NOP != GameStatus)
		{
			OnMenu();
		}
	}

	protected IEnumerator LoseImpl()
	{
		using (CommonUI.ShowLoadingIndicator(false)) {
			// The lock is set before the battle is uninitialized and the retire call is sent.
			mIsLockDialog = true;

			UnInitializeBattle();

			//サーバーへ通信

			var retireBattle = CallRetireBattle().ToLazyTask();
			yield return retireBattle.Start();
			if(null != retireBattle.Exception){
				FreeObjects();
				SceneManager.ErrorHandler(retireBattle.Exception);
				yield break;
			}
		}

		DeleteAllEnemyIcon();
		var stageInfo = mContextResult.StageInfo;
		var defencePoint = stageInfo.LoseRankingPoint;
		var gradePoint = stageInfo.LoseGradePoint;
		// A negative defence point shows both losses, a negative grade point alone shows only the
		// grade loss, and with neither no dialog appears. Each wait loop ends when the dialog is
		// destroyed or disabled.
		if(defencePoint < 0)
		{
			var dialog = CommonUI.OpenDialog(MessageDialogPrefab,null,true).GetComponent<MessageDialog>();
			dialog.SetMessage(string.Empty,string.Format("バトルに敗北したため下記ポイントを失いました。\r\n\r\n防衛ポイント　[FF0000]{0}pt[-]\r\n階級ポイント　[FF0000]{1}pt[-]",Math.Abs(defencePoint),Math.Abs(gradePoint)));
			dialog.AddButton("next",dialog.Close,"bule");
			while(dialog != null && dialog.enabled)
			{
				yield return null;
			}
		}
		else if( gradePoint < 0)
		{
			var dialog = CommonUI.OpenDialog(MessageDialogPrefab,null,true).GetComponent<MessageDialog>();
			dialog.SetMessage(string.Empty, string.Format("バトルに敗北したため下記ポイントを失いました。\r\n\r\n階級ポイント　[FF0000]{0}pt[-]",Math.Abs(gradePoint)));
			dialog.AddButton("next",dialog.Close,"bule");
			while(dialog != null && dialog.enabled)
			{
				yield return null;
			}
		}


		// The scene change is handled as in WinImpl.
		var changeScene = Observable.FromCoroutine(GotoNextscene).ToLazyTask();
		yield return changeScene.Start();
		if(changeScene.Exception != null){
			FreeObjects();
			SceneManager.ErrorHandler(changeScene.Exception);
		}
	}

	/// <summary>
	/// コンティニュー処理. Spends the stones on the server, then sends the enemy back to the start
	/// of the way and resumes the battle with the continue logo. Without enough stones the
	/// purchase dialog opens over the continue screen instead.
	/// </summary>
	protected IEnumerator ContinueBattle()
	{
		SoundManager.Play(SoundID.SE_0002, false, (int)SoundManager.PlayID.FirstPlay);

		using (CommonUI.ShowLoadingIndicator(false)) {
			// The server exchange spends CONTINUE_CONSUM_STONE_NUM stones of
			// CONTINUE_EXCHANGE_STONE_TYPE.
			var exchangeStone = CallExchangeStone(Const.CONTINUE_EXCHANGE_STONE_TYPE, Const.CONTINUE_CONSUM_STONE_NUM).ToLazyTask();
			yield return exchangeStone.Start();
			if(null != exchangeStone.Exception){
				var error = exchangeStone.Exception as WebAPI.WebAPIException;
				// Only a WebAPIException with the stone-shortage code is handled here.
				if(null == error || Const.STONE_SHORTAGE_ERROR != error.ErrorCode){
					// Any other error goes to the handler of OnClickContinueButton.
					throw exchangeStone.Exception;
				}

				// 鬼呪石不足
				CommonUI.OpenDialog(ShortagePrefab.gameObject).GetComponent<BattleShortageDialog>().Init(BattleScaneCameras);
				// Clearing the flag allows the continue dialog to be used again after the purchase
				// dialog.
				mIsViewContinueDialog = false;
				yield break;
			}
			// The local stone count takes the total the server reports.
			PlayerData.Status.Stones = exchangeStone.Result.total_stones;
		}

		mContinueScreen.Close();
		mIsViewContinueDialog = false;

		var saveInfos = mSaveInfos;
		saveInfos.IsLoseScreen = false;
		// Both the current and the saved stage position return to StartPoint. The field enemy is
		// placed there with an empty move gauge, and the result is saved for resuming.
		saveInfos.StageSavedPosition = saveInfos.StageCurrentPostion = mContextResult.StageInfo.StartPoint;
		if(null != mFieldEnemy){
			mFieldEnemy.CurrentPosition = saveInfos.StageCurrentPostion;
			mFieldEnemy.MovePoint = 0;
		}
		SaveData(saveInfos, this);

		// DrawLogoEffect plays the continue logo, then returns to ON_GAME and unlocks the UI.
		mIsDrawEffect = false;
		mGameState = GameState.CONTINUE;
	}

	/// <summary>UIマスク処理</summary>
	protected void UpdateUiMask()
	{
		// Bit i of the mask controls Colliders[i], and a set bit disables that collider. For
		// example, mask 5 (binary 101) disables the first and third. Null entries still consume a
		// bit.
		var mask = mMaskUI;
		foreach (var collider in Colliders)
		{
			if (null != collider) collider.enabled = 0 == (mask & 1);
			mask >>= 1;
		}
	}

	/// <summary>倍速ボタン状態反映</summary>
	protected void UpdateSpeedButton()
	{
		for (int i = 0, iMax = SpeedButton.Length; i < iMax; ++i)
		{
			// Shows only the button whose index matches the current RunSpeed value.
			SpeedButton[i].SetActive((RunSpeed)i == mSpeed);
		}
	}

	public void PlayerAnimationEvent(GameObject go, string message)
	{
		// Stays −1 when the object has no PlayerObject. The attack is then skipped, but OnAttack
		// is still invoked.
		var playerId = -1;
		var pobj = go.GetComponent<PlayerObject>();
		if(null != pobj)
		{
			playerId = pobj.PlayerStatus.ListId;
		}

		switch (message)
		{
			case "AttackHit":
				if(-1 != playerId)
				{
                    string seName=string.Empty;

                    // playerId is the ListId, so it indexes mPlayerStatusList directly. Hits count
                    // only during ON_GAME with a field enemy.
                    var status=mPlayerStatusList[playerId];
                    if(null != status && null != mFieldEnemy && mGameState == GameState.ON_GAME){
                        // A skill chain hit always uses SE_0049 and attacks with true.
                        // mIsExecResetMovePoint is consumed on the first such hit, starting
                        // MoveBreak and the damage and unison font effects once.
                        if( mIsSkillChainAttacking ){
                            status.Controller.GetComponent<PlayerObject>().Attack(status.ListId,true);
                            SoundManager.Play(SoundID.SE_0049,false);
                            if( mIsExecResetMovePoint ){
                                mIsExecResetMovePoint = false;
                                StartCoroutine(MoveBreak());
                                ChargeGaugeAnimator.SetTrigger("Damage");
                                ScreenEffectAnimator.SetTrigger("UnisonAttackFont");
                            }
                        }else{
                            // A normal hit picks its sound by attribute compatibility: strong uses
                            // SE_0048, weak uses SE_0050 and anything else uses SE_0049.
                            if(status.AttackAttrCompatibility==Battle.Const.ATTR_STRONG_NUM){
                                seName = SoundID.SE_0048;
                            }else if(status.AttackAttrCompatibility == Battle.Const.ATTR_WEAK_NUM){
                                seName = SoundID.SE_0050;
                            }else{
                                seName = SoundID.SE_0049;
                            }
                            status.Controller.GetComponent<PlayerObject>().Attack(status.ListId,false);
                            SoundManager.Play(seName,true);
                        }
                    }
				}
				if(null != OnAttack){
					OnAttack();
				}
				break;

			case "SpecialAttackHit":
				SoundManager.Play(SoundID.SE_0051,false);
				PlayerSpecialAttackEffect.SetTrigger("DamageEffect");
				break;
		}
	}

	public void UnisonCutinAnimationEvent(GameObject go,string message)
	{
		var id = -1;
		// A numeric message is a player Id. The last matching status supplies the ListId, and the
		// sound plays only if that player is on the field.
		if( int.TryParse(message,out id)){
			var playerList =mPlayerStatusList.Where(p=>p.Id==id);
			if(0<playerList.Count())
			{
				int listId = playerList.Last().ListId;
				// プレイヤーが戦闘シーンに出ていたら
				if(mPlayerStatusList[listId].IsOnField)
				{
        			SoundManager.Play(SoundID.SE_0041,false);
				}
			}
		}else if( message == "PlayVoice"){
			// "PlayVoice" plays the unison voice of every field player that has one.
			mFieldPlayers.Select(p=>p.VoiceUnisonClip).Where(clip=>null!=clip).ToList().ForEach(clip=>SoundManager.Play(clip,false));
		}
	}

	public void GroundAnimationEvent(GameObject go, string message)
	{
		switch (message)
		{
		case "ReverseMid":
			// ReverseMid alternates, so every second event switches to ENEMY_SORTIE and resets the
			// skip flag.
			if (mReverseScrollSkip)
			{
				mGameState = GameState.ENEMY_SORTIE;
				mReverseScrollSkip = false;
			}
			else
			{
				mReverseScrollSkip = true;
			}
			break;
		case "ReverseLoop":
			// In ENEMY_SORTIE, ReverseLoop plays the enemy voice, stops the ground scroll and
			// forces each field player into MOVE_REVERSE_END. With no players the round starts
			// here, because the ENEMY_SORTIE case in UpdateBattle needs at least one player.
			if (GameState.ENEMY_SORTIE == mGameState)
			{
				PlayVoice (mFieldEnemy.VoiceClip);
				mGround.SetScrollSpeed(0,false);
				var playerList = mFieldPlayers;

				playerList.ForEach(p=>p.Controller.FourceChangeState((int)PlayerObject.BattleStatus.MOVE_REVERSE_END));

				if (0 == playerList.Count())
				{
					mGameState = GameState.ROUND_START;
					mIsMovingReverse = false;
				}
				mGround.SetScrollSpeed(0,false);
			}
			break;
		}
	}

	protected void ItemDropAnimationEvent(GameObject go,string message)
	{
		var saveInfo = mSaveInfos;
		switch(message)
		{
			case "BoxIn":
				{
					var rank = mEnemyDropItemRank;
					// Ranks 1 to 4 map to DropItem[0] to DropItem[3], so rank 3 increments
					// DropItem[2]. Any other rank is ignored.
					if(rank>=1 && rank <=4)
					{
						--rank;
						++saveInfo.DropItem[rank];
					}
			}
			break;
		}
	}
}
