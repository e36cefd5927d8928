/*
 * Applies the effects of players' special skills and settles the field enemy's turn outcomes.
 * Skills can deal damage to the field enemy with stun or death checks, roll status ailments onto
 * it, or grant timed attack, defense or agility boosts to a chosen group of field players. The
 * enemy side covers the break roll after a chain attack, the stun move against every field player,
 * reaching the end of the stage, and clearing a defeated enemy while saving progress into
 * mSaveInfos. mFieldEnemy, mFieldPlayers and the MaskFunction bits are shared throughout; the mask
 * bits decide whether enemies die, whether reaching the goal loses the battle, and whether
 * progress is saved. mIsExecEnemyMove is set by RequestMoveAttack and cleared by MoveBreak and
 * ClearCurrentEnemyObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UniLinq;

public partial class BattleMainScene : MonoBehaviour, IScene<BattleMainSceneContext> {
    /// <summary>
    /// Deals scaled damage: EffectValue is read as a percentage and passed to Attacked as a rate,
    /// so EffectValue 150 gives a rate of 1.5. Nothing happens while no enemy is on the field.
    /// </summary>
    protected void SpecialSkiilDelegate5(Battle.Main.PlayerStatus player) {
        Battle.SpecialSkill skill = player.SpecialSkill;
        Battle.Main.EnemyStatus enemy = mFieldEnemy;
        if (null != enemy) {
            Battle.Main.EnemyObject eo = (Battle.Main.EnemyObject)enemy.Controller;
            int added = enemy.Attacked(player, enemy, skill.EffectValue / 100.0f);
            // The popup pool may return null, in which case the damage is still applied but
            // nothing is shown; the emphasised style is used when SetAttributeToEnemy has rated
            // the caster's attribute as 2 against this enemy.
            Battle.DamagePopup popup = mDamagePopupManager.GetNextInstance();
            if (null != popup) {
                popup.Show(added,
                           enemy.Controller.gameObject,
                           player.AttackAttrCompatibility == 2);
            }
            if (0.0f < enemy.Hp) {
                // A surviving enemy is stunned only once Vitality has reached MaxVitality.
                // Vitality is reset to 0 so the next stun needs a full refill, and LastAttackTime
                // records when the stun began.
                if (enemy.MaxVitality <= enemy.Vitality) {
                    enemy.Vitality = 0;
                    enemy.LastAttackTime = Time.time;
                    eo.FourceChangeState((int)Battle.Main.EnemyObject.BattleStatus.STUN);
                }
            }
            else {
                // With the ENEMY_DIE mask bit set, a lethal hit leaves the enemy at 1 HP and it
                // never enters the DEAD state.
                if ((MaskFunction & Battle.Const.MASK_FUNCTION_ENEMY_DIE) == 0) {
                    eo.FourceChangeState((int)Battle.Main.EnemyObject.BattleStatus.DEAD);
                }
                else {
                    enemy.Hp = 1.0f;
                }
            }
        }
    }

    /// <summary>
    /// Delegates 6, 7 and 8 differ only in the ailment id handed to SetAbnormalState.
    /// </summary>
    protected void SpecialSkiilDelegate6(Battle.Main.PlayerStatus player) {
        this.SetAbnormalState(player, (int)Battle.Const.SpecialSkillEffect.POISON);
    }
    protected void SpecialSkiilDelegate7(Battle.Main.PlayerStatus player) {
        this.SetAbnormalState(player, (int)Battle.Const.SpecialSkillEffect.BLIND);
    }
    protected void SpecialSkiilDelegate8(Battle.Main.PlayerStatus player) {
        this.SetAbnormalState(player, (int)Battle.Const.SpecialSkillEffect.CONFUSION);
    }
    /// <summary>
    /// Rolls the skill's hit chance and, on a hit, attaches a pooled status effect with the given
    /// state id to the field enemy. Because the roll lies in [0, 1), HitRate 0.3 hits when the roll
    /// is below 0.3, HitRate 1.0 always hits and HitRate 0 never does; with no field enemy nothing
    /// is added.
    /// </summary>
    protected void SetAbnormalState(Battle.Main.PlayerStatus player, int state) {
        Battle.SpecialSkill skill = player.SpecialSkill;
        float rate = 0;
        // debug  Random.Range(0, 1) max内含0.069804%の外れ値が出たのでリトライを行う
        do {
            rate = UnityEngine.Random.Range(0, 1.0f);
        } while (1.0f == rate);

        if (rate < skill.HitRate && null != mFieldEnemy) {
            Battle.StatusEffect buff = (Battle.StatusEffect)mStatusEffectManager.GetNextInstance();
            Battle.Main.EnemyObject eo = (Battle.Main.EnemyObject)mFieldEnemy.Controller;

            // バフデバフの上書き効果
            if (skill.AllowOverlap == 2) {
                eo.StatusEffectList.Where(e => e.Type == 2).ToList().ForEach(e => {
                    e.TimeLength = 0.0f;
                });
            }
            // The new effect carries the skill's duration, strength and AllowOverlap value, and is
            // appended to the enemy's list alongside any effects still running.
            buff.Set(eo.gameObject, state, skill.EffectTime, skill.EffectValue, skill.AllowOverlap);
            eo.StatusEffectList.Add(buff);
        }
    }
    /// <summary>
    /// EffectTarget picks the recipients: 0 is the caster only, 1 is players of Race 2, 2 is Race
    /// 0, 3 is every field player, and 5 to 9 are players of Attribute 0 to 4. Value 4, or any
    /// value outside these, applies nothing. SpecialSkiilAttackUp and SpecialSkiilAgilityUp use the
    /// same table.
    /// </summary>
    protected void SpecialSkiilDefenseUp(Battle.Main.PlayerStatus player) {
        Battle.SpecialSkill skill = player.SpecialSkill;
        switch (skill.EffectTarget) {
            case 0:
                this.SpecialSkillDefenseUp(player, skill);
                break;
            case 1:
                mFieldPlayers.Where(p => p.Race == 2).ToList().ForEach(p => {
                    this.SpecialSkillDefenseUp(p, skill);
                });
                break;
            case 2:
                mFieldPlayers.Where(p => p.Race == 0).ToList().ForEach(p => {
                    this.SpecialSkillDefenseUp(p, skill);
                });
                break;
            case 3:
                mFieldPlayers.ForEach(p => {
                    this.SpecialSkillDefenseUp(p, skill);
                });
                break;
            case 5:
                mFieldPlayers.Where(p => p.Attribute == 0).ToList().ForEach(p => {
                    this.SpecialSkillDefenseUp(p, skill);
                });
                break;
            case 6:
                mFieldPlayers.Where(p => p.Attribute == 1).ToList().ForEach(p => {
                    this.SpecialSkillDefenseUp(p, skill);
                });
                break;
            case 7:
                mFieldPlayers.Where(p => p.Attribute == 2).ToList().ForEach(p => {
                    this.SpecialSkillDefenseUp(p, skill);
                });
                break;
            case 8:
                mFieldPlayers.Where(p => p.Attribute == 3).ToList().ForEach(p => {
                    this.SpecialSkillDefenseUp(p, skill);
                });
                break;
            case 9:
                mFieldPlayers.Where(p => p.Attribute == 4).ToList().ForEach(p => {
                    this.SpecialSkillDefenseUp(p, skill);
                });
                break;
        }
    }
    /// <summary>
    /// Overwrites rather than adds. Recasting resets the duration to EffectTime and replaces the
    /// rate, so a boost of 20 followed by one of 10 leaves 10.
    /// </summary>
    protected void SpecialSkillDefenseUp(Battle.Main.PlayerStatus player, Battle.SpecialSkill specialSkill) {
        PlayParamFluctuateEffect(player.Controller, "DefenseUp");
        player.DefenseUpCount = specialSkill.EffectTime;
        player.DefenseUpRate = specialSkill.EffectValue;
    }
    /// <summary>
    /// Same target selection as SpecialSkiilDefenseUp, but it sets the attack boost.
    /// </summary>
    protected void SpecialSkiilAttackUp(Battle.Main.PlayerStatus player) {
        Battle.SpecialSkill skill = player.SpecialSkill;
        switch (skill.EffectTarget) {
            case 0:
                this.SpecialSkillAttackUp(player, skill);
                break;
            case 1:
                mFieldPlayers.Where(p => p.Race == 2).ToList().ForEach(p => {
                    this.SpecialSkillAttackUp(p, skill);
                });
                break;
            case 2:
                mFieldPlayers.Where(p => p.Race == 0).ToList().ForEach(p => {
                    this.SpecialSkillAttackUp(p, skill);
                });
                break;
            case 3:
                mFieldPlayers.ForEach(p => {
                    this.SpecialSkillAttackUp(p, skill);
                });
                break;
            case 5:
                mFieldPlayers.Where(p => p.Attribute == 0).ToList().ForEach(p => {
                    this.SpecialSkillAttackUp(p, skill);
                });
                break;
            case 6:
                mFieldPlayers.Where(p => p.Attribute == 1).ToList().ForEach(p => {
                    this.SpecialSkillAttackUp(p, skill);
                });
                break;
            case 7:
                mFieldPlayers.Where(p => p.Attribute == 2).ToList().ForEach(p => {
                    this.SpecialSkillAttackUp(p, skill);
                });
                break;
            case 8:
                mFieldPlayers.Where(p => p.Attribute == 3).ToList().ForEach(p => {
                    this.SpecialSkillAttackUp(p, skill);
                });
                break;
            case 9:
                mFieldPlayers.Where(p => p.Attribute == 4).ToList().ForEach(p => {
                    this.SpecialSkillAttackUp(p, skill);
                });
                break;
        }
    }
    /// <summary>
    /// Plays the "AttackUp" effect, then replaces AttackUpCount and AttackUpRate with the skill's
    /// duration and value.
    /// </summary>
    protected void SpecialSkillAttackUp(Battle.Main.PlayerStatus player, Battle.SpecialSkill specialSkill) {
        PlayParamFluctuateEffect(player.Controller, "AttackUp");
        player.AttackUpCount = specialSkill.EffectTime;
        player.AttackUpRate = specialSkill.EffectValue;
    }
    /// <summary>
    /// Same target selection again, this time for the agility boost.
    /// </summary>
    protected void SpecialSkiilAgilityUp(Battle.Main.PlayerStatus player) {
        Battle.SpecialSkill skill = player.SpecialSkill;
        switch (skill.EffectTarget) {
            case 0:
                this.SpecialSkillAgilityUp(player, skill);
                break;
            case 1:
                mFieldPlayers.Where(p => p.Race == 2).ToList().ForEach(p => {
                    this.SpecialSkillAgilityUp(p, skill);
                });
                break;
            case 2:
                mFieldPlayers.Where(p => p.Race == 0).ToList().ForEach(p => {
                    this.SpecialSkillAgilityUp(p, skill);
                });
                break;
            case 3:
                mFieldPlayers.ForEach(p => {
                    this.SpecialSkillAgilityUp(p, skill);
                });
                break;
            case 5:
                mFieldPlayers.Where(p => p.Attribute == 0).ToList().ForEach(p => {
                    this.SpecialSkillAgilityUp(p, skill);
                });
                break;
            case 6:
                mFieldPlayers.Where(p => p.Attribute == 1).ToList().ForEach(p => {
                    this.SpecialSkillAgilityUp(p, skill);
                });
                break;
            case 7:
                mFieldPlayers.Where(p => p.Attribute == 2).ToList().ForEach(p => {
                    this.SpecialSkillAgilityUp(p, skill);
                });
                break;
            case 8:
                mFieldPlayers.Where(p => p.Attribute == 3).ToList().ForEach(p => {
                    this.SpecialSkillAgilityUp(p, skill);
                });
                break;
            case 9:
                mFieldPlayers.Where(p => p.Attribute == 4).ToList().ForEach(p => {
                    this.SpecialSkillAgilityUp(p, skill);
                });
                break;
        }
    }
    /// <summary>
    /// The agility boost plays the "AttackSpeedUp" effect; its count and rate are replaced the same
    /// way as the other boosts.
    /// </summary>
    protected void SpecialSkillAgilityUp(Battle.Main.PlayerStatus player, Battle.SpecialSkill specialSkill) {
        PlayParamFluctuateEffect(player.Controller, "AttackSpeedUp");
        player.AgilityUpCount = specialSkill.EffectTime;
        player.AgilityUpRate = specialSkill.EffectValue;
    }

    /// <summary>
    /// Deals fixed damage through GiveDamage(EffectValue) instead of a rate-scaled Attacked call.
    /// The popup, stun check and ENEMY_DIE handling then match SpecialSkiilDelegate5.
    /// </summary>
    protected void SpecialSkiilDelegate15(Battle.Main.PlayerStatus player) {
        Battle.SpecialSkill skill = player.SpecialSkill;
        Battle.Main.EnemyStatus enemy = mFieldEnemy;
        if (null != enemy) {
            Battle.Main.EnemyObject eo = (Battle.Main.EnemyObject)enemy.Controller;
            int added = enemy.GiveDamage(skill.EffectValue);
            Battle.DamagePopup popup = mDamagePopupManager.GetNextInstance();

            if (null != popup) {
                popup.Show(added,
                           enemy.Controller.gameObject, player.AttackAttrCompatibility == 2);
            }


            if (0.0f < enemy.Hp) {
                if (enemy.MaxVitality <= enemy.Vitality) {
                    enemy.Vitality = 0;
                    enemy.LastAttackTime = Time.time;
                    eo.FourceChangeState((int)Battle.Main.EnemyObject.BattleStatus.STUN);
                }
            }
            else {
                if ((MaskFunction & Battle.Const.MASK_FUNCTION_ENEMY_DIE) == 0) {
                    eo.FourceChangeState((int)Battle.Main.EnemyObject.BattleStatus.DEAD);
                }
                else {
                    enemy.Hp = 1.0f;
                }
            }

        }
    }

    /// <summary>
    /// Coroutine run after a chain attack. It first waits 0.683 seconds, then rolls whether the
    /// enemy breaks.
    /// </summary>
    public IEnumerator MoveBreak() {
        float animLength = 683.0f / 1000.0f;
        yield return new WaitForSeconds(animLength);
        List<Battle.Main.PlayerStatus> players = mFieldPlayers;
        float breakRate = Battle.Const.CHAIN_ATTACK_BREAK_RATE;
        // The base chance grows with the number of field players. For example, a base rate of 0.1
        // with three players gives 0.3 before any leader multipliers.
        breakRate *= mFieldPlayers.Count;
        // For each leader skill entry with BREAK_RATE_UP, the rate is multiplied once by its
        // EffectParam if at least one field player is affected by that entry.
        for (int i = 0; i < mLeaderSkill.Cond.Count(); i++) {
            if (mLeaderSkill.Effect[i] == (int)Battle.Const.LeaderSkillEffect.BREAK_RATE_UP) {
                if (0 < players.Where(p => {
                    bool isLeaderSkillAffected = true;
                    return p.IsAffectedLeaderSkill[i] == isLeaderSkillAffected;
                }).Count()) {
                    breakRate *= mLeaderSkill.EffectParam[i];
                }
            }
        }
        // Range with float bounds can return 1.0, so a breakRate of 1.0 or more always succeeds;
        // mIsChainAttackCertainty forces success regardless of the roll. A successful roll with no
        // field enemy still shows the failure animation.
        if (UnityEngine.Random.Range(0.0f, 1.0f) <= breakRate || mIsChainAttackCertainty) {
            if (mFieldEnemy != null) {
                mFieldEnemy.Controller.FourceChangeState((int)Battle.Main.EnemyObject.BattleStatus.STUN);
                // Besides the stun, the enemy's MovePoint is reset to 0.
                mFieldEnemy.MovePoint = 0;
                // ブレイク！
                ChargeGaugeAnimator.SetTrigger("Break");
                SoundManager.Play(SoundID.SE_0044, false, 2);
            }
            else {
                // ブレイク失敗！
                ChargeGaugeAnimator.SetTrigger("Failed");
            }
        }
        else {
            // ブレイク失敗！
            ChargeGaugeAnimator.SetTrigger("Failed");
        }

        // Both flags are cleared on every outcome, so the next chain attack or enemy move can
        // start.
        mIsSkillChainAttacking = false;
        mIsExecEnemyMove = false;
    }

    /// <summary>
    /// Applies the enemy's move attack, scaled by MoveAttackRate, to each field player. mFieldEnemy
    /// is dereferenced for each player, so it must be set before this is called.
    /// </summary>
    public void MoveStun(){
        List<Battle.Main.PlayerStatus> players = mFieldPlayers;
        players.ForEach(p => {
            int damage = p.Attacked(mFieldEnemy, p, mFieldEnemy.MoveAttackRate);
            Battle.DamagePopup popup = mDamagePopupManager.GetNextInstance();
            if (null != popup) {
                // A result of 0 or less shows a "miss" sprite instead of a number.
                if (0 < damage) {
                    popup.Show(damage, p.Controller.gameObject, false);
                }
                else {
                    popup.ShowSprite(p.Controller.gameObject, "miss");
                }
            }
            // Players left with HP are stunned; players with no HP left are switched to DEAD.
            if (0.0f < p.Hp) {
                p.Controller.FourceChangeState((int)Battle.Main.PlayerObject.BattleStatus.STUN);
            }
            else {
                p.Controller.FourceChangeState((int)Battle.Main.PlayerObject.BattleStatus.DEAD);
            }
        });
    }

    /// <summary>
    /// Looks up the row for the enemy's attribute in ATTR_BUFF_TBL. A match in column 0 gives
    /// compatibility 2, a match in column 1 gives 0, and anything else gives 1. With no field
    /// enemy, the player's previous value is kept.
    /// </summary>
    public void SetAttributeToEnemy(Battle.Main.PlayerStatus player) {
        if (mFieldEnemy != null) {
            if (Battle.Const.ATTR_BUFF_TBL[mFieldEnemy.Attribute, 0] == player.Attribute) {
                player.AttackAttrCompatibility = 2;
            }
            else if (Battle.Const.ATTR_BUFF_TBL[mFieldEnemy.Attribute, 1] == player.Attribute) {
                player.AttackAttrCompatibility = 0;
            }
            else {
                player.AttackAttrCompatibility = 1;
            }
        }
    }

    /// <summary>
    /// Sets the flag only; the move itself is carried out elsewhere, and the flag is cleared by
    /// MoveBreak or ClearCurrentEnemyObject.
    /// </summary>
    public void RequestMoveAttack() {
        mIsExecEnemyMove = true;
    }


    public void SetEnemyJumpState(bool jumping) {
        mIsJumpingEnemy = jumping;
        // The goal check runs only when the enemy lands, that is when jumping becomes false.
        if (!jumping) {
            Battle.Main.SaveInfos info = mSaveInfos;
            if (mStageWayLength <= info.StageCurrentPostion) {
                // Without the ENEMY_GOAL mask bit the battle is lost, all positions are clamped to
                // the way length, and the state is saved so the game resumes on the lose screen.
                if ((MaskFunction & Battle.Const.MASK_FUNCTION_ENEMY_GOAL) == 0) {
                    mFieldEnemy.CurrentPosition = info.StageSavedPosition = info.StageCurrentPostion = mStageWayLength;
                    mFieldEnemy.Controller.GetComponent<Battle.Main.EnemyObject>().LockAnimation = true;
                    mGameState = GameState.LOSE;
                    info.IsLoseScreen = true;
                    info.IsSkipPrologue = true;
                    info.NextEnemyAppearTimer = 0.0f;
                    // Records the positions of the first SortieEnemyCount entries of
                    // mEnemyStatusList, so that list must hold at least that many.
                    info.EnemyPositon = new float[info.SortieEnemyCount];
                    for (int i = 0; i < info.EnemyPositon.Length; i++) {
                        info.EnemyPositon[i] = mEnemyStatusList[i].CurrentPosition;
                    }
                    SaveData(info, this);

                }
                else {
                    // With the ENEMY_GOAL bit set, the enemy is held one unit short of the end, so
                    // the lose check never passes.
                    mFieldEnemy.CurrentPosition = info.StageCurrentPostion = mStageWayLength - 1;
                }
            }
        }
    }
    /// <summary>
    /// Drops the field enemy reference, then plays the finish voice of one of the players whose
    /// mLastAttackVoice flag (indexed by ListId) is set. Afterwards it replaces the flag array with
    /// an all-false copy of the same length.
    /// </summary>
    public void ClearFieldEnemyInfo() {
        mFieldEnemy = null;
        AudioClip[] clip = mPlayerStatusList.Where(p => mLastAttackVoice[p.ListId] == true).Select(p => p.VoiceFinishClip).ToArray();
        PlayVoiceRandom(clip);
        mLastAttackVoice = Array.ConvertAll<bool, bool>(mLastAttackVoice, b => false);
    }
    /// <summary>
    /// Adds the defeated enemy's gold and experience to the run totals, moves to the next enemy,
    /// and saves the positions of the enemies still left. For example, with SortieEnemyCount 5 and
    /// the index advanced to 2, count is 3 and the entries at indices 2, 3 and 4 are stored.
    /// </summary>
    public void ClearCurrentEnemyObject() {
        Battle.Main.SaveInfos info = mSaveInfos;
        info.DropGold += mEnemyStatusList[info.CurrentEnemyIndex].DropGold;
        info.DropExp += mEnemyStatusList[info.CurrentEnemyIndex].DropExp;
        info.CurrentEnemyIndex++;
        // By default the saved stage position is the current one; it may be pulled back to the
        // next enemy's position below.
        info.StageSavedPosition = info.StageCurrentPostion;
        int count = info.SortieEnemyCount - info.CurrentEnemyIndex;
        if (0 < count) {
            info.EnemyPositon = new float[count];
            for (int i = 0; i < count; i++) {
                info.EnemyPositon[i] = mEnemyStatusList[info.CurrentEnemyIndex + i].CurrentPosition;
            }

            // 出撃している中できた最低値を超えてたら、超えた値に戻る
            if (info.StageCurrentPostion - info.EnemyPositon[0] > mCharacterLowestDistance) {
                info.StageSavedPosition = info.EnemyPositon[0];
            }
        }
        else {
            // When no enemies remain, the position array is set to null.
            info.EnemyPositon = null;
        }
        // Once every enemy in the list has been defeated, the prologue is skipped on resume.
        if (info.CurrentEnemyIndex == mEnemyStatusList.Count) {
            info.IsSkipPrologue = true;
        }
        // Saving is skipped while the SAVE_DATA mask bit is set; the other bookkeeping above
        // still runs.
        if ((MaskFunction & Battle.Const.MASK_FUNCTION_SAVE_DATA) == 0) {
            SaveData(info, this);
        }
        // On a boss stage, when only the final enemy is left, the state moves to BOSS_SORTIE
        // instead of spawning it through SetSortieEnemy. For example, with 4 enemies the switch
        // happens once the index reaches 3.
        if (mContextResult.StageInfo.IsBossStage && info.CurrentEnemyIndex == mEnemyStatusList.Count - 1) {
            mGameState = GameState.BOSS_SORTIE;
        }
        else {
            this.SetSortieEnemy();
        }
        // Cleared last, after the next enemy or boss sortie has been arranged.
        mIsExecEnemyMove = false;
    }
}
