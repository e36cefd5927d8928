/*
 * Holds one side of a PvP battle: its characters, its unison gauge values, its leader skill and,
 * for a computer-run side, the AI that decides when to rotate, unison-attack or skill-attack.
 * SetParty fills CharacterList and records the leader, then SetLeaderSkill flags which characters
 * each leader-skill condition applies to. SetStatusEffect maps a special skill's effect type to
 * one action. That action may change character or party values, queue visual effects on the
 * controller, push shuffle or row-replace commands, or call SetAbnormalEffect. AI keeps at most
 * one pending rotate timer and one pending cut-in timer, held in the stream fields, and uses a
 * non-null field to block re-arming.
 */
using System;
using System.Collections.Generic;
using UniLinq;
using Data;
using UniRx;
using UnityEngine;

namespace Battle.Pvp
{
    public class Party
    {
        /// <summary>
        /// Read by AI as a blocker; no action is scheduled or fired while it is set.
        /// </summary>
        public bool IsRotating;
        /// <summary>
        /// Cleared by the completion callbacks of the shuffle and row-replace commands pushed in
        /// SetStatusEffect, and checked by AI before it acts.
        /// </summary>
        public bool IsShuffling;
        public int TotalIncomingDamage;
        /// <summary>
        /// Zeroed by Reset.
        /// </summary>
        public int DefeatingCount;
        /// <summary>
        /// Compared against Const.MAX_UNISON_POINT in AI; once it reaches the maximum, the AI may
        /// trigger a unison attack.
        /// </summary>
        public float UnisonPoint;
        /// <summary>
        /// Result of UpdateUnisonRate, which the controller computes from this party's characters
        /// and the opponent's position matches.
        /// </summary>
        public int UnisonRate;
        /// <summary>
        /// Total gauge change from the last unison-up or unison-down effect; it is negative for
        /// unison-down and is overwritten, not accumulated, by each new effect.
        /// </summary>
        public float UnisonChargeValue;
        /// <summary>
        /// Value multiplied by deltaTime/0.3, i.e. the per-frame step that would cover the charge
        /// in about 0.3 s at the current frame length; with a charge of 30 and a frame of 0.0167 s
        /// it is about 1.67.
        /// </summary>
        public float UnisonChargeSpeed;
        /// <summary>
        /// Taken from the leader's LocalId, and SetLeaderSkill uses it directly as an index into
        /// CharacterList.
        /// </summary>
        public int LeaderId;
        public LeaderSkill LeaderSkill;
        public List<CharacterAbstract> CharacterList = new List<CharacterAbstract>();

        /// <summary>
        /// Non-null while a unison or skill cut-in is pending; AI arms a new one only when this is
        /// null, and DisposeCutinAttackStream resets it.
        /// </summary>
        protected IDisposable mCutinAttackStream;
        /// <summary>
        /// Non-null while the 0.5 s rotate check is pending, so AI schedules at most one rotation
        /// at a time.
        /// </summary>
        protected IDisposable mRotateStream;
        protected IDisposable mShuffleStream;
        /// <summary>
        /// Zero-based index into the three AI tables below, kept in range by the AiType setter.
        /// </summary>
        protected int mAiType;
        protected List<StatusEffect> mStatusEffectList = new List<StatusEffect>();

        /// <summary>
        /// The three tables are indexed by AiType (0 to 2) and give the time-scaled delay before
        /// cut-in lotteries start, the seconds between lotteries, and the chance of acting on each
        /// draw. For index 2, that is a 5 s wait, then a 50% draw every 5 s.
        /// </summary>
        protected readonly float[] DELAY_TIME_BY_AI_TYPE_TABLE = {0f, 0f, 5f};
        protected readonly float[] LOTTERY_INTERVAL_BY_AI_TYPE_TABLE = {1f, 3f, 5f};
        protected readonly float[] EXEC_RATE_BY_AI_TYPE_TABLE = {0.3f, 0.7f, 0.5f};

        public int AiType
        {
            get
            {
                return mAiType;
            }
            set
            {
                // The setter takes a 1-based type and stores it 0-based; any value outside the
                // tables falls back to 0. For example, 3 becomes 2, while 0 or 4 become 0.
                var type = value - 1;
                if (type < 0 || DELAY_TIME_BY_AI_TYPE_TABLE.Length <= type)
                {
                    type = 0;
                }

                mAiType = type;
            }
        }

