/*
 * Drives the player-side battle actions: special skills, the unison skill chain, formation
 * shuffles, supporter summons, placing characters on the field, and the flags for leader,
 * supporter and field effects. Special skills and the skill chain run in two stages. A Request
 * method checks the gates, fires a cut-in animator trigger and stamps mAnimStartTime. A later Exec
 * method waits until the time elapsed since then passes the length of the animator's current
 * layer-0 state, then changes player states and spends points. The stages share scene fields:
 * mFieldInfo, indexed by standing slot with null for an empty slot; mFieldPlayers, its non-null
 * list; mSaveInfos for points and timed buffs; and flags such as mIsBlockUI that one stage sets
 * and another clears.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

using Battle;
using Battle.Main;

using UniLinq;

public partial class BattleMainScene : MonoBehaviour, IScene, IScene<BattleMainSceneContext>
{
	/// <summary>
	/// フィールドにいるプレイヤーの特殊スキルをリクエストする
	/// </summary>
    /// <param name="id">プレイヤーリストのID</param>
	public void RequestSpecialSkill(int id)
    {
        // The cost is only checked against SummonPoints here; ExecSpecialSkill deducts it once the
        // cut-in has played.
        var saveInfos = mSaveInfos;
        var player = mPlayerStatusList[id];
        var tablewareId = player.PositionId;
        var summonPoint = player.GetStrengtheningCost(player.StrengthLevel);

        // Every gate must pass, including the special-attack bit being clear in MaskFunction and
        // the player having a slot whose entry is non-null. Any failure plays the rejection sound
        // SE_0007 instead.
        if( !mIsJumpingEnemy &&
            !mIsBlockUI &&
            !IsLockAction &&
            null != mFieldEnemy &&
            -1 != tablewareId &&
            null != mFieldInfo[tablewareId] &&
            GameState.ON_GAME == GameStatus &&
            8 != player.Status &&
            Battle.Const.MASK_FUNCTION_SPECIAL_ATTACK != (MaskFunction & Battle.Const.MASK_FUNCTION_SPECIAL_ATTACK) &&
            summonPoint <= saveInfos.SummonPoints )
        {
            // If the gates pass but the player is not on the field, nothing happens and no sound
            // plays.
            if( true == player.IsOnField )
            {
                // プレイヤーのアニメーターに特殊技のカットイントリガーを発行し、mSpecialSkillSetId に id を格納します。
                player.SkillCutinAnimator.SetTrigger(string.Format("Cutin{0}", player.SpecialSkill.Level));
                // ExecSpecialSkill and ExecSupportSkill measure the cut-in's elapsed time from
                // this stamp.
                mAnimStartTime = Time.time;

                SoundManager.Play(SoundID.SE_0032);

                // Levels 1 to 4 each add their own sound; any other level plays only the common
                // SE_0032.
                switch(player.SpecialSkill.Level)
                {
                    case 1:
                        SoundManager.Play(SoundID.SE_0033);
                        break;

                    case 2:
                        SoundManager.Play(SoundID.SE_0034);
                        break;

                    case 3:
                        SoundManager.Play(SoundID.SE_0035);
                        break;

                    case 4:
                        SoundManager.Play(SoundID.SE_0036);
                        break;
                }

                PlayVoice(player.VoiceSpecialSkillClip);

                // These three fields hand the request over to the later stage: the exec flag, the
                // UI block and the chosen player list index.
                mIsExecSpecialSkillAttack = true;
                IsBlockUI = true;
                mSpecialSkillSetId = id;
            }
        }
        else
        {
            SoundManager.Play(SoundID.SE_0007);
        }
    }

    /// <summary>
    /// フィールドにいるプレイヤーのユニゾン技をリクエストする
    /// </summary>
    public void RequestSkillChain()
    {
        // Requires at least one field player with Hp above zero and UnisonPoints at or above
        // MaxUnisonPoints; otherwise SE_0007 plays and nothing is started.
        if( null != mFieldEnemy &&
            0 < mFieldPlayers.Where(p => 0f < p.Hp).ToArray().Length &&
            MaxUnisonPoints <= UnisonPoints &&
            !IsJumpingEnemy &&
            GameState.ON_GAME == GameStatus &&
            !mIsBlockUI &&
            !IsLockAction )
        {
            // The enemy index is recorded so that ExecSkillChain can drop the chain if the enemy
            // changes before the cut-in ends.
            mSkillChainTargetEnemyIndex = mSaveInfos.CurrentEnemyIndex;
            mIsExecSkillChain = true;

            mUnionCutin.UpdateImages(mPlayerStatusList);
            // The format string has no placeholder, so the trigger name is the literal "Cutin1".
            mUnionCutin.Amimator.SetTrigger(string.Format("Cutin1", "Cutin1"));
            mAnimStartTime = Time.time;

            SoundManager.Play(SoundID.SE_0039);
            SoundManager.Play(SoundID.SE_0042);
        }
        else
        {
            SoundManager.Play(SoundID.SE_0007);
        }
    }

    /// <summary>
    /// 攻撃の属性を計算して、プレイヤーの攻撃補正に格納する
    /// </summary>
	public void SetAttributeToPlayer(EnemyStatus enemy, EnemyAttack enemyAttack, bool isMoveAttack)
    {
        // A move attack rates every occupied slot against the enemy. A normal attack rates only
        // the slots listed in enemyAttack.Direction, with each direction cast to a slot index.
        if( isMoveAttack )
        {
            foreach( var f in mFieldInfo )
            {
                if( null != f )
                {
                    // Column 0 of the table for the slot's attribute gives 2, column 1 gives 0,
                    // and anything else gives 1. PlayerDamage turns these into the effect suffixes
                    // L, S and M.
                    if( Battle.Const.ATTR_BUFF_TBL[ f.Attribute, 0 ] == enemy.Attribute )
                    {
                        f.DamageAttrCompatibility = 2;
                    }
                    else if( Battle.Const.ATTR_BUFF_TBL[ f.Attribute, 1 ] == enemy.Attribute )
                    {
                        f.DamageAttrCompatibility = 0;
                    }
                    else
                    {
                        f.DamageAttrCompatibility = 1;
                    }
                }
            }
        }
        else
        {
            foreach(var attackDir in enemyAttack.Direction)
            {
                // Direction values must be valid indices into mFieldInfo.
                var f = mFieldInfo[(int)attackDir];
                if( null != f )
                {
                    if( Battle.Const.ATTR_BUFF_TBL[ f.Attribute, 0 ] == enemy.Attribute )
                    {
                        f.DamageAttrCompatibility = 2;
                    }
                    else if( Battle.Const.ATTR_BUFF_TBL[ f.Attribute, 1 ] == enemy.Attribute )
                    {
                        f.DamageAttrCompatibility = 0;
                    }
                    else
                    {
                        f.DamageAttrCompatibility = 1;
                    }
                }
            }
        }
    }

	/// <summary>
	/// プレイヤーが敵に攻撃したときの処理
	/// </summary>
	protected void PlayerDamage(bool isRunAttack = false)
    {
        // Nothing is shown while a skill chain is pending or running, or outside ON_GAME.
        if( null != mFieldEnemy &&
            !mIsSkillChainAttacking &&
            !mIsExecSkillChain &&
            mGameState == GameState.ON_GAME )
        {
            var fieldInfo = mFieldInfo;
            if( false == isRunAttack )
            {
                // A run attack skips triggering the enemy's own attack animation and only shows
                // hit effects and sound.
                var enemyObject = mFieldEnemy.Controller.GetComponent<EnemyObject>();
                enemyObject.Attack(enemyObject.EnemyAttack);
            }
            foreach(var f in fieldInfo)
            {
                // Slots whose compatibility is -1 have no pending rating and are skipped.
                if( null != f && null != f.Controller && -1 != f.DamageAttrCompatibility )
                {
					var effect = mDamageEffectManager.GetNextInstance();
					effect.gameObject.SetActive(true);

					if( null != effect )
                    {
                        var imageName = string.Empty;
                        var effectName = string.Empty;
                        // If the enemy attribute has no entry, imageName stays empty and the
                        // effect name is just the size suffix.
                        if( Battle.Const.ATTR_TO_DAMAGE_EFFECT_NAME.ContainsKey(mFieldEnemy.Attribute) )
                        {
                            imageName = Battle.Const.ATTR_TO_DAMAGE_EFFECT_NAME[ mFieldEnemy.Attribute ];
                        }

                        if( f.DamageAttrCompatibility == 2 )
                        {
                            effectName = "L";
                        }
                        else if( f.DamageAttrCompatibility == 0 )
                        {
                            effectName = "S";
                        }
                        else
                        {
                            effectName = "M";
                        }

                        // For example, compatibility 2 against an attribute mapped to some prefix
                        // shows prefix + "L" on that player's object.
                        effect.Show(imageName + effectName, f.Controller.gameObject);

                        // Resetting to -1 makes each rating from SetAttributeToPlayer produce
                        // exactly one effect; later calls skip the slot until it is rated again.
                        f.DamageAttrCompatibility = -1;
                    }
                }
            }

            // Run attacks and enemies flagged IsStrongDamageSound share SE_0048; all other hits
            // use SE_0050.
            if( isRunAttack )
            {
                SoundManager.Play(SoundID.SE_0048, true);
            }
            else if( mFieldEnemy.IsStrongDamageSound )
            {
                SoundManager.Play(SoundID.SE_0048, true);
            }
            else
            {
                SoundManager.Play(SoundID.SE_0050, true);
            }
        }
    }

    /// <summary>
    /// プレイヤーの特殊スキルを敵にあてる処理
    /// </summary>
	public void SpecialSkillToEnemy(PlayerStatus player)
    {
        // Effect type 12 has its delegate run after the damage below; every other type runs its
        // delegate first.
        if( 12 != player.SpecialSkill.EffectType )
        {
            mPlayerSpecialSkillDelegateList[ player.SpecialSkill.EffectType ](player);
        }

        // Types 4 and 14 deal no damage to the enemy; all other types fall through to the damage
        // step.
        switch( player.SpecialSkill.EffectType )
        {
            case 4:
            case 14:
                break;

            default:
                EnemyStatus enemy = mFieldEnemy;
                if( null != enemy )
                {
                    EnemyObject eo = (EnemyObject)enemy.Controller;
                    // Damage is computed with SPECIAL_ATTACK_RATE. The popup is highlighted when
                    // the player's AttackAttrCompatibility is 2.
                    int damage = enemy.Attacked(player, enemy, Battle.Const.SPECIAL_ATTACK_RATE);

                    DamagePopup pop = mDamagePopupManager.GetNextInstance();
                    if( null != pop )
                    {
                        pop.Show(
                            damage,
                            enemy.Controller.gameObject,
                            player.AttackAttrCompatibility == 2 );
                    }

                    // A surviving enemy whose Vitality has reached MaxVitality is stunned and its
                    // Vitality restarts from zero.
                    if( 0f < enemy.Hp )
                    {
                        if( enemy.MaxVitality <= enemy.Vitality )
                        {
                            // 動けなくするために怯みをいれる
                            enemy.Vitality = 0;
                            enemy.LastAttackTime = Time.time;
                            eo.FourceChangeState((int)EnemyObject.BattleStatus.STUN);
                        }
                    }
                    else
                    {
                        // With the enemy-die bit set in MaskFunction, a killing blow leaves the
                        // enemy at 1 Hp instead of changing it to DEAD.
                        if( Battle.Const.MASK_FUNCTION_ENEMY_DIE != (MaskFunction & Battle.Const.MASK_FUNCTION_ENEMY_DIE) )
                        {
                            eo.FourceChangeState((int)EnemyObject.BattleStatus.DEAD);
                        }
                        else
                        {
                            enemy.Hp = 1f;
                        }
                    }
                }
                break;
        }

        if( 12 == player.SpecialSkill.EffectType )
        {
            mPlayerSpecialSkillDelegateList[player.SpecialSkill.EffectType]( player );
        }

        // Clearing these three flags ends the special-skill sequence and unblocks the UI,
        // whichever branch ran.
        mIsBlockUI = false;
        mIsExecSpecialSkillAttack = false;
        mIsSpecialSkillAttacking = false;
    }

    /// <summary>
    /// 特殊スキル開始のモーション終了からして、ゲーム側に反映する処理
    /// </summary>
    /// <param name="id">プレイヤーリストのID</param>
    protected bool ExecSpecialSkill(int id)
    {
		var ret = false;

        var saveInfos = mSaveInfos;
        var player = mPlayerStatusList[id];

        // With no enemy on the field, the request stays pending and mIsExecSpecialSkillAttack
        // remains set.
        if( null != mFieldEnemy )
        {
            var info = player.SkillCutinAnimator.GetCurrentAnimatorStateInfo(0);
            var length = info.length;

            // OnSpecialSkill fires on every call made while waiting, not just once per skill.
            if( null != OnSpecialSkill )
            {
                OnSpecialSkill();
            }

            // For example, with a 1.5 s cut-in state, started at 10.0, the player changes state on
            // the first call after time 11.5.
            if( length < ( Time.time - mAnimStartTime ) )
            {
				// The cost is read again from StrengtheningCostList at the current StrengthLevel
				// when it is spent, rather than kept from the request.
				var specialSkillCost = player.StrengtheningCostList[player.StrengthLevel];
                var po = (PlayerObject)player.Controller;
                po.FourceChangeState((int)PlayerObject.BattleStatus.SPECIAL_SKILL);
                saveInfos.SummonPoints -= specialSkillCost;
                mIsSpecialSkillAttacking = true;
                mIsExecSpecialSkillAttack = false;
            }
        }

		return(ret);
    }

    /// <summary>
    /// ユニゾン技をゲーム側に反映する処理
    /// </summary>
    protected void ExecSkillChain()
    {
        var saveInfos = mSaveInfos;
        var info = mUnionCutin.Amimator.GetCurrentAnimatorStateInfo(0);
        var length = info.length;

        // 演出が終わっていること／すべてのプレイヤーが待機モーション状態であること／
        // フィールド上の敵が生存していること、をユニゾン技を実行する条件とする
        if ( length < ( Time.time - mAnimStartTime ) && mIsPlayersStateAllWait )
        {
            // If the enemy changed during the cut-in, the chain is cancelled. UnisonPoints are
            // kept and SkillChainCount is not incremented.
            if( saveInfos.CurrentEnemyIndex != mSkillChainTargetEnemyIndex )
            {
                mIsExecSkillChain = false;
            }
            else
            {
                var enemy = mFieldEnemy;
                if( null != enemy )
                {
                    // スポーン状態等ではない味方
                    var activeFieldInfo = mFieldPlayers.Where(p => 0f < p.Hp).ToList();
                    // 正直こんな処理いれたくない。ユニゾン技演出時にエフェクトを揺らしてるせいで
                    // 揺れてる最中にキャラを自動移動させるとエフェクトと実際の描画位置がずれるから。
                    // Each one plays its unison attack, whose hits deal the chain's damage and roll the break.
                    activeFieldInfo.ForEach(p => p.Controller.FourceChangeState((int)Battle.Main.PlayerObject.BattleStatus.COOP_ATACK));

                    // Points are spent only here, after the state change succeeds for a present
                    // enemy. mIsSkillChainAttacking blocks PlayerDamage until it is cleared.
                    saveInfos.UnisonPoints = 0f;
                    mIsExecSkillChain = false;
                    mIsSkillChainAttacking = true;
                    mIsExecResetMovePoint = true;
                    ++mSaveInfos.SkillChainCount;
                }
            }
        }
    }

    /// <summary>
    /// シャッフルをゲーム側に反映する処理
    /// </summary>
    protected void ExecShuffle()
    {
        // When locked or already rotating, the shuffle is skipped, but mIsExecShuffle is still
        // cleared below, so the request is dropped rather than retried.
        if( !IsLockAction &&
            !mIsRotating )
        {
            Debug.Assert( null != mShufflePositionList );
            Debug.Assert( null != mFieldInfo );
            Debug.Assert( null != mCircleObject );
            Debug.Assert( null != mCircleObject.StandingPositionList );
            Debug.Assert( null != ScreenEffectAnimator );
            Debug.Assert( null != CameraWiggleAnimator );

            // シャッフルするキーとシャッフル後の値
            var indexKeys  = mShufflePositionList.Select(kv => kv.Key).ToArray();
            // シャッフルするキー以外のキー
            var unchanged = mFieldPlayers.Select(p => (short)p.PositionId).Union(indexKeys).Except(PLACE_LIST.Intersect(indexKeys)).ToArray();

            // The copy is needed because destinations are written from the old layout; reading
            // mFieldInfo directly would pick up players already moved in this loop.
            var buf = (PlayerStatus[])mFieldInfo.Clone(); // シャッフルする前の状態を保存する
            Array.Clear(mFieldInfo, 0, mFieldInfo.Length);

            // 移動させないものはそのまま
            foreach(var id in unchanged)
            {
                mFieldInfo[id] = buf[id];
            }

            foreach(var kv in mShufflePositionList)
            {
                // The destination must receive a non-null player, since its Controller is used
                // right away.
                mFieldInfo[kv.Value] = buf[kv.Key];
                var controller = (PlayerObject)mFieldInfo[kv.Value].Controller;
                controller.ShuffleToStandPosition(kv.Value);
            }

            var standingPositionList = mCircleObject.StandingPositionList;
            // Every standing position is re-bound to the player now in its slot, or to null when
            // the slot is empty, so the view matches mFieldInfo.
            standingPositionList.ForEach(s => 
            {
                if( null != mFieldInfo[s.Id] )
                {
                    s.RenewCharacterObject((PlayerObject)mFieldInfo[s.Id].Controller);
                }
                else
                {
                    s.RenewCharacterObject(null);
                }
            });

            ScreenEffectAnimator.SetTrigger(ANIM_STATE_TRIGGER_BREAK_FORMATION);
            CameraWiggleAnimator.SetTrigger(ANIM_STATE_TRIGGER_WIGGLE);

            mIsShuffling = true;
        }

        mIsExecShuffle = false;
    }

    /// <summary>
    /// サポートスキルをゲーム側に反映する処理
    /// </summary>
    protected void ExecSupportSkill()
    {
        if( null != mFieldEnemy )
        {
            var fieldInfo = mFieldInfo;
            var supporter = mContextResult.SupporterStatus;

            // The summon waits while a special skill section or a pending skill chain is active,
            // or while a supporter is already invoking.
            if( false == IsSpecialSkillAttackSection &&
                false == mIsExecSkillChain &&
                false == mIsSupporterSkillInvoking )
            {
                var info = supporter.SkillCutinAnimator.GetCurrentAnimatorStateInfo(0);
                var length = info.length;
                if( null != OnSpecialSkill )
                {
                    OnSpecialSkill();
                }

                if( length < ( Time.time - mAnimStartTime ) )
                {
	                var saveInfos = mSaveInfos;
                    // One empty slot from PLACE_LIST is picked at random; Random.Range with
                    // integers excludes the upper bound, so the index runs from 0 to count - 1.
                    var id = PLACE_LIST.Where(i => null == fieldInfo[i]).ElementAt(UnityEngine.Random.Range(0, PLACE_LIST.Where(i => null == fieldInfo[i]).Count()));
                    var standingPos = this.mCircleObject.StandingPositionList[id];

					// The attribute is set and SkillCost is spent before the slot check below.
					SetAttributeToEnemy(supporter);
	                var supporterSkillCost = supporter.SkillCost;
	                saveInfos.SummonPoints -= supporterSkillCost;

					if( null == fieldInfo[id] )
                    {
                        standingPos.AppearSupportCharacter(id, supporter);
                        // The exec flag stays set until the supporter actually appears, so the
                        // method keeps being called while the cut-in plays.
                        mIsExecSupporterSkill = false;
                        mIsSupporterSkillInvoking = true;
                    }
                }
            }
        }
        else
        {
            // With no enemy present, the supporter request is discarded.
            mIsExecSupporterSkill = false;
        }
    }

    /// <summary>
    /// キャラ情報パネルから渡されたプレイヤーIDをもとにフィールド情報を登録し、生成したキャラの設定をする処理
    /// </summary>
    protected PlayerStatus SetFieldInfo(
        CharacterInfoPanel infoPanel,
        StandingPosition field )
    {
        PlayerStatus ret = null;
        var saveInfos = mSaveInfos;
        var pos = field.Id;

        // Placement needs an empty slot and IsLockSortie to be off; otherwise null is returned and
        // nothing changes.
        if( null == mFieldInfo[pos] &&
            !IsLockSortie )
        {
            ret = mPlayerStatusList[infoPanel.PlayerListId];
            var playerSummonPoint = ret.SortieCost;
            field.OnDropedPanelItem(infoPanel);
            mFieldInfo[pos] = ret;
            // mFieldPlayers is rebuilt from the slots in slot order, so it always matches
            // mFieldInfo after a placement.
            mFieldPlayers = mFieldInfo.Where(s => null != s).ToList();
            // ユニゾン値最大・Move Point減少 更新
            UpdateUnisonParams();
            UpdateMovePointDecrease();

            // Outside ON_GAME the character is placed for free. During play the sortie cost moves
            // from SummonPoints to UseSummonPoints.
            if( GameState.ON_GAME == GameStatus )
            {
                saveInfos.SummonPoints -= playerSummonPoint;
                saveInfos.UseSummonPoints += playerSummonPoint;
                SoundManager.Play(SoundID.SE_0029);
            }
        }

        return(ret);
    }

    /// <summary>
    /// プレイヤーごとにリーダースキルの各効果内容の条件を満たしているかどうかの結果を格納する
    /// </summary>
    protected void SetLeaderSkillEffectFlag()
    {
        // Each Cond entry is used directly as an index into the CheckLeaderSkillCond table. Flag i
        // on every player records whether entry i holds for that player.
        mPlayerStatusList.ForEach
        ( p => 
            Enumerable.Range(0, mLeaderSkill.Cond.Count()).ToList().ForEach
            ( i =>
                p.IsAffectedLeaderSkill[i] = CheckLeaderSkillCond(mLeaderSkill.Cond[i], p)
            )
        );
    }

    /// <summary>
    /// プレイヤーごとにサポーターの各効果内容の条件を満たしているかどうかの結果を格納する
    /// </summary>
    protected void SetSupporterSkillEffectFlag()
    {
        var contextResult = mContextResult;
        // Without a supporter, the IsAffectedSupporterSkill flags are left as they were.
        if ( null != contextResult.SupporterStatus )
        {
            mPlayerStatusList.ForEach
            ( p => 
                Enumerable.Range(0, contextResult.SupporterStatus.LeaderSkill.Cond.Count()).ToList().ForEach
                ( i =>
                    p.IsAffectedSupporterSkill[i] = CheckLeaderSkillCond(contextResult.SupporterStatus.LeaderSkill.Cond[i], p)
                )
            );
        }
    }    

    /// <summary>
    /// プレイヤーごとにフィールド効果の各効果内容の条件を満たしているかどうかの結果を格納する
    /// </summary>
    protected void SetFieldEffectFlag()
    {
        mPlayerStatusList.ForEach(p => 
            Enumerable.Range(0, mContextResult.StageInfo.FieldEffects.Length).ToList().ForEach(i =>
            {
                var fieldEffect = mContextResult.StageInfo.FieldEffects[i];
                // CondIDs are one-based, hence c - 1. The effect applies only when every condition
                // holds, and an effect with no CondIDs applies to every player.
                var unaffect = fieldEffect.CondIDs.Any(c => !this.CheckLeaderSkillCond(c - 1, p));
                p.IsAffectedFieldEffect[i] = !unaffect;
            })
        );
    }

    /// <summary>
    /// リーダースキルとフィールド効果の効果内容の条件を満たしているかどうかの判定する処理
    /// </summary>
    protected bool CheckLeaderSkillCond(int cond, PlayerStatus p)
    {
        // The table is indexed by cond; only the chosen lambda is evaluated.
        Func<bool> func = () => false;
        // Index 0 is always false, 1 needs five distinct attributes, 2 at least three, 3 a single
        // shared race, and 4 is always true. 5 and 6 test the player's race, 7 to 9 are always
        // false, and 10 to 14 test one attribute each. The team checks read all of
        // mPlayerStatusList, not only the field.
        Func<bool>[] checks = {
                                 func,
                                 () => 5 == mPlayerStatusList.Where(c => null != c).Select(c => c.Attribute).Distinct().Count(),
                                 () => 3 <= mPlayerStatusList.Where(c => null != c).Select(c => c.Attribute).Distinct().Count(),
                                 () => 1 == mPlayerStatusList.Where(c => null != c).Select(c => c.Race).Distinct().Count(),
                                 () => true,
                                 () => p.Race == (int)Battle.Const.CharaRace.HUMAN,
                                 () => p.Race == (int)Battle.Const.CharaRace.VAMPIRE,
                                 () => false,
                                 () => false,
                                 () => false,
                                 () => p.Attribute == (int)Battle.Const.CharaAttribute.FIRE,
                                 () => p.Attribute == (int)Battle.Const.CharaAttribute.WATER,
                                 () => p.Attribute == (int)Battle.Const.CharaAttribute.TREE,
                                 () => p.Attribute == (int)Battle.Const.CharaAttribute.LITE,
                                 () => p.Attribute == (int)Battle.Const.CharaAttribute.DARKNESS };

        // Any cond outside 0 to 14 throws IndexOutOfRangeException.
        return checks[cond]();
    }

    /// <summary>
    /// キャラクター特殊スキルをゲーム側に反映する処理
    /// </summary>
    protected void SpecialSkiilDelegate1(PlayerStatus player)
    {
        var specialSkill = player.SpecialSkill;
        var saveInfos = mSaveInfos;

        // The slow is applied when none is active, or when AllowOverlap is 0. With an active slow
        // and a nonzero AllowOverlap, nothing changes.
        if( 0f == saveInfos.MovePointDecreaseCount ||
            0 == specialSkill.AllowOverlap )
        {
            PlayParamFluctuateEffect(mFieldEnemy.Controller, "SpeedDown");

            if( 0f == saveInfos.MovePointDecreaseCount )
            {
                // For example, an EffectValue of 20 gives a rate of 0.8. Applying it again while
                // active multiplies, giving 0.8 × 0.8 = 0.64.
                saveInfos.MovePointDecreaseRate = ( 100f - (float)specialSkill.EffectValue ) / 100f;
            }
            else
            {
                saveInfos.MovePointDecreaseRate *= ( 100f - (float)specialSkill.EffectValue ) / 100f;
            }

            // Each application sets the remaining duration to EffectTime rather than adding to it.
            saveInfos.MovePointDecreaseCount = specialSkill.EffectTime;
        }
    }

    /// <summary>
    /// キャラクター特殊スキルをゲーム側に反映する処理
    /// </summary>
    protected void SpecialSkiilDelegate2(PlayerStatus player)
    {
        var specialSkill = player.SpecialSkill;
        // Targets 1 and 2 multiply the gain by the number of matching field players, so with none
        // the gain is zero. Any other target value only refreshes the unison parameters.
        switch( specialSkill.EffectTarget )
        {
            case 0: // 自身
                SpecialSkillUnisonUp(specialSkill, 1);
                PlayParamFluctuateEffect(player.Controller, "CooperationUp");
                break;

            case 1: // 味方 えびてん全員
                {
                    var effectPlayers = mFieldPlayers.Where(p => p.Race == (int)Battle.Const.CharaRace.HUMAN);
                    SpecialSkillUnisonUp(specialSkill, effectPlayers.Count());
                    effectPlayers.ToList().ForEach(c =>
                        PlayParamFluctuateEffect(c.Controller, "CooperationUp")
                    );
                }
                break;

            case 2: // 味方 けものエルフ全員
                {
                    var effectPlayers = mFieldPlayers.Where(p => p.Race == (int)Battle.Const.CharaRace.VAMPIRE);
                    SpecialSkillUnisonUp(specialSkill, effectPlayers.Count());
                    effectPlayers.ToList().ForEach(c =>
                        PlayParamFluctuateEffect(c.Controller, "CooperationUp")
                    );
                }
                break;
                
            case 3: // 味方 全体
                SpecialSkillUnisonUp(specialSkill, mFieldPlayers.Count());
                mFieldPlayers.ForEach(c =>
                    PlayParamFluctuateEffect(c.Controller, "CooperationUp")
                );
                break;
        }

        UpdateUnisonParams();
    }

    /// <summary>
    /// ユニゾン上昇用のパラメータを計算し格納
    /// </summary>
    /// <param name="specialSkill">特殊スキル</param>
    /// <param name="effectPlayerCount">効果対象のプレイヤー数</param>
    protected void SpecialSkillUnisonUp(SpecialSkill specialSkill, int effectPlayerCount)
    {
        // For example, EffectValue 10 with three players gives 30. At a deltaTime of 0.02 the
        // speed is 30 × (0.02 / 0.3) = 2.
        mSpecialSkillUnisonUpValue = specialSkill.EffectValue * effectPlayerCount;
        // The speed depends on the frame time at the moment of the call.
        mSpecialSkillUnisonUpSpeed = mSpecialSkillUnisonUpValue * (Time.deltaTime / 0.3f);
    }

    /// <summary>
    /// キャラクター特殊スキルをゲーム側に反映する処理
    /// </summary>
    protected void SpecialSkiilDelegate3(PlayerStatus player)
    {
        var specialSkill = player.SpecialSkill;
        var saveInfos = mSaveInfos;

        // Uses the same overlap rule as SpecialSkiilDelegate1: the rate starts at 0.5 and becomes
        // 0.25 when applied again while active.
        if( 0f == saveInfos.SkillHarfCostCount ||
            0 == specialSkill.AllowOverlap )
        {
            mFieldPlayers.ForEach(p =>
                PlayParamFluctuateEffect(p.Controller, "CostHalf")
            );

            if( 0f == saveInfos.SkillHarfCostCount )
            {
                saveInfos.SkillHarfCostRate = 0.5f;
            }
            else
            {
                saveInfos.SkillHarfCostRate *= 0.5f;
            }

            saveInfos.SkillHarfCostCount = specialSkill.EffectTime;
        }
    }

    /// <summary>
    /// キャラクター特殊スキルをゲーム側に反映する処理
    /// </summary>
    protected void SpecialSkiilDelegate4(PlayerStatus player)
    {
        var specialSkill = player.SpecialSkill;
        // Uses the same targeting as SpecialSkiilDelegate2. Only field players are healed, and
        // each one by the full EffectValue.
        switch( specialSkill.EffectTarget )
        {
            case 0:
                SpecialSkillRecovery(player, specialSkill.EffectValue);
                break;

            case 1:
                mFieldPlayers.Where(p => p.Race == (int)Battle.Const.CharaRace.HUMAN).ToList().ForEach(p =>
                    SpecialSkillRecovery(p, specialSkill.EffectValue)
                );
                break;

            case 2:
                mFieldPlayers.Where(p => p.Race == (int)Battle.Const.CharaRace.VAMPIRE).ToList().ForEach(p =>
                    SpecialSkillRecovery(p, specialSkill.EffectValue)
                );
                break;

            case 3:
                mFieldPlayers.ForEach(p =>
                    SpecialSkillRecovery(p, specialSkill.EffectValue)
                );
                break;
        }
    }

    /// <summary>
    /// Heals by effectValue, capped at MaxHp truncated to an int. For example, Hp 80 and MaxHp 100
    /// with a value of 30 gives 110, clamped to 100.
    /// </summary>
    protected void SpecialSkillRecovery(PlayerStatus player, int effectValue)
    {
        // A player with Hp at or below zero is not revived and gets no effect.
        if( 0f < player.Hp )
        {
            PlayParamFluctuateEffect(player.Controller, "HpUp");
            player.Hp += effectValue;

            if( (int)player.MaxHp < player.Hp )
            {
                player.Hp = (int)player.MaxHp;
            }
        }
    }
}
