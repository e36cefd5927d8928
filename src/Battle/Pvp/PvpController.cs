/*
 * Runs one PvP battle as a Unity coroutine. Each frame, Process advances the clock, the unison
 * gauges, the opponent AI and the character updates, then works through a queue of OpCommand
 * entries that sequence dialogs, state changes and async tasks. Public entry points such as
 * SkillAttack, UnisonAttack, RotateCharacter, Shuffle and RowReplace raise shared lock flags and
 * push commands whose completion callbacks drop those flags; the flags in turn pause the clock and
 * gate input. The battle moves from PRE_GAME through ON_GAME to AFTER_GAME, when results go to the
 * server and the result and reward dialogs end the loop. The constructor must run first, since it
 * builds both parties and wires the static character callbacks that fill the field arrays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UniRx;
using UnityEngine;
using static WebAPI.Gen.BeginPvpBattle;
using static WebAPI.Gen.EndPvpBattle;
using SE = global::SoundID;
using Voice = global::SystemVoiceID;

namespace Battle.Pvp
{
    /// <summary>
    /// コントローラです
    /// </summary>
    public class PvpController : IDisposable
    {
        /// <summary>
        /// Capacity given to both the command pool and the status effect pool created below.
        /// </summary>
        public const int ACTION_COMMAND_MAX = 30;

        /// <summary>
        /// Key and salt passed to BattlePvpScene.SaveData and LoadData. SaveData and LoadData here
        /// use the same pair, so a snapshot written by one run can be read back on a restart.
        /// </summary>
        private const string SAVE_DATA_KEY = "pvpLocalSaveKey1";
        private const string SAVE_DATA_SALT = "pvpLocalSaveSalt-made-up-32bytes";

        /// <summary>
        /// キャラクター状態
        /// </summary>
        public enum CharaState
        {
            /// <summary>
            /// Status that the per-frame loops in Process treat as inactive: characters in NOP get
            /// no UpdateEffect, UpdateStatus, UpdateLiveInfo or EveryUpdate call.
            /// </summary>
            NOP = -1,

            /// <summary>
            /// 出撃して行動画面登場する
            /// </summary>
            SORTIE = 0,

            /// <summary>
            /// 待機
            /// </summary>
            WAIT,

            /// <summary>
            /// 通常攻撃
            /// </summary>
            ATTACK,

            /// <summary>
            /// スキル攻撃（必殺技）
            /// </summary>
            SPECIAL_ATTACK,

            /// <summary>
            /// ユニゾン攻撃
            /// </summary>
            UNISON_ATTACK,

            /// <summary>
            /// 気絶
            /// </summary>
            STUN,

            /// <summary>
            /// シャッフル
            /// </summary>
            SHUFFLE,

            /// <summary>
            /// 死亡
            /// </summary>
            DEAD,

            MAX,
        }

        public readonly bool[] LEADER_SKILL_PROPER_TABLE = {
            true,
            true,
            true,
            true,
            true,
            true,
            false,
            false,
            false,
            true,
            false,
            false,
            true,
            false,
        };

        /// <summary>
        /// Row swap per position. Column 0 is the position itself and column 1 its destination, so
        /// 0 and 3, 1 and 2, and 4 and 5 trade places; RowReplace reads only column 1.
        /// </summary>
        public readonly int[][] ROW_REPLACE_TABLE = {
            new int[]{ 0, 3 },
            new int[]{ 1, 2 },
            new int[]{ 2, 1 },
            new int[]{ 3, 0 },
            new int[]{ 4, 5 },
            new int[]{ 5, 4 },
        };

        /// <summary>
        /// Cut-in voice per special skill level, read by SkillAttack at index Level - 1, so it
        /// holds entries for levels 1 through 4.
        /// </summary>
        public readonly string[] SKILL_ATTACK_VOICE_TABLE = {
            SE.SE_0033,
            SE.SE_0034,
            SE.SE_0035,
            SE.SE_0036,
        };

        /// <summary>
        /// Commands waiting to run. Process walks this list every frame, returns completed entries
        /// to mOpCommandManager and then rebuilds the list from the incomplete ones.
        /// </summary>
        protected List<OpCommand> mOpCommandList = new List<OpCommand>();
        /// <summary>
        /// Pool that the completed commands in mOpCommandList are handed back to through
        /// FreeObject.
        /// </summary>
        protected OpCommandManager mOpCommandManager = new OpCommandManager(ACTION_COMMAND_MAX);
        protected StatusEffectManager mStatusEffectManager = new StatusEffectManager(ACTION_COMMAND_MAX);

        /// <summary>
        /// ゲームステータス
        /// </summary>
        public enum GameStatus
        {
	        NONE = 0,

	        PRE_GAME,
	        ON_GAME,
	        AFTER_GAME,

	        RESULT,
	        REWARD,
        }

        /// <summary>
        /// パーティタイプ
        /// </summary>
        public enum PartyType
        {
	        BOTH = -1,
            /// <summary>
            /// プレイヤーパーティ
            /// </summary>
	        PLAYER,
            /// <summary>
            /// 相手(CPU/NPC)のパーティ
            /// </summary>
	        OPPONENT,

            MAX,
        }

        public enum StateusEffectType
        {
            NONE = -1,

            POISON = 0,
            CONFUSION,
            BLIND,
        }

        /// <summary>
        /// Copied from master data once per controller. GetUnisonForce walks it in this stored
        /// order, so which rank it picks depends on the rows being ordered by need point.
        /// </summary>
        public readonly List<Data.Gen.MstBattleUnisonRank> MST_UNISON_RANK = new List<Data.Gen.MstBattleUnisonRank>(MasterData.All<Data.Gen.MstBattleUnisonRank>());

        /// <summary>
        /// パーティ
        /// </summary>
        protected Dictionary<int, Party> mParty = new Dictionary<int, Party>();

        /// <summary>
        /// Six slots per side, indexed by PositionId, each holding the character standing there or
        /// null. OnSortie fills a slot, OnDead empties it, and RotateCharacter, Shuffle and
        /// RowReplace rebuild the whole array.
        /// </summary>
        public CharacterAbstract[] PlayerFieldInfo = new CharacterAbstract[6];
        public CharacterAbstract[] OpponentFieldInfo = new CharacterAbstract[6];

        /// <summary>
        /// メイン画面のコンポーネント
        /// </summary>
        protected BattlePvpScene mMain;

        /// <summary>
        /// バトル情報
        /// </summary>
        protected BattlePvpSceneContext mContext;

        /// <summary>
        /// ステータスマスク
        /// </summary>
        protected int mStatusMask;

        /// <summary>
        /// ゲームステータス
        /// </summary>
        protected GameStatus mGameStatus;

        /// <summary>
        /// 動作状態
        /// </summary>
        protected bool mIsRunning;

        /// <summary>
        /// ゲーム開始時間
        /// </summary>
        protected float mStartTime;

        /// <summary>
        /// 制限時間
        /// </summary>
        protected float mTimeLeft;

        /// <summary>
        /// ユニゾン発動回数
        /// </summary>
        protected int mUnisonAttackCount;

        /// <summary>
        /// 最大ダメージ
        /// </summary>
        protected int mMaxDamage;

        /// <summary>
        /// 使用絆ポイント
        /// </summary>
        protected int mUseBondsPoint;

        /// <summary>
        /// 属性効果補正
        /// </summary>
        protected bool mAttrBonusEnabled;
        /// <summary>
        /// Holds the begin response's attribute type minus one; the id and the two effect values
        /// below are stored as received and exposed read-only through the AttrBonus properties.
        /// </summary>
        protected int mAttrBonusAttributeId;
        protected int mAttrBonusStrongValue;
        protected int mAttrBonusWeakValue;

        /// <summary>
        /// Set by the constructor when the begin response lists the matching item;
        /// mItemTabletUpValue then holds that item's mi_param divided by 100.
        /// </summary>
        protected bool mItemTabletEnabled;
	    protected float mItemTabletUpValue;

        /// <summary>
        /// Set from use_pvp_item_info; while true, GetUnisonForce also takes the first rank row not
        /// yet reached.
        /// </summary>
        protected bool mItemUnisonUpEnabled;

        /// <summary>
        /// カットイン表示中
        /// </summary>
        protected bool mIsCutinShowing;

        /// <summary>
        /// OPコマンド実行ロック
        /// </summary>
        protected bool mIsLockUpdatePoint;

        /// <summary>
        /// スペシャルアタック実行中
        /// </summary>
        protected bool mIsSpecialAttacking;

        /// <summary>
        /// ユニゾンアタック実行中
        /// </summary>
        protected bool mIsUnisonAttacking;

        /// <summary>
        /// カットインアタック中
        /// </summary>
        protected bool mIsCutinAttacking;

        /// <summary>
        /// プレイヤー発動中ですか
        /// </summary>
        protected bool mIsPlayersUnisonCutin;

        /// <summary>
        /// 配置換えロック
        /// </summary>
        protected bool mIsLockOpponentRotate;


        /// <summary>
        /// Actions queued for one-shot execution: after the command pass, Process runs every action
        /// in this list and then clears it.
        /// </summary>
        protected List<System.Action> mPlayStateEffectList = new List<System.Action>();

        /// <summary>
        /// DBPVP終了レスポンス保持用
        /// </summary>
        protected EndPvpBattleResponse mEndPvpBattleResponse;


        ////////////////////////////////////////////////////////////////

        public PvpController(BattlePvpScene main, BattlePvpSceneContext context)
        {
            mMain = main;
            mContext = context;
            // Random.Range with int bounds excludes the upper bound, so the mask falls between 0
            // and int.MaxValue - 1.
            mStatusMask = UnityEngine.Random.Range(0, int.MaxValue);

            // Runs before the parties are added, so at this point it only clears whatever is
            // already in the dictionary and the command list.
            this.Free();

            var beginBattleRes = context.BeginBattleResponse;

            // The cut-in singleton forwards its animation events to the scene; Dispose clears this
            // callback again.
            UnisonCutin.Instance.SetAnimationEventCallback((GameObject sender, string param) => {
                main.UnisonCutinAnimationEvent(sender, param);
            });

            // Parties are keyed 0 and 1 to match PartyType.PLAYER and PartyType.OPPONENT, and
            // every mParty lookup in this class depends on those keys.
            for (var i = 0; i < (int)PartyType.MAX; ++i) {
                mParty.Add(i, new Party());
            }

            mParty[0].SetParty(context.PlayerList);
            mParty[1].SetParty(context.OpponentList);
            // The opponent's AI type comes from the rival action id in the begin response.
            mParty[1].AiType = beginBattleRes.rival_action_id;
            

            // These are static callbacks on CharacterAbstract, so they report to the most recently
            // constructed controller. They track the largest damage and keep the field arrays
            // current.
            CharacterAbstract.OnDamaged = OnDamaged;

            CharacterAbstract.OnSortie = OnSortie;

            CharacterAbstract.OnDead = OnDead;

            // The id and the flag both use attribute_type minus one, and the bonus counts as
            // enabled unless that result equals 5.
            mAttrBonusEnabled = beginBattleRes.pvp_info.pvp_attribute_bonus.attribute_type - 1 != 5;
            mAttrBonusAttributeId = beginBattleRes.pvp_info.pvp_attribute_bonus.attribute_type - 1;
            mAttrBonusStrongValue = beginBattleRes.pvp_info.pvp_attribute_bonus.attribute_strong_effect;
            mAttrBonusWeakValue = beginBattleRes.pvp_info.pvp_attribute_bonus.attribute_weak_effect;

            // Every used item is scanned, and only the one whose key matches sets the tablet
            // bonus. Its mi_param is scaled by 1/100, so a param of 20 becomes 0.2.
            if (null != context.BeginBattleResponse.use_item_info) {
                context.BeginBattleResponse.use_item_info.ToList().ForEach((useItem) => {
                    if ("501001" == useItem.Key) {
                        mItemTabletEnabled = true;
                        mItemTabletUpValue = (float)MasterData.Get<Data.Gen.MstItem>(useItem.Key).mi_param / 100f;
                    }
                });
            }
            // Only a value of exactly 1 turns the unison rank boost on; any other value leaves it
            // off.
            if (context.BeginBattleResponse.use_pvp_item_info == 1) {
                mItemUnisonUpEnabled = true;
            }
        }

        /// <summary>
        /// メイン画面
        /// </summary>
        public BattlePvpScene Main { get { return mMain; } }

        /// <summary>
        /// 処理命令キュー
        /// </summary>
        public OpCommandManager ActionManager {
            get { return mOpCommandManager; }
        }

        /// <summary>
        /// 状態
        /// </summary>
        public GameStatus Status {
            get { return mGameStatus; }
        }

        /// <summary>
        /// ステータスマスク
        /// </summary>
        public int StatusMask {
	        get { return mStatusMask; }
        }

        /// <summary>
        /// プレイヤーパーティ情報
        /// </summary>
        public Party PlayerParty {
            // Indexes mParty directly, so it needs the entry the constructor adds; after Free has
            // cleared the dictionary, the lookup has no key to find.
            get { return mParty[0]; }
        }

        /// <summary>
        /// 相手パーティ情報
        /// </summary>
        public Party OpponentParty {
            get { return mParty[1]; }
        }

        /// <summary>
        /// ユーザーの入力を受け付けられますか
        /// </summary>
        public bool IsAcceptUserInput
        {
            // Input needs a running battle, no cut-in on screen and at least one living player
            // character.
            get { return mGameStatus == GameStatus.ON_GAME &&
                         !mIsCutinShowing &&
                         PlayerParty.CharacterList.Any(c => c.IsAlive); }
        }

        /// <summary>
        /// キャラクターの行動を受け付けられますか
        /// </summary>
        public bool IsAcceptCharacterAction
        {
            // Character actions also wait while a special or unison attack is running or while the
            // point lock is held.
            get { return mGameStatus == GameStatus.ON_GAME &&
                         !mIsCutinShowing &&
                         !mIsSpecialAttacking &&
                         !mIsUnisonAttacking &&
                         !mIsLockUpdatePoint; }
        }

        /// <summary>
        /// ポイント更新ロック
        /// </summary>
        public bool IsLockUpdatePoint {
            // Reads as locked whenever the status is not ON_GAME, even if the flag itself is
            // false; the setter writes only the flag.
            get { return (mIsLockUpdatePoint || (GameStatus.ON_GAME != mGameStatus)); }
            set { mIsLockUpdatePoint = value; }
        }

        public bool IsSpecialAttacking { set { mIsSpecialAttacking = value; } }

        /// <summary>
        /// ユニゾンアタック実行中か
        /// </summary>
        public bool IsUnisonAttacking { get { return mIsUnisonAttacking; } }

        /// <summary>
        /// ユニゾン発動者はプレイヤーですか
        /// </summary>
        public bool IsPlayersUnisonCutin { get { return mIsPlayersUnisonCutin; } }

        /// <summary>
        /// Process invokes this at most once per frame, when any character's UpdateLiveInfo reports
        /// a change in that frame.
        /// </summary>
        public Action OnChangeHeader { get; set; }

        public int LastAttackCharacterId { get; set; }

        /// <summary>
        /// Lets UnisonAttackAnimationEvent apply damage once per unison. It is set true there and
        /// reset by the completion callback of the unison command.
        /// </summary>
        public bool IsCalculatedUnisonDamage { get; set; }

        /// <summary>
        /// 属性補正有効
        /// </summary>
        public bool AttrBonusEnabled { get { return mAttrBonusEnabled; } }
        public int AttrBonusAttributeId { get { return mAttrBonusAttributeId; } }
        public int AttrBonusStrongValue { get { return mAttrBonusStrongValue; } }
        public int AttrBonusWeakValue { get { return mAttrBonusWeakValue; } }

        public List<System.Action> PlayStateEffectList { get { return mPlayStateEffectList; } }

        public bool ItemTabletEnabled { get { return mItemTabletEnabled; } }

        public float ItemTabletUpValue { get { return mItemTabletUpValue; } }

        public bool ItemUnisonUpEnabled { get { return mItemUnisonUpEnabled; } }

        public StatusEffectManager StatusEffectManager {
            get { return mStatusEffectManager; }
        }

        /// <summary>
        /// RotateCharacter clears this on its first tick.
        /// </summary>
        public bool IsLockOpponentRotate
        {
            get { return this.mIsLockOpponentRotate; }
            set { this.mIsLockOpponentRotate = value; }
        }


        ////////////////////////////////////////////////////////////////

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Releases the parties and pending commands, detaches the cut-in callback and drops the
        /// scene and context references.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing) {
                this.Free();

                UnisonCutin.Instance.SetAnimationEventCallback(null);

                mContext = null;
                mMain = null;
            }

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Resets and removes both parties, cancels the LazyTask of each pending EXEC_ASYNC_TASK
        /// command and empties the command list. Afterwards PlayerParty and OpponentParty have no
        /// entry to return.
        /// </summary>
        public void Free()
        {
            foreach (var kv in mParty) {
                kv.Value.Reset();
            }

            mParty.Clear();

            foreach (var action in mOpCommandList) {
                if (action.Code == OpCommand.OpCode.EXEC_ASYNC_TASK) {
                    var task = action.Param as UniRx.LazyTask;
                    task.Cancel();
                }
            }

            mOpCommandList.Clear();
        }

        public void Stop()
        {
            mIsRunning = false;
        }

        /// <summary>
        /// Coroutine meant to be advanced once per frame. It loops until mIsRunning is cleared by
        /// Stop, then hides every character; a failed end request leaves it early through yield
        /// break.
        /// </summary>
        public IEnumerator Process()
        {
            var main = mMain;

            var context = this.mContext;

            var playerParty = this.mParty[(int)PartyType.PLAYER];
            var opponentParty = this.mParty[(int)PartyType.OPPONENT];

            // Both sides go into one list with the player first, so every per-frame pass handles
            // the player party before the opponent.
            var characterList = playerParty.CharacterList.Concat(opponentParty.CharacterList).ToList();

            mGameStatus = GameStatus.PRE_GAME;

            SoundManager.Play(SE.BGM_0005, false, 2);

            // Counters are zeroed before any restore, so LoadData below overwrites them only when
            // a valid snapshot exists.
            playerParty.DefeatingCount = 0;
            opponentParty.DefeatingCount = 0;
            playerParty.TotalIncomingDamage = opponentParty.TotalIncomingDamage = 0;
            mTimeLeft = context.BeginBattleResponse.battle_info.time_limit;
            mUnisonAttackCount = mMaxDamage = mUseBondsPoint = 0;

            characterList.ForEach(c => {
                c.Show();
                c.UpdateDepthDefault();
            });

            mIsRunning = true;

            // Local copy of the remaining time. It is recomputed only while ON_GAME and unlocked,
            // and it is what the header shows and what is saved and sent at the end.
            float timeLeft = mTimeLeft;

            // A restart restores the saved counters; a fresh battle writes an initial snapshot
            // with the full time limit.
            if (context.IsRestart) {
                this.LoadData();
            }
            else {
                this.SaveData((int)timeLeft);
            }

            // Queues the opponent info dialog and the sortie sequence; nothing runs until the
            // command pass further down picks them up.
            this.PushBattleStartCommands(characterList);

            while (mIsRunning) {
                if (mGameStatus == GameStatus.ON_GAME) {
                    if (!this.IsLockUpdatePoint) {
                        // Remaining time is the limit minus the time since the start tap. With a
                        // limit of 90 and a start at 10 s, this gives 60 at 40 s.
                        timeLeft = mTimeLeft - (Time.time - mStartTime);

                        if (0f > timeLeft) {
                            timeLeft = 0f;
                            // A negative value is clamped to 0 and the warning animation returns
                            // to idle; IsEndBattle then ends the battle in this same frame.
                            main.TimeWarningAnimator.SetTrigger("Idle");
                        }

                        foreach (var party in mParty.Values) {
                            // Each unison gauge grows by its rate times frame time and is capped
                            // at MAX_UNISON_POINT, but only while the clock runs.
                            party.UnisonPoint += (party.UnisonRate * Time.deltaTime);
                            if (Const.MAX_UNISON_POINT < party.UnisonPoint)
                                party.UnisonPoint = Const.MAX_UNISON_POINT;
                        }
                    }
                    else {
                        // While locked, the limit is extended by each frame's duration, so time
                        // spent in cut-ins or shuffles is not deducted once the lock lifts.
                        mTimeLeft += Time.deltaTime;
                    }

                    foreach (var party in mParty.Values) {
                        // ユニゾンポイント変動処理
                        if (party.UnisonChargeValue != 0f) {
                            // Pending charge moves into the gauge at most UnisonChargeSpeed per
                            // frame. With a value of 10 and a speed of 3, the frames add 3, 3, 3
                            // and then the last 1, after which the value is 0 and both fields are
                            // cleared. Negative values drain the gauge the same way, and reaching
                            // either bound drops the rest of the charge.
                            var cv = party.UnisonChargeValue;
                            var speed = party.UnisonChargeSpeed;
                            var abs = Math.Abs(party.UnisonChargeValue);
                            var charge = ((Math.Abs(speed) < abs) ? speed : cv);
                            party.UnisonChargeValue -= charge;
                            party.UnisonPoint += charge;
                            if (party.UnisonPoint >= Const.MAX_UNISON_POINT) {
                                party.UnisonPoint = Const.MAX_UNISON_POINT;
                                party.UnisonChargeValue = party.UnisonChargeSpeed = 0f;
                            }
                            else if (party.UnisonPoint <= 0f) {
                                party.UnisonPoint = 0f;
                                party.UnisonChargeValue = party.UnisonChargeSpeed = 0f;
                            }
                            else if (Math.Abs(party.UnisonChargeValue) <= 0f) {
                                party.UnisonChargeValue = party.UnisonChargeSpeed = 0f;
                            }
                        }
                    }

                    // The opponent AI runs on every ON_GAME frame, whether or not the clock is
                    // locked.
                    opponentParty.AI();

                    var isChangeHeader = false;

                    // Three separate passes: every character's effects are updated before any
                    // status, and every status before any live info.
                    characterList.ForEach(c => {
                        if (c.Status != (int)CharaState.NOP) c.UpdateEffect(main);
                    });
                    characterList.ForEach(c => {
                        if (c.Status != (int)CharaState.NOP) c.UpdateStatus(main);
                    });
                    characterList.ForEach(c => {
                        if (c.Status != (int)CharaState.NOP && c.UpdateLiveInfo(main) && !isChangeHeader)
                            isChangeHeader = true;
                    });

                    if (isChangeHeader && null != OnChangeHeader) {
                        OnChangeHeader();
                    }

                    // The end is held while the scene is paused. If a side has reached the winning
                    // defeat count, time slows to 0.2 for the finish; a timeout keeps normal
                    // speed.
                    if (IsEndBattle() && !main.IsPaused) {
                        if (playerParty.DefeatingCount >= Const.PVP_BATTLE_WIN_DEFEAT_COUNT || opponentParty.DefeatingCount >= Const.PVP_BATTLE_WIN_DEFEAT_COUNT) {
                            UnityEngine.Time.timeScale = 0.2f;
                        }

                        BattlePvpScene.SetLastErrorCode(0);

                        // Leaving ON_GAME keeps this block from running again, so the end request
                        // is sent once. The snapshot saved next records AFTER_GAME, so a restart
                        // restores AFTER_GAME rather than PRE_GAME.
                        mGameStatus = GameStatus.AFTER_GAME;

                        this.SaveData((int)timeLeft);

                        var task = BattlePvpScene.CallEndBattle(
                                context.BeginBattleResponse.rival_battle_info.player_id,
                                context.BeginBattleResponse.pvp_info.pvp_id,
                                context.BeginBattleResponse.player_battle_info.league_id,
                                (int)timeLeft,
                                mParty[(int)PartyType.PLAYER].DefeatingCount,
                                mParty[(int)PartyType.OPPONENT].DefeatingCount,
                                mParty[(int)PartyType.OPPONENT].TotalIncomingDamage,
                                mParty[(int)PartyType.PLAYER].TotalIncomingDamage,
                                mUnisonAttackCount,
                                mMaxDamage,
                                mUseBondsPoint);

                        // Yielding here suspends the whole loop, including the command pass, until
                        // the server answers.
                        yield return task.Start();

                        var err = task.Exception;
                        if (err != null) {
                            // On failure normal speed is restored. Fatal errors go to the global
                            // handler and set the last error code to -1, others show an error
                            // message, and in both cases the coroutine ends without pushing the
                            // end commands.
                            Time.timeScale = 1f;

                            if (BattlePvpScene.IsFatalError(err, BattlePvpScene.BEGIN_PVP_BATTLE_ALLOW_ERROR_CODES, (int errorCode) => { BattlePvpScene.SetLastErrorCode(errorCode); })) {
                                SceneManager.ErrorHandler(task.Exception);

                                BattlePvpScene.SetLastErrorCode(-1);
                            }
                            else {
                                var showErrorMessage = UniRx.Observable.FromCoroutine(BattlePvpScene.ShowErrorMessage, false).ToLazyTask();
                                yield return showErrorMessage.Start();
                            }

                            yield break;
                        }
                        else {
                            // Saved data is deleted only after a successful end request, so a
                            // failed request leaves the snapshot in place for a restart.
                            BattlePvpScene.DeleteData();

                            mEndPvpBattleResponse = task.Result;

                            PlayerData.Status.GradePoint = mEndPvpBattleResponse.grade_result.total_grade_point;
                            // The grade point total is always taken from the response, but the
                            // grade changes only when new_grade_id is nonzero.
                            if (mEndPvpBattleResponse.grade_result.new_grade_id != 0) {
                                PlayerData.Status.Grade = mEndPvpBattleResponse.grade_result.new_grade_id;
                            }

                            // WaitForSeconds uses scaled time, so at a time scale of 0.2 this
                            // pause lasts 2.5 real seconds; PushBattleEndCommands then restores
                            // the scale.
                            yield return new WaitForSeconds(0.5f);

                            this.PushBattleEndCommands();
                        }
                    }
                }

                // Once the pass has visited an incomplete SYNC command, later SYNC commands are
                // skipped until a later frame, while ASYNC ones keep running. At most one SYNC
                // command is handled per frame: the first incomplete one in list order.
                var isLockAction = false;

                var n = 0;

                while (n < mOpCommandList.Count) {
                    var action = mOpCommandList[n];

                    if (action.IsComplete) {
                        ++n;
                        continue;
                    }

                    if (isLockAction && action.SyncType == OpCommand.Sync.SYNC) {
                        ++n;
                        continue;
                    }

                    switch (action.Code) {
                    case OpCommand.OpCode.SET_CHARACTER_STATE:
                        {
                            var isSkip = false;

                            var param = (UniRx.Tuple<CharacterAbstract, int, bool, bool>)action.Param;

                            var charcter = param.Item1;
                            var party = charcter.GetParty();
                            var state = param.Item2;
                            var force = param.Item3;
                            var skip = param.Item4;

                            // ローテーション中
                            if (state == (int)CharaState.SORTIE && (party.IsRotating || party.IsShuffling || mIsCutinShowing)) {
                                break;
                            }
                            // シャッフル中
                            if (state == (int)CharaState.DEAD && (party.IsRotating || party.IsShuffling || (mIsCutinShowing || mIsCutinAttacking))) {
                                break;
                            }

                            // The state is applied during ON_GAME, or at any time when the force
                            // flag is set, and the Next callback runs right after it.
                            if (mGameStatus == GameStatus.ON_GAME || force) {
                                charcter.SetStatus(main, state);

                                if (null != action.Next) {
                                    action.Next(action.Sender);
                                }

                                isSkip = true;
                            }

                            // The skip flag completes the command even when the state was not
                            // applied, so the command is dropped instead of retried.
                            if (isSkip || skip) {
                                action.IsComplete = true;
                            }
                        }
                        break;

                    case OpCommand.OpCode.WAIT_CHARACTERS:
                        {
                            var playerCharacterList = action.Param as List<CharacterAbstract>;

                            // Completes once every listed character has settled into WAIT, STUN or
                            // DEAD; an empty list counts as settled at once.
                            var isAllReady = playerCharacterList.All(c => c.Status == (int)CharaState.WAIT
                                                                        || c.Status == (int)CharaState.STUN
                                                                        || (int)CharaState.DEAD == c.Status);

                            if (isAllReady) {
                                if (null != action.Next) {
                                    action.Next(action.Sender);
                                }

                                action.IsComplete = true;
                            }
                        }
                        break;
                    case OpCommand.OpCode.WAIT_CHARACTER:
                        {
                            var character = action.Param as CharacterAbstract;

                            // Same settling test as WAIT_CHARACTERS, for a single character.
                            var isReady = (character.Status == (int)CharaState.WAIT
                                                            || character.Status == (int)CharaState.STUN
                                                            || (int)CharaState.DEAD == character.Status);

                            if (isReady) {
                                if (null != action.Next) {
                                    action.Next(action.Sender);
                                }

                                action.IsComplete = true;
                            }
                        }
                        break;

                    case OpCommand.OpCode.EXEC_ASYNC_TASK:
                        {
                            var task = (UniRx.LazyTask)action.Param;

                            // The task's element type is read by reflection from its non-public
                            // source field, so that the matching generic ProcessOpCode can be
                            // called. A task whose source type is none of the six listed is not
                            // dispatched, and its command stays incomplete.
                            var taskType = task.GetType();
                            var fieldType = taskType.GetField("source", BindingFlags.NonPublic | BindingFlags.Instance);

                            if (fieldType.FieldType == typeof(UniRx.IObservable<bool>)) {
                                ProcessOpCode((UniRx.LazyTask<bool>)action.Param, action);
                            }
                            else if (fieldType.FieldType == typeof(UniRx.IObservable<float>)) {
                                ProcessOpCode((UniRx.LazyTask<float>)action.Param, action);
                            }
                            else if (fieldType.FieldType == typeof(UniRx.IObservable<long>)) {
                                ProcessOpCode((UniRx.LazyTask<long>)action.Param, action);
                            }
                            else if (fieldType.FieldType == typeof(UniRx.IObservable<OpponentInfoDialog>)) {
                                ProcessOpCode((UniRx.LazyTask<OpponentInfoDialog>)action.Param, action);
                            }
                            else if (fieldType.FieldType == typeof(UniRx.IObservable<ResultDialog>)) {
                                ProcessOpCode((UniRx.LazyTask<ResultDialog>)action.Param, action);
                            }
                            else if (fieldType.FieldType == typeof(UniRx.IObservable<RewardDialog>)) {
                                ProcessOpCode((UniRx.LazyTask<RewardDialog>)action.Param, action);
                            }
                        }
                        break;
                    }

                    // Set even when this SYNC command completed in this pass, so the next SYNC
                    // command starts no earlier than the next frame.
                    if (action.SyncType == OpCommand.Sync.SYNC) {
                        isLockAction = true;
                    }

                    ++n;
                }

                characterList.ForEach(c => {
                    if (c.Status != (int)CharaState.NOP) c.EveryUpdate(main);
                });

                // Queued state effect actions run after the command pass, and the list is then
                // emptied.
                if (null != mPlayStateEffectList && 1 <= mPlayStateEffectList.Count()) {
                    mPlayStateEffectList.ForEach(c => c());
                    mPlayStateEffectList.Clear();
                }

                // Math.Ceiling makes 0.2 seconds show as 1, so the header shows 0 only once the
                // time has run out.
                PvpHeader.Instance.SetTimeLeft((int)Math.Ceiling((double)timeLeft));

                // コマンド実行済み解放
                mOpCommandList.Where(a => a.IsComplete).ToList().ForEach((a) => mOpCommandManager.FreeObject(a));
                // The list is rebuilt from the incomplete commands, which keeps commands pushed
                // during this frame for the next one.
                mOpCommandList = mOpCommandList.Where(a => !a.IsComplete).ToList();

                yield return null;
            }

            characterList.ForEach(c => c.Hide());
        }

        /// <summary>
        /// Appends the commands in order and returns the Id of the last one, or -1 when called with
        /// none.
        /// </summary>
        public int PushOpCommand(params OpCommand[] actions)
        {
            var actionId = -1;

            foreach (var action in actions) {
                mOpCommandList.Add(action);
                actionId = action.Id;
            }

            return actionId;
        }


        /// <summary>
        /// Removes only the first SYNC command in list order, complete or not, and does nothing
        /// when there is none.
        /// </summary>
        public void RemoveSyncOpCommand()
        {
	        for ( int _len = mOpCommandList.Count, i = 0; i < _len; ++i ) {
		        var action = mOpCommandList[i];
		        if ( action.SyncType == OpCommand.Sync.SYNC ) {
			        mOpCommandList.RemoveAt( i );
			        break;
		        }
	        }
        }

        /// <summary>
        /// Sums the Unison of living members and subtracts SuppressValue. A negative result becomes
        /// 1, while exactly 0 stays 0.
        /// </summary>
        public int GetUnisonForce(List<CharacterAbstract> list, int SuppressValue)
        {
            var MST_UNISON_RANK = this.MST_UNISON_RANK;

            var point = list.Where(c => c.IsAlive).Select(c => c.Unison).Sum();

            point -= SuppressValue;
            if (point < 0) point = 1;

            var lastNPoint = 0;
            var force = 0;

            // With rows ordered by need point, each reached row overwrites the rate, so the
            // highest reached rank wins. Example: rows needing 0, 100 and 200 with rates 1, 2 and
            // 3 give 2 for a point of 150. With the unison item, the first unreached row (200) is
            // also taken before the loop stops, which gives 3.
            foreach (var data in MST_UNISON_RANK) {
                if (data.mbur_need_point <= point && lastNPoint <= data.mbur_need_point) {
                    force = (int)data.mbur_rate;
                    lastNPoint = (int)data.mbur_need_point;
                }
                else if (this.mItemUnisonUpEnabled) {
                    force = (int)data.mbur_rate;
                    lastNPoint = (int)data.mbur_need_point;
                    break;
                }
            }

            return force;
        }

        #region 外部演出系処理

        /// <summary>
        /// スキル攻撃（必殺技）を使用する
        /// </summary>
        public void SkillAttack(CharacterAbstract character)
        {
            // Ignored outside ON_GAME. The four flags block input and character actions, and they
            // freeze the clock and unison gain until the attack finishes.
            if (mGameStatus != GameStatus.ON_GAME) return;

            mIsCutinShowing = true;
            mIsLockUpdatePoint = true;
            mIsSpecialAttacking = true;
            mIsCutinAttacking = true;

            // The skill level picks the cut-in voice at index Level - 1.
            SoundManager.Play(SKILL_ATTACK_VOICE_TABLE[character.SpecialSkill.Level - 1], false, 2);
            SoundManager.Play(SE.SE_0032, false, 2);
            BattlePvpScene.PlayVoice(character.VoiceSpecialSkill, false, 2);

            Productor.Instance.SkillAttackCutin(character, () => {
                // Once the cut-in ends, the attack runs as a queued command. Its completion
                // callback lifts the point lock and the special flag, while
                // SpecialAttackAnimationEvent clears mIsCutinAttacking.
                mIsCutinShowing = false;

                this.PushOpCommand(OpCommand.SkillAttack(
                                    character,
                                    (_) => {
                                        mIsLockUpdatePoint = false;
                                        mIsSpecialAttacking = false;
                                    }));
            });
        }


        /// <summary>
        /// ユニゾンアタックを使用する
        /// </summary>
        public void UnisonAttack(bool isPlayer = true)
        {
            // Ignored outside ON_GAME.
            if (mGameStatus != GameStatus.ON_GAME) return;

            var fromParty = !isPlayer ? this.OpponentParty : this.PlayerParty;

            List<CharacterAbstract> from = null;
            if (!isPlayer) {
                // Only living members that are not locked from attacking take part. With none,
                // nothing happens: no flag is set and no gauge is spent.
                from = this.OpponentParty.CharacterList.Where(c => c.IsAlive && !c.IsLockAttack).ToList();
            }
            else {
                from = this.PlayerParty.CharacterList.Where(c => c.IsAlive && !c.IsLockAttack).ToList();
            }

            if (from.Count() > 0) {
                mIsCutinShowing = true;
                mIsLockUpdatePoint = true;
                mIsUnisonAttacking = true;
                mIsCutinAttacking = true;
                mIsPlayersUnisonCutin = isPlayer;

                SoundManager.Play(SoundID.SE_0039, false, 2);
                SoundManager.Play(SoundID.SE_0042, false, 2);

                // The cut-in shows the whole party list, while the attack itself uses only the
                // filtered members.
                Productor.Instance.UnisonAttackCutin(fromParty.CharacterList, () => {
                    // The count reported at battle end grows, and the gauge is spent, only after
                    // the cut-in finishes.
                    ++mUnisonAttackCount;

                    fromParty.UnisonPoint = 0f;

                    mIsCutinShowing = false;

                    this.PushOpCommand(OpCommand.UnisonAttack(from,
                            (_) => {
                                // Completion resets IsCalculatedUnisonDamage so that the next
                                // unison can apply damage again.
                                mIsLockUpdatePoint = false;
                                mIsUnisonAttacking = false;
                                this.IsCalculatedUnisonDamage = false;
                            }));
                });
            }
        }

        #endregion


        ////////////////////////////////////////////////////////////////

        public UniRx.LazyTask<bool> RotateCharacter(int dir, bool isPlayer = true)
        {
            // Returns a lazy task that runs on FixedUpdate ticks once started. The party is
            // flagged as rotating as soon as this is called, which also holds back sorties and
            // deaths for that party.
            var main = mMain;

            var party = mParty[isPlayer ? (int)PartyType.PLAYER : (int)PartyType.OPPONENT];
            var characterList = party.CharacterList;
            var standingPositionList = !isPlayer ? mMain.OpponentStandPositions : mMain.PlayerStandPositions;
            var fieldInfo = !isPlayer ? this.OpponentFieldInfo : this.PlayerFieldInfo;
            var complete = false;

            var moveStartTime = Single.MaxValue;

            party.IsRotating = true;

            // The stream emits false on each tick until the finishing tick, which emits true;
            // TakeWhile then ends it on the following tick.
            return UniRx.Observable.EveryFixedUpdate()
                .TakeWhile((_) => !complete)
                .Do(count => {
                    // On the first tick each character rotates by dir and returns to WAIT, and the
                    // living ones are entered again in the cleared field array at their
                    // PositionId.
                    if (count == 0) {
                        mIsLockOpponentRotate = false;
                        SoundManager.Play(SoundID.SE_0005, false, 2);
                        moveStartTime = Time.time;
                        Array.Clear(fieldInfo, 0, fieldInfo.Length);
                        characterList.ForEach(c => {
                            c.RotatePosition(dir);
                            c.UpdateDepthDefault();
                            c.SetStatus(main, (int)CharaState.WAIT);
                            if (c.IsAlive)
                                fieldInfo[c.PositionId] = c;
                        });
                    }

                    if (characterList.Any(c => c.IsAlive)) {
                        characterList.ForEach(c => {
                            c.MoveToStandPosition(standingPositionList);
                        });
                    }
                    else {
                        // With no one alive there is nothing to move, so the start time is set to
                        // zero to pass the 0.5 second check at once.
                        moveStartTime = 0f;
                    }

                    // After 0.5 seconds of movement the positions are snapped, the task completes,
                    // and both unison rates are recomputed against the new formation.
                    if (0.5f < (Time.time - moveStartTime)) {
                        characterList.ForEach(c => {
                            c.FixToStandPosition(standingPositionList);
                        });

                        complete = true;

                        party.IsRotating = false;

                        PlayerParty.UpdateUnisonRate(OpponentParty);
                        OpponentParty.UpdateUnisonRate(PlayerParty);
                    }
                })
                .Select(c => complete).ToLazyTask();
        }

        public UniRx.LazyTask<bool> Shuffle(int[] positions, bool isPlayer = false)
        {
            // The body runs when the lazy task is started, finishes synchronously and emits true
            // once. isPlayer defaults to the opponent side.
            return UniRx.Observable.Create<bool>(observer => {
                var main = BattlePvpScene.Instance;

                var controller = main.Controller;

                var party = mParty[isPlayer ? (int)PartyType.PLAYER : (int)PartyType.OPPONENT];

                var from = new int[] {
                    0,
                    1,
                    2,
                    3,
                    4,
                    5
                };
                var fieldInfo = !isPlayer ? this.OpponentFieldInfo : this.PlayerFieldInfo;
                var charcterList = !isPlayer ? controller.OpponentParty.CharacterList : controller.PlayerParty.CharacterList;

                // The point lock and the shuffling flag are set even when nobody moves, and this
                // method does not reset them.
                mIsLockUpdatePoint = true;
                party.IsShuffling = true;

                // Only requested positions that hold a living character move.
                var targetFroms = positions.Where(i => null != fieldInfo[i] && fieldInfo[i].IsAlive).ToArray();

                // Destinations are the empty slots plus the movers' own slots, put in random order
                // by sorting on fresh Guid values.
                var targetTos = from.Where(
                        c => {
                            return (null == fieldInfo[c])
                                ? true
                                : false;
                        }).Union(targetFroms).OrderBy(i => Guid.NewGuid()).ToList().ToList();

                if (targetFroms.Length > 0) {
                    var queue = new Queue<int>(targetTos);

                    var dict = new Dictionary<int, int>();

                    // A mover that draws its own slot puts it back at the end and takes the next
                    // one. Example: movers 1 and 4, empty slot 5, shuffled as [1, 5, 4]. Mover 1
                    // draws 1, requeues it and takes 5; mover 4 draws 4, requeues it and takes 1.
                    // A lone mover with no empty slot draws its own slot twice and stays put.
                    foreach (var item in targetFroms) {
                        var to = queue.Dequeue();

                        if (to == item) {
                            queue.Enqueue(to);
                            to = queue.Dequeue();
                        }

                        dict.Add(item, to);
                    }

                    var fromKeys = dict.Select(kv => kv.Key).ToArray();

                    // Positions of the party's characters minus the movers' positions, that is,
                    // the slots whose occupants stay.
                    var fixTargets = charcterList.Select(p => p.PositionId).Union(fromKeys).Except(from.Intersect(fromKeys)).ToArray();

                    // The old layout is copied first, because the clear below would otherwise lose
                    // the characters that are about to be moved.
                    var swap = (CharacterAbstract[])fieldInfo.Clone();

                    Array.Clear(fieldInfo, 0, fieldInfo.Length);

                    foreach (var k in fixTargets) {
                        fieldInfo[k] = swap[k];
                    }

                    foreach (var kv in dict) {
                        var chara = swap[kv.Key];
                        chara.ShufflePosition(kv.Value);
                        chara.UpdateDepthDefault();
                        chara.SetStatus(main, (int)CharaState.SHUFFLE);
                        chara.SetLastAttackTime(Time.time);
                        fieldInfo[kv.Value] = swap[kv.Key];
                    }

                    // The camera wiggle and the break cut-in play only when at least one character
                    // moved.
                    main.CameraWiggleAnimator.SetTrigger("Wiggle");

                    if (isPlayer) Productor.Instance.PlayerBreakFormation(null);
                    else Productor.Instance.OpponentBreakFormation(null);
                }

                observer.OnNext(true);
                observer.OnCompleted();

                return UniRx.Disposable.Empty;
            }).ToLazyTask();
        }

        public UniRx.LazyTask<bool> RowReplace(bool isPlayer = false)
        {
            // Like Shuffle, the body runs on start and emits true once, but it moves every living
            // character to its ROW_REPLACE_TABLE destination instead of a random slot.
            return UniRx.Observable.Create<bool>(observer => {
                var main = BattlePvpScene.Instance;

                var controller = main.Controller;

                var party = mParty[isPlayer ? (int)PartyType.PLAYER : (int)PartyType.OPPONENT];

                var charcterList = !isPlayer ? controller.OpponentParty.CharacterList.Where(c => c.IsAlive).ToList() : controller.PlayerParty.CharacterList.Where(c => c.IsAlive).ToList();
                var fieldInfo = !isPlayer ? this.OpponentFieldInfo : this.PlayerFieldInfo;

                // The point lock and the shuffling flag are set here, and this method does not
                // reset them.
                mIsLockUpdatePoint = true;
                party.IsShuffling = true;

                // The side's field array is emptied and then refilled from each moved character's
                // PositionId, as read after ShufflePosition.
                for (var i = 0; i < fieldInfo.Length; ++i) {
                    fieldInfo[i] = null;
                }

                charcterList.ForEach(c => {
                    c.ShufflePosition(this.ROW_REPLACE_TABLE[c.PositionId][1]);
                    c.UpdateDepthDefault();
                    c.SetStatus(main, (int)CharaState.SHUFFLE);
                    c.SetLastAttackTime(Time.time);
                    fieldInfo[c.PositionId] = c;
                });

                main.CameraWiggleAnimator.SetTrigger("Wiggle");

                if (isPlayer) Productor.Instance.PlayerBreakFormation(null);
                else Productor.Instance.OpponentBreakFormation(null);

                observer.OnNext(true);
                observer.OnCompleted();

                return UniRx.Disposable.Empty;
            }).ToLazyTask();
        }

        public void NormalAttackAnimationEvent(CharacterAbstract from, CharacterAbstract to)
        {
            // Runs the attacker's normal attack, then shows the hit effect on the target.
            from.NormalAttack();

            this.ShowDamageEffect(from, to);
        }

        public void UnisonAttackAnimationEvent(List<CharacterAbstract> from, List<CharacterAbstract> to)
        {
            var main = BattlePvpScene.Instance;

            // Applies damage once per unison; later calls do nothing until the command's
            // completion resets IsCalculatedUnisonDamage.
            if ( !this.IsCalculatedUnisonDamage ) {
                var validFr = from.Where(p => p.IsAlive && !p.IsLockAttack).ToArray();
                // The summed CorrectedAttack of eligible attackers is multiplied by the unison
                // rate and split over the living targets. Attacks of 1000, 800 and 700 with a rate
                // of 1.5 and three living targets give 3750 / 3 = 1250 per target, truncated to
                // int.
                var attack = (int)(validFr.Select(p => p.CorrectedAttack).Sum() * Const.PVP_UNISON_ATTACK_RATE / to.Where(prop => prop.IsAlive).Count());
                // The leader supplies the attribute for both the damage and the hit effects.
                var leader = from.First(c => c.IsLeader);

                to = to.Where(p => p.IsAlive).ToList();
                to.ForEach(p => p.DamageFromUnison(attack, leader.Attribute));

                var DeathCount = to.Where(c => c.Hp <= 0).Count();

                //撃破ボイスは、全キャラを完全ランダムで実施
                if (0 < DeathCount) BattlePvpScene.PlayVoice(from.OrderBy(c => Guid.NewGuid()).First().VoiceFinish, false, 2);

                // パーティ情報保持
                var fromParty = !mIsPlayersUnisonCutin ? this.OpponentParty : this.PlayerParty;
                // fromParty is the attacking side and party the defending side, chosen by who
                // triggered the cut-in.
                var party = !mIsPlayersUnisonCutin ? this.PlayerParty : this.OpponentParty;

                var rate = Const.CHAIN_ATTACK_BREAK_RATE;
                // The break chance scales with the defender's total character count, living or
                // not.
                rate *= party.CharacterList.Count;

                var leaderSkill = fromParty.LeaderSkill;

                {
                    // The loop runs over Cond's length while indexing Effect, EffectParam and
                    // IsAffectedLeaderSkill, so those arrays must be at least as long as Cond.
                    var len = leaderSkill.Cond.Length;

                    for (var i = 0; i < len; ++i) {
                        // BREAK_RATE_UP raises the break chance when any attacker is
                        // affected by that skill slot.
                        if ((int)Const.LeaderSkillEffect.BREAK_RATE_UP == leaderSkill.Effect[i]) {
                            var same = from.Where(c => c.IsAffectedLeaderSkill[i]).Count();
                            if (0 < same) rate *= leaderSkill.EffectParam[i];
                        }
                    }
                }

                // ユニゾン中断
                if (UnityEngine.Random.Range(0f, 1f) <= rate) {
                    // A roll at or below the rate zeroes the defender's unison gauge and plays the
                    // break animation on the defender's gauge UI.
                    party.UnisonPoint = 0f;

                    SoundManager.Play(SoundID.SE_0044, false, 2);

                    if (mIsPlayersUnisonCutin) {
                        main.OpponentUnisonGauge.PlayBreakAnimation();
                    }
                    else {
                        main.PlayerUnisonButton.PlayBreakAnimation();
                    }
                }

                // Each living target gets a hit effect, with the leader as the source.
                to.ForEach(c => this.ShowDamageEffect(leader, c));

                this.IsCalculatedUnisonDamage = true;
                // Ends the cut-in attack phase, so DEAD state commands held back during it can
                // apply on later frames.
                mIsCutinAttacking = false;
            }
        }

        public void SpecialAttackAnimationEvent(CharacterAbstract from)
        {
            // Clearing mIsCutinAttacking lets DEAD state commands that were held back run on later
            // frames.
            from.SpecialAttackTo();

            mIsCutinAttacking = false;
        }


        /// <summary>
        /// ダメージエフェクトを表示します
        /// </summary>
        public void ShowDamageEffect(CharacterAbstract from, CharacterAbstract to, bool isSpecialAttack = false)
        {
            var main = BattlePvpScene.Instance;

            // Without a free pooled instance, neither the effect nor the sound is played.
            var instance = main.DamageEffectManager.GetNextInstance();

            if (null != instance) {
                var effectPrefix = string.Empty;

                var effectSuffix = string.Empty;

                if (Const.ATTR_TO_DAMAGE_EFFECT_NAME.ContainsKey((int)from.Attribute)) {
                    effectPrefix = Const.ATTR_TO_DAMAGE_EFFECT_NAME[(int)from.Attribute];
                }

                // The suffix is L, S or M for a strong, weak or neutral attribute bonus and is
                // appended to the attribute prefix; without a prefix entry, the effect name is
                // just the suffix. Special attacks use the same sound whatever the bonus.
                var bonus = from.GetAttrBonus(to.Attribute, from.Attribute);

                var soundId = string.Empty;
                if (bonus == Const.ATTR_BONUS_STRONG) {
                    soundId = isSpecialAttack ? SE.SE_0051 : SE.SE_0048;
                    effectSuffix = "L";
                }
                else if (bonus == Const.ATTR_BONUS_WEAK) {
                    soundId = isSpecialAttack ? SE.SE_0051 : SE.SE_0050;
                    effectSuffix = "S";
                }
                else {
                    soundId = isSpecialAttack ? SE.SE_0051 : SE.SE_0049;
                    effectSuffix = "M";
                }

                SoundManager.Play(soundId, true, 2);

                instance.gameObject.SetActive(true);

                instance.Show(effectPrefix + effectSuffix, to.gameObject);
            }
        }

        ////////////////////////////////////////////////////////////////

        protected void PushBattleStartCommands(List<CharacterAbstract> characterList)
        {
            // Sorties every character, then waits until all of them have settled before the clock
            // starts.
            System.Action startStrap = () => {
                this.SortieParty(characterList);

                this.PushOpCommand(OpCommand.WaitCharacters(characterList,
                                                            (_) => {
                                                                // A fresh battle plays the start cut-in and waits
                                                                // for a tap before recording the start time. Any
                                                                // other status, such as AFTER_GAME restored by
                                                                // LoadData, records the start time and switches to
                                                                // ON_GAME at once.
                                                                if (mGameStatus == PvpController.GameStatus.PRE_GAME) {
                                                                    SoundManager.Play(SE.SE_0019, false, 2);
                                                                    BattlePvpScene.PlayVoiceRandom(
                                                                            Voice.v_pvp_009,
                                                                            Voice.v_pvp_010,
                                                                            Voice.v_pvp_011);
                                                                        Productor.Instance.BattleStart(string.Format("制限時間以内に撃破数を{0}達成せよ！", Const.PVP_BATTLE_WIN_DEFEAT_COUNT), () => {
                                                                        Productor.Instance.StartTap(() => {
                                                                            mStartTime = Time.time;

                                                                            // Unison rates are set from both formations before
                                                                            // ON_GAME, so the first running frame grows the
                                                                            // gauges at the right rate.
                                                                            PlayerParty.UpdateUnisonRate(OpponentParty);
                                                                            OpponentParty.UpdateUnisonRate(PlayerParty);

                                                                            SetGameStatus(PvpController.GameStatus.ON_GAME);
                                                                        });
                                                                    });
                                                                }
                                                                else {
                                                                    mStartTime = Time.time;

                                                                    PlayerParty.UpdateUnisonRate(OpponentParty);
                                                                    OpponentParty.UpdateUnisonRate(PlayerParty);

                                                                    SetGameStatus(PvpController.GameStatus.ON_GAME);
                                                                }
                                                            }));
            };

            // The opponent info dialog comes first. When it closes, the tutorial plays if the
            // first PvP slideshow is not finished, and errors from that routine are rethrown from
            // the subscription.
            this.PushOpCommand(OpCommand.OpponentInfoDialog((_1) => {
                if (!TutorialController.IsFinished(TutorialFlag.SlideshowPvp1)) {
                    var routine = TutorialController.ShowSlideShow("82-1", 1)
                                    .SelectMany(_2 => BattlePvpScene.TutorialRoutine());

                    routine.Subscribe(
                            _2 => {
                                startStrap();
                            },
                            ex => {
                                throw ex;
                            });
                }
                else {
                    startStrap();
                }
            }));
        }

        protected void PushBattleEndCommands()
        {
            // Clears the pending commands so that only the end sequence remains.
            mMain.Unpause();

            mOpCommandList.Clear();

            // A vod of 0 plays the losing sequence, and any other value the winning one.
            int result = mEndPvpBattleResponse.vod;

            SoundManager.Stop(SE.BGM_0005);

            // Restores normal speed after the slowed finish.
            Time.timeScale = 1f;

            if (result == 0) {
                // This voice plays only when neither side reached the winning defeat count
                // exactly, as in a timeout.
                if (mParty[(int)PartyType.PLAYER].DefeatingCount != Const.PVP_BATTLE_WIN_DEFEAT_COUNT && mParty[(int)PartyType.OPPONENT].DefeatingCount != Const.PVP_BATTLE_WIN_DEFEAT_COUNT) {
                    BattlePvpScene.PlayVoice(Voice.v_pvp_013);
                }

                SoundManager.Play(SE.SE_0022, false, 2);

                Productor.Instance.BattleLose(() => {
                    OpenBattleEndDialog(mEndPvpBattleResponse);
                });

            }
            else {
                if (mParty[(int)PartyType.PLAYER].DefeatingCount != Const.PVP_BATTLE_WIN_DEFEAT_COUNT && mParty[(int)PartyType.OPPONENT].DefeatingCount != Const.PVP_BATTLE_WIN_DEFEAT_COUNT) {
                    BattlePvpScene.PlayVoice(Voice.v_pvp_012);
                }

                SoundManager.Play(SE.SE_0021, false, 2);

                Productor.Instance.BattleWin(() => {
                    OpenBattleEndDialog(mEndPvpBattleResponse);
                });
            }
        }

        protected void OpenBattleEndDialog(EndPvpBattleResponse response)
        {
            SoundManager.Play(SE.BGM_0007, false, 2);

            // The result dialog is followed by the reward dialog, and closing the reward dialog
            // stops the music and ends the loop in Process.
            this.PushOpCommand(OpCommand.ResultDialog(response, (sender) => {
                var dialog = sender as ResultDialog;

                this.PushOpCommand(OpCommand.RewardDialog(response, (_) => {
                    SoundManager.Stop(SE.BGM_0007);

                    Stop();
                }));

                // The result dialog is hidden on the third update after the reward dialog is
                // queued.
                UniRx.Observable.EveryUpdate()
					.Skip(2)
					.Take(1)
					.Subscribe(_ => dialog.gameObject.SetActive(false));
            }));
        }

        protected bool IsEndBattle()
        {
            // Computes the remaining time from mTimeLeft, which the lock extends, so it agrees
            // with the timer Process shows. Defeat counts end the battle only when they equal the
            // winning count.
            var lastTimeLeft = (mTimeLeft - (Time.time - mStartTime));

            return (0 >= lastTimeLeft || mParty[(int)PartyType.PLAYER].DefeatingCount == Const.PVP_BATTLE_WIN_DEFEAT_COUNT || mParty[(int)PartyType.OPPONENT].DefeatingCount == Const.PVP_BATTLE_WIN_DEFEAT_COUNT);
        }

        protected void SetGameStatus(GameStatus status)
        {
            mGameStatus = status;
        }

        protected void SortieParty<T>(List<T> list) where T : CharacterAbstract
        {
            // Queues one change-status command per character, passing true for both trailing
            // flags.
            list.ForEach(c => {
                this.PushOpCommand(OpCommand.ChangeStatus(c, (int)CharaState.SORTIE, true, true));
            });
        }

        /// <summary>
        /// Starts a waiting task, completes the command through its Next callback once the task has
        /// completed, and rethrows a faulted task's exception out of Process. A running task is
        /// left for a later frame.
        /// </summary>
        protected void ProcessOpCode<T>(UniRx.LazyTask<T> task, OpCommand action)
        {
            if (task.Status == UniRx.LazyTask.TaskStatus.WaitingToRun) {
                task.Start();
            }
            else if (task.Status == UniRx.LazyTask.TaskStatus.Completed) {
                if (null != action.Next) {
                    action.Next(action.Sender);
                }

                action.IsComplete = true;
            }
            else if (task.Status == UniRx.LazyTask.TaskStatus.Faulted) {
                throw task.Exception;
            }
        }

        #region CharactorAbstractのコールバック

        protected void OnDamaged(int damage)
        {
            // Keeps the largest single damage reported by any character, for the end request.
            if (damage > mMaxDamage)
                mMaxDamage = damage;
        }

        protected void OnSortie(CharacterAbstract character)
        {
            // Puts the character into its side's slot at its PositionId.
            var fieldInfo = character.IsPlayer ? PlayerFieldInfo : OpponentFieldInfo;
            fieldInfo[character.PositionId] = character;
        }

        protected void OnDead(CharacterAbstract character)
        {
            SoundManager.Play(SE.SE_0037, false, 2);

            // Empties the character's slot on its side.
            var fieldInfo = character.IsPlayer ? PlayerFieldInfo : OpponentFieldInfo;
            fieldInfo[character.PositionId] = null;
        }

        #endregion

        protected void SaveData(int timeLeft)
        {
            // Version 1 snapshot of the status and the counters sent at battle end, together with
            // the given whole-second remaining time.
            var data = new SaveInfos();
            data.Version = 1;
            data.Status = this.mGameStatus;
            data.TimeLeft = timeLeft;
            data.PlayerDefeatingCount = this.mParty[(int)PartyType.PLAYER].DefeatingCount;
            data.PlayerTotalDamage = this.mParty[(int)PartyType.PLAYER].TotalIncomingDamage;
            data.OpponentDefeatingCount = this.mParty[(int)PartyType.OPPONENT].DefeatingCount;
            data.OpponentTotalDamage = this.mParty[(int)PartyType.OPPONENT].TotalIncomingDamage;
            data.UnisonAttackCount = this.mUnisonAttackCount;
            data.MaxDamage = this.mMaxDamage;
            data.UseBondsPoint = this.mUseBondsPoint;

            BattlePvpScene.SaveData(data, SAVE_DATA_KEY, SAVE_DATA_SALT);
        }

        protected bool LoadData()
        {
            var restored = false;

            var data = BattlePvpScene.LoadData<SaveInfos>(SAVE_DATA_KEY, SAVE_DATA_SALT);

            if (null != data) {
                // Only version 1 is accepted. Any saved status other than AFTER_GAME is restored
                // as PRE_GAME, so the intro plays again; the return value tells whether a restore
                // happened.
                if (data.Version == 1) {
                    try {
                        this.mGameStatus = (data.Status == GameStatus.AFTER_GAME) ? GameStatus.AFTER_GAME : GameStatus.PRE_GAME;
                        this.mTimeLeft = data.TimeLeft;
                        this.mParty[(int)PartyType.PLAYER].DefeatingCount = data.PlayerDefeatingCount;
                        this.mParty[(int)PartyType.PLAYER].TotalIncomingDamage = data.PlayerTotalDamage;
                        this.mParty[(int)PartyType.OPPONENT].DefeatingCount = data.OpponentDefeatingCount;
                        this.mParty[(int)PartyType.OPPONENT].TotalIncomingDamage = data.OpponentTotalDamage;
                        this.mUnisonAttackCount = data.UnisonAttackCount;
                        this.mMaxDamage = data.MaxDamage;
                        this.mUseBondsPoint = data.UseBondsPoint;

                        restored = true;
                    }
                    catch (Exception) {
                    }
                }
            }

            return restored;
        }
    }
}