        public bool IsSomeoneInSortieOrDead
        {
            get
            {
                // True if any character has Status 0 or is playing its death animation; while
                // true, AI neither rotates nor starts a new cut-in.
                return CharacterList.Any(c => c.Status == 0 || c.IsInDeadAnimation);
            }
        }

        /// <summary>
        /// Only the cut-in timer is cancelled here; the character list and gauge values are left as
        /// they are.
        /// </summary>
        public void Dispose()
        {
            LeaderSkill = null;
            DisposeCutinAttackStream();
        }

        public void Reset()
        {
            // Cancels any pending cut-in before the list is emptied, so no timer callback is left
            // holding a character that was removed.
            DisposeCutinAttackStream();
            DefeatingCount = 0;
            CharacterList.Clear();
        }

        /// <summary>
        /// Null entries are skipped, so CharacterList is compacted. LeaderId takes the first
        /// non-null leader's LocalId, and SetLeaderSkill then indexes CharacterList with it. This
        /// relies on LocalId matching the leader's position in the compacted list, and First needs
        /// at least one leader.
        /// </summary>
        public void SetParty(List<Player> list)
        {
            CharacterList.Clear();
            list.Where(c => null != c).ToList().ForEach(c => CharacterList.Add(c));
            LeaderId = list.First(c => null != c && c.IsLeader).LocalId;
            SetLeaderSkill();
        }

        /// <summary>
        /// Same steps as the Player overload, for the opponent's characters.
        /// </summary>
        public void SetParty(List<Opponent> list)
        {
            CharacterList.Clear();
            list.Where(c => null != c).ToList().ForEach(c => CharacterList.Add(c));
            LeaderId = list.First(c => null != c && c.IsLeader).LocalId;
            SetLeaderSkill();
        }

        public void UpdateUnisonRate(Party opponentParty)
        {
            // Counts the opponent characters whose MatchPositionList is true at their own
            // PositionId; with 2 such characters, the value passed on is 2 times
            // Const.PVP_BATTLE_UNISON_BONUS.
            var positions = opponentParty.CharacterList.Where(c => c.MatchPositionList[c.PositionId]).Count();
            var roundPositions = positions * Const.PVP_BATTLE_UNISON_BONUS;
            var controller = BattlePvpScene.Instance.Controller;
            UnisonRate = controller.GetUnisonForce(CharacterList, roundPositions);
        }

        /// <summary>
        /// Runs the single effect selected by specialSkill.EffectType. fromParty is the side using
        /// the skill and toParty is the side receiving it. Visual effects are not played here but
        /// queued on controller.PlayStateEffectList.
        /// </summary>
        public void SetStatusEffect(SpecialSkill specialSkill, Party fromParty, Party toParty, int[] attackTargetPositions, List<CharacterAbstract> attackTargetCharacters, CharacterAbstract fromChara, bool isPlayerFrom)
        {
            var main = BattlePvpScene.Instance;
            var controller = main.Controller;
            var fromCharacters = fromParty.CharacterList;
            var toCharacters = toParty.CharacterList;
            var state = specialSkill.EffectType;
            var length = specialSkill.EffectTime;
            var param = specialSkill.EffectValue;
            var hitRate = specialSkill.HitRate;
            var effectTarget = specialSkill.EffectTarget;
            var type = specialSkill.AllowOverlap;
            // Starts empty. The self target (0) appends to it, while the other targets replace it,
            // so an effectTarget that no case matches leaves it empty and the effect reaches
            // nobody.
            var target = new List<CharacterAbstract>();
            // The table has 21 entries indexed by EffectType (0 to 20), so any other value throws.
            // Entries 2, 4, 14 and 15 do nothing. Entries 5 and 19 push the same shuffle command,
            // and 6 and 20 the same row replace. Entries 7 to 9 pass their own index as the
            // abnormal state, while 16 to 18 pass 8, 7 and 9.
            Action[] actionList =
            {
                () => { /*状態異常なし*/ },
                () =>
                {
                    switch (effectTarget)
                    {  //条件分岐
                        case 0: //目標：自分
                            target.Add(fromChara);
                            break;
                        case 1: //目標：自分：人間
                            target = fromCharacters.Where(c => c.IsAlive && c.Race == Const.CharaRace.HUMAN).ToList();
                            break;
                        case 2: //目標：自分：ヴァンパイア
                            target = fromCharacters.Where(c => c.IsAlive && c.Race == Const.CharaRace.VAMPIRE).ToList();
                            break;
                        case 3: //目標：味方全体
                            target = fromCharacters.Where(c => c.IsAlive).ToList();
                            break;
                    }
                    // The charge is the number of targets times param; three living humans with
                    // param 10 give 30. An unmatched target gives 0.
                    fromParty.UnisonChargeValue = target.Count * param;
                    fromParty.UnisonChargeSpeed = fromParty.UnisonChargeValue * (Time.deltaTime / 0.3f);
                    target.ForEach(c =>
                    {
                        // Each target's effect is queued as a closure over that character and
                        // played later by the controller.
                        controller.PlayStateEffectList.Add(() =>
                        {
                            main.PlayParamFluctuateEffect(c, "CooperationUp");
                        });
                    });
                },
                () => { },
                () =>
                {
                    switch (effectTarget)
                    {  //条件分岐
                        case 0: //目標：自分
                            target.Add(fromChara);
                            break;
                        case 1: //目標：自分：人間
                            target = fromCharacters.Where(c => c.IsAlive && c.Race == Const.CharaRace.HUMAN).ToList();
                            break;
                        case 2: //目標：自分：ヴァンパイア
                            target = fromCharacters.Where(c => c.IsAlive && c.Race == Const.CharaRace.VAMPIRE).ToList();
                            break;
                        case 3: //目標：味方全体
                            target = fromCharacters.Where(c => c.IsAlive).ToList();
                            break;
                    }
                    target.ForEach(c =>
                    {
                        // Only characters with Hp above 0 are healed, and the result is clamped to
                        // MaxHp; with Hp 80, param 50 and MaxHp 100, the sum of 130 is cut to 100.
                        if (0 < c.Hp)
                        {
                            c.Hp += param;
                            if ((int)c.MaxHp < c.Hp)
                            {
                                c.Hp = (int)c.MaxHp;
                            }
                            controller.PlayStateEffectList.Add(() =>
                            {
                                main.PlayParamFluctuateEffect(c, "HpUp");
                            });
                        }
                    });
                },
                () => { },
                () =>
                {
                    // The pending sync command is removed before the shuffle is pushed. The
                    // callback releases IsShuffling and the controller's update-point and
                    // special-attack locks once the command finishes, so AI stays blocked until
                    // then.
                    controller.RemoveSyncOpCommand();
                    controller.PushOpCommand(OpCommand.Shuffle(attackTargetCharacters, attackTargetPositions, !isPlayerFrom, _ =>
                    {
                        IsShuffling = false;
                        controller.IsLockUpdatePoint = false;
                        controller.IsSpecialAttacking = false;
                    }));
                },
                () =>
                {
                    controller.RemoveSyncOpCommand();
                    // Unlike the shuffle, which uses only the attacked characters and positions,
                    // row replace is given the receiving side's whole character list.
                    controller.PushOpCommand(OpCommand.RowReplace(toCharacters, !isPlayerFrom, _ =>
                    {
                        IsShuffling = false;
                        controller.IsLockUpdatePoint = false;
                        controller.IsSpecialAttacking = false;
                    }));
                },
                () =>
                {
                    SetAbnormalEffect(state, length, param, type, hitRate, effectTarget, attackTargetCharacters, toCharacters);
                },
                () =>
                {
                    SetAbnormalEffect(state, length, param, type, hitRate, effectTarget, attackTargetCharacters, toCharacters);
                },
                () =>
                {
                    SetAbnormalEffect(state, length, param, type, hitRate, effectTarget, attackTargetCharacters, toCharacters);
                },
                () =>
                {
                    // Only enemy targets 4 and 5 are handled here; any other effectTarget leaves
                    // the list empty and sets a charge of 0.
                    switch (effectTarget)
                    {
                        case 4:  //目標：攻撃対象
                            target = attackTargetCharacters.Where(c => c.IsAlive).ToList();
                            break;
                        case 5: //目標：敵全体
                            target = toCharacters.Where(c => c.IsAlive).ToList();
                            break;
                    }
                    // The charge is negated: 4 living enemies with param 5 give -20 on the
                    // receiving party.
                    toParty.UnisonChargeValue = -(target.Count * param);
                    toParty.UnisonChargeSpeed = toParty.UnisonChargeValue * (Time.deltaTime / 0.3f);
                    target.ForEach(c =>
                    {
                        controller.PlayStateEffectList.Add(() =>
                        {
                            main.PlayParamFluctuateEffect(c, "CooperationDown");
                        });
                    });
                },
                () =>
                {
                    switch (effectTarget)
                    {  //条件分岐
                        // The self target adds fromChara without an IsAlive check, while every
                        // other case keeps only living characters.
                        case 0: //目標：自分
                            target.Add(fromChara);
                            break;
                        case 1: //目標：自分：人間
                            target = fromCharacters.Where(c => c.IsAlive && c.Race == Const.CharaRace.HUMAN).ToList();
                            break;
                        case 2: //目標：自分：ヴァンパイア
                            target = fromCharacters.Where(c => c.IsAlive && c.Race == Const.CharaRace.VAMPIRE).ToList();
                            break;
                        case 3: //目標：味方全体
                            target = fromCharacters.Where(c => c.IsAlive).ToList();
                            break;
                        case 5: //目標：炎属性の味方全体
                            target = fromCharacters.Where(c => c.IsAlive && c.Attribute == Const.CharaAttribute.FIRE).ToList();
                            break;
                        case 6: //目標：水属性の味方全体
                            target = fromCharacters.Where(c => c.IsAlive && c.Attribute == Const.CharaAttribute.WATER).ToList();
                            break;
                        case 7: //目標：木属性の味方全体
                            target = fromCharacters.Where(c => c.IsAlive && c.Attribute == Const.CharaAttribute.TREE).ToList();
                            break;
                        case 8: //目標：光属性の味方全体
                            target = fromCharacters.Where(c => c.IsAlive && c.Attribute == Const.CharaAttribute.LITE).ToList();
                            break;
                        case 9: //目標：闇属性の味方全体
                            target = fromCharacters.Where(c => c.IsAlive && c.Attribute == Const.CharaAttribute.DARKNESS).ToList();
                            break;
                    }
                    target.ForEach(c =>
                    {
                        // The rate, duration and start time are overwritten, so a second defense
                        // buff replaces the first one rather than stacking with it.
                        c.DefenseUpRate = param;
                        c.DefenseUpTime = length;
                        c.DefenseUpStartTime = Time.time;
                        controller.PlayStateEffectList.Add(() =>
                        {
                            main.PlayParamFluctuateEffect(c, "DefenseUp");
                        });
                    });
                },
                () =>
                {
                    switch (effectTarget)
                    {  //条件分岐
                        case 0: //目標：自分
                            target.Add(fromChara);
                            break;
                        case 1: //目標：自分：人間
                            target = fromCharacters.Where(c => c.IsAlive && c.Race == Const.CharaRace.HUMAN).ToList();
                            break;
                        case 2: //目標：自分：ヴァンパイア
                            target = fromCharacters.Where(c => c.IsAlive && c.Race == Const.CharaRace.VAMPIRE).ToList();
                            break;
                        case 3: //目標：味方全体
                            target = fromCharacters.Where(c => c.IsAlive).ToList();
                            break;
                        case 5: //目標：炎属性の味方全体
                            target = fromCharacters.Where(c => c.IsAlive && c.Attribute == Const.CharaAttribute.FIRE).ToList();
                            break;
                        case 6: //目標：水属性の味方全体
                            target = fromCharacters.Where(c => c.IsAlive && c.Attribute == Const.CharaAttribute.WATER).ToList();
                            break;
                        case 7: //目標：木属性の味方全体
                            target = fromCharacters.Where(c => c.IsAlive && c.Attribute == Const.CharaAttribute.TREE).ToList();
                            break;
                        case 8: //目標：光属性の味方全体
                            target = fromCharacters.Where(c => c.IsAlive && c.Attribute == Const.CharaAttribute.LITE).ToList();
                            break;
                        case 9: //目標：闇属性の味方全体
                            target = fromCharacters.Where(c => c.IsAlive && c.Attribute == Const.CharaAttribute.DARKNESS).ToList();
                            break;
                    }
                    target.ForEach(c =>
                    {
                        // Same overwrite rule as the defense buff, using the attack fields.
                        c.AttackUpRate = param;
                        c.AttackUpTime = length;
                        c.AttackUpStartTime = Time.time;
                        controller.PlayStateEffectList.Add(() =>
                        {
                            main.PlayParamFluctuateEffect(c, "AttackUp");
                        });
                    });
                },
                () =>
                {
                    switch (effectTarget)
                    {  //条件分岐
                        case 0: //目標：自分
                            target.Add(fromChara);
                            break;
                        case 1: //目標：自分：人間
                            target = fromCharacters.Where(c => c.IsAlive && c.Race == Const.CharaRace.HUMAN).ToList();
                            break;
                        case 2: //目標：自分：ヴァンパイア
                            target = fromCharacters.Where(c => c.IsAlive && c.Race == Const.CharaRace.VAMPIRE).ToList();
                            break;
                        case 3: //目標：味方全体
                            target = fromCharacters.Where(c => c.IsAlive).ToList();
                            break;
                        case 5: //目標：炎属性の味方全体
                            target = fromCharacters.Where(c => c.IsAlive && c.Attribute == Const.CharaAttribute.FIRE).ToList();
                            break;
                        case 6: //目標：水属性の味方全体
                            target = fromCharacters.Where(c => c.IsAlive && c.Attribute == Const.CharaAttribute.WATER).ToList();
                            break;
                        case 7: //目標：木属性の味方全体
                            target = fromCharacters.Where(c => c.IsAlive && c.Attribute == Const.CharaAttribute.TREE).ToList();
                            break;
                        case 8: //目標：光属性の味方全体
                            target = fromCharacters.Where(c => c.IsAlive && c.Attribute == Const.CharaAttribute.LITE).ToList();
                            break;
                        case 9: //目標：闇属性の味方全体
                            target = fromCharacters.Where(c => c.IsAlive && c.Attribute == Const.CharaAttribute.DARKNESS).ToList();
                            break;
                    }
                    target.ForEach(c =>
                    {
                        // Same overwrite rule, using the agility fields; the visual effect is
                        // queued under the attack-speed name.
                        c.AgilityUpRate = param;
                        c.AgilityUpTime = length;
                        c.AgilityUpStartTime = Time.time;
                        controller.PlayStateEffectList.Add(() =>
                        {
                            main.PlayParamFluctuateEffect(c, "AttackSpeedUp");
                        });
                    });
                },
                () => { },
                () => { },
                () =>
                {
                    SetAbnormalEffect(8, length, param, type, hitRate, effectTarget, attackTargetCharacters, toCharacters);
                },
                () =>
                {
                    SetAbnormalEffect(7, length, param, type, hitRate, effectTarget, attackTargetCharacters, toCharacters);
                },
                () =>
                {
                    SetAbnormalEffect(9, length, param, type, hitRate, effectTarget, attackTargetCharacters, toCharacters);
                },
                () =>
                {
                    controller.RemoveSyncOpCommand();
                    controller.PushOpCommand(OpCommand.Shuffle(attackTargetCharacters, attackTargetPositions, !isPlayerFrom, _ =>
                    {
                        IsShuffling = false;
                        controller.IsLockUpdatePoint = false;
                        controller.IsSpecialAttacking = false;
                    }));
                },
                () =>
                {
                    controller.RemoveSyncOpCommand();
                    controller.PushOpCommand(OpCommand.RowReplace(toCharacters, !isPlayerFrom, _ =>
                    {
                        IsShuffling = false;
                        controller.IsLockUpdatePoint = false;
                        controller.IsSpecialAttacking = false;
                    }));
                }
            };
            actionList[state]();
        }

        public void AI()
        {
            var controller = BattlePvpScene.Instance.Controller;
            var positionIdList = new List<int>();
            CharacterList.ForEach(c => positionIdList.Add(c.PositionId));
            // Snapshot of whether the side may act now; each timer callback computes it again
            // because the state can change before the timer fires.
            var canAction = controller.IsAcceptCharacterAction && !IsSomeoneInSortieOrDead && !IsRotating && !IsShuffling && !controller.IsLockOpponentRotate;

            // Priority order: if a rotation would help, only the rotation branch runs on this
            // call; otherwise a full gauge leads to a unison attack; otherwise a per-character
            // skill cut-in is tried.
            var dir = GetRotateDirection();

            // 自動回転
            if (0 != dir)
            {
                if (canAction && null == mRotateStream)
                {
                    // One-shot 0.5 s time-scaled check. When it fires, it clears mRotateStream in
                    // both outcomes so a later AI call can schedule again. It rotates only if the
                    // side can still act and a direction is still worth taking.
                    mRotateStream = BattleObservable.CreateTimeScaledTimeSpanObservable(0.5f).Take(1)
                        .Subscribe(_ =>
                        {
                            canAction = controller.IsAcceptCharacterAction && !IsSomeoneInSortieOrDead && !IsRotating && !IsShuffling && !controller.IsLockOpponentRotate;
                            if (canAction)
                            {
                                mRotateStream.Dispose();
                                mRotateStream = null;

                                dir = GetRotateDirection();
                                if (0 != dir)
                                {
                                    controller.RemoveSyncOpCommand();
                                    controller.PushOpCommand(OpCommand.Rotate(dir, false, null));
                                }
                            }
                            else
                            {
                                mRotateStream.Dispose();
                                mRotateStream = null;
                            }
                        });
                }
            }
            // 全体カットイン
            else if (canAction && Const.MAX_UNISON_POINT <= UnisonPoint && null == mCutinAttackStream)
            {
                // Two stages: a one-shot delay, after which mCutinAttackStream is replaced by a
                // repeating lottery. For AiType 1, there is no delay, then every 3 s a 70% chance
                // of a unison attack.
                mCutinAttackStream = BattleObservable.CreateTimeScaledTimeSpanObservable(DELAY_TIME_BY_AI_TYPE_TABLE[AiType]).Take(1).Subscribe(__ =>
                {
                    mCutinAttackStream = BattleObservable.CreateTimeScaledTimeSpanObservable(LOTTERY_INTERVAL_BY_AI_TYPE_TABLE[AiType]).Subscribe(l =>
                    {
                        // This recheck omits IsSomeoneInSortieOrDead and IsLockOpponentRotate; if
                        // the side cannot act, the lottery is dropped so a later AI call can arm
                        // it again.
                        canAction = controller.IsAcceptCharacterAction && !IsRotating && !IsShuffling;
                        if (canAction)
                        {
                            var value = UnityEngine.Random.value;
                            var rate = EXEC_RATE_BY_AI_TYPE_TABLE[AiType];
                            // UnityEngine.Random.value is drawn from 0 to 1 inclusive; the stream
                            // is disposed before attacking so the repeating lottery cannot fire a
                            // second time.
                            if (rate >= value)
                            {
                                DisposeCutinAttackStream();
                                controller.UnisonAttack(false);
                            }
                        }
                        else
                        {
                            DisposeCutinAttackStream();
                        }
                    });
                });
            }
            // カットイン
            else
            {
                // The first character that is alive, unlocked and at StrengthLevel 5 arms the
                // stream. Every later character then sees a non-null stream and is skipped, so
                // only one skill cut-in is pending at a time.
                CharacterList.ForEach(c =>
                {
                    if (canAction && c.IsAlive && !c.IsLockAttack && 5 == c.StrengthLevel && null == mCutinAttackStream)
                    {
                        mCutinAttackStream = BattleObservable.CreateTimeScaledTimeSpanObservable(DELAY_TIME_BY_AI_TYPE_TABLE[AiType]).Take(1).Subscribe(__ =>
                        {
                            mCutinAttackStream = BattleObservable.CreateTimeScaledTimeSpanObservable(LOTTERY_INTERVAL_BY_AI_TYPE_TABLE[AiType]).Subscribe(l =>
                            {
                                // Rechecks that same character's eligibility on each tick; a
                                // failed check drops the lottery instead of waiting for the
                                // character to recover.
                                canAction = c.IsAlive && !c.IsLockAttack && controller.IsAcceptCharacterAction && !IsRotating && !IsShuffling;
                                canAction = canAction && 5 == c.StrengthLevel;
                                if (canAction)
                                {
                                    var value = UnityEngine.Random.value;
                                    var rate = EXEC_RATE_BY_AI_TYPE_TABLE[AiType];
                                    if (rate >= value)
                                    {
                                        DisposeCutinAttackStream();
                                        if (c.IsAlive)
                                        {
                                            controller.SkillAttack(c);
                                        }
                                    }
                                }
                                else
                                {
                                    DisposeCutinAttackStream();
                                }
                            });
                        });
                    }
                });
            }
        }

        /// <summary>
        /// 回転方向を返す
        /// 1:時計回り(向かって左回転)
        /// 0:回転無し
        /// -1:反時計回り(向かって右回転)
        /// </summary>
        /// <returns></returns>
        protected int GetRotateDirection()
        {
            // A rotation is considered only when fewer than 3 living characters stand in positions
            // 2 to 4. Ties go to -1. For example, with a count of 2, a left score of 2.9 and a
            // right score of 2.8, left exceeds both the count and right, so the result is 1.
            var z = 0;

            var count = GetVanguardCount();

            if (3f > count)
            {

                // 取りうる全ての回転方向のカウントを計算し返す
                var left = GetVanguardCount(1);
                var right = GetVanguardCount(-1);

                if (right > count || left > count)
                {
                    z = right >= left ? -1 : 1;
                }
            }

            return z;
        }

        /// <summary>
        /// Scores the vanguard window for each of 1 to 3 rotation steps and returns the best living
        /// count minus a tenth per extra step, so fewer steps win a tie. With dir -1 (negated to
        /// +1), the windows are {3,4,5}, {4,5,0} and {5,0,1}. If {4,5,0} holds 3 against a current
        /// 2, the result is 2.9.
        /// </summary>
        protected float GetVanguardCount(int dir = 0)
        {
            // 方向を逆順検索の為反転する
            dir *= -1;

            var vanguardAreaMin = 2;
            var vanguardAreaMax = 4;

            // 現在の前線数で初期化
            var tmpMaxCount = CharacterList.Count(c => vanguardAreaMin <= c.PositionId && vanguardAreaMax >= c.PositionId && c.IsAlive);
            var z = 0f;


            if (0 != dir)
            {
                // 回転カウント分
                for (var i = 0; i < 3; i++)
                {
                    var d = i * dir;

                    // n回転後の前線陣形場所を算出
                    var min = SlideVanguardArea(vanguardAreaMin, dir, d);
                    var max = SlideVanguardArea(vanguardAreaMax, dir, d);

                    // 真ん中
                    var mid = max <= 0 ? min + 1 : max - 1;

                    var tmpCount = CharacterList.Count(c => (min == c.PositionId || max == c.PositionId || mid == c.PositionId) && c.IsAlive);

                    // 前線人数が多いかどうか
                    if (tmpMaxCount < tmpCount)
                    {
                        tmpMaxCount = tmpCount;

                        z = i;
                    }
                }
            }

            return tmpMaxCount - z / 10f;
        }

        /// <summary>
        /// 配置番号をスライド
        /// </summary>
        /// <param name="vanguardArea"></param>
        protected int SlideVanguardArea(int vanguardArea, int dir, int i)
        {
            // Wraps a slot into 0 to 5. A single +6 handles results down to -6, which covers the
            // lowest value GetVanguardCount produces (-1).
            var rtn = vanguardArea + dir + i;

            // 序盤
            if (rtn < 0)
            {
                rtn += 6;
            }

            // 終盤
            if (6 <= rtn)
            {
                rtn %= 6;
            }

            return rtn;
        }

        protected void SetAbnormalEffect(int state, float length, float param, int type, float hitRate, int effectTarget, List<CharacterAbstract> attackTargetCharacters, List<CharacterAbstract> toCharacters)
        {
            // One draw is shared by every target, so either all living targets get the state or
            // none do. Rejecting 1 lets a hitRate of 1 always hit, because the test is strict.
            var randValue = 0f;
            // 1（100%）は除外
            do
            {
                randValue = UnityEngine.Random.Range(0f, 1f);
            } while (randValue == 1f);


            // Only targets 4 and 5 apply anything; with hitRate 0.3 and a draw of 0.25, every
            // living target receives the state.
            switch (effectTarget)
            {
                case 4:  //目標：攻撃対象
                    attackTargetCharacters.Where(c => c.IsAlive).ToList().ForEach(c =>
                    {
                        if (randValue < hitRate)
                        {
                            c.SetStatusEffect(state, length, param, type);
                        }
                    });
                    break;
                case 5: //目標：敵全体
                    toCharacters.Where(c => c.IsAlive).ToList().ForEach(c =>
                    {
                        if (randValue < hitRate)
                        {
                            c.SetStatusEffect(state, length, param, type);
                        }
                    });
                    break;
            }
        }

        protected void SetLeaderSkill()
        {
            var leaderSkillCount = 0;
            // LeaderId must be a valid index into CharacterList; the card's master data supplies
            // the leader skill id that is looked up next.
            var character = CharacterList[LeaderId];
            // Data未登録キャラはスキルが設定されていないので処理を回避する
            Data.Gen.MstLeaderSkill leaderSkillSampleData = MasterData.Get<Data.Gen.MstLeaderSkill>(MasterData.Get<Data.Gen.MstCardInfo>(character.CardId).mci_leaderskill_id.ToString());
            // A skill with no effect ids counts as no leader skill; then every character gets an
            // empty flag array and the loop runs zero times.
            var tmpLeaderSkill = leaderSkillSampleData.GetEffectIdList().Length <= 0 ? null : new LeaderSkill(leaderSkillSampleData);
            LeaderSkill = tmpLeaderSkill;
            if (null != tmpLeaderSkill)
            {
                leaderSkillCount = tmpLeaderSkill.Effect.Length;
            }

            CharacterList.ForEach(c =>
            {
                // Each character gets one flag per leader-skill effect, filled per condition index
                // by CheckLeaderSkillCond.
                c.IsAffectedLeaderSkill = new bool[leaderSkillCount];
                for (int i = 0, max = null == tmpLeaderSkill ? 0 : LeaderSkill.Cond.Count(); i < max; i++)
                {
                    c.IsAffectedLeaderSkill[i] = CheckLeaderSkillCond(LeaderSkill.Cond[i], c);
                }
            });
        }

        protected bool CheckLeaderSkillCond(int cond, CharacterAbstract character)
        {
            // Fifteen conditions, indexed from 0 to 14; any other index throws. Conditions 1 to 3
            // test the whole party and ignore the character: 1 needs 5 distinct attributes and 3
            // needs a single race. Condition 4 is always true, while 0, 7, 8 and 9 are always
            // false. A party of fire, water, fire and light has 3 attributes, so it passes
            // condition 2 but not condition 1.
            var checkList = new Func<bool>[]
            {
                () => false,
                () => 5 == CharacterList.Where(c => null != c).Select(c => c.Attribute).Distinct().Count(),
                () => 3 <= CharacterList.Where(c => null != c).Select(c => c.Attribute).Distinct().Count(), // 属性が3種類
                () => 1 == CharacterList.Where(c => null != c).Select(c => c.Race).Distinct().Count(),
                () =>  true,
                () => character.Race == Const.CharaRace.HUMAN,  // 召喚獣:人
                () => character.Race == Const.CharaRace.VAMPIRE, // 召喚獣:化
                () => false,
                () => false,
                () => false,
                () => character.Attribute == Const.CharaAttribute.FIRE,  // 炎属性
                () => character.Attribute == Const.CharaAttribute.WATER, // 水属性
                () => character.Attribute == Const.CharaAttribute.TREE,  // 木属性
                () => character.Attribute == Const.CharaAttribute.LITE,  // 光属性
                () => character.Attribute == Const.CharaAttribute.DARKNESS, // 闇属性
            };
            return checkList[cond]();
        }

        protected void DisposeCutinAttackStream()
        {
            // It can be called repeatedly; nulling the field is what lets AI arm a new cut-in.
            if (null != mCutinAttackStream)
            {
                mCutinAttackStream.Dispose();
                mCutinAttackStream = null;
            }
        }

    }
}
