/*
 * Holds the state of one battle scene as a MonoBehaviour: inspector-assigned scene objects and
 * prefabs, flags and counters for the battle's progress, and properties through which other code
 * reads and changes them. Progress such as summon points, unison points, stage position, enemy
 * index and drops lives in a SaveInfos object. Most getters over it fall back to zero when it is
 * null, while a few read it with no such guard. Composite properties OR together the action flags
 * (special skill, supporter, skill chain, shuffle, enemy move) to decide whether actions, sorties
 * or point gains are blocked. A static field exposes one instance through Instance, and assigning
 * MaskUI immediately reapplies the UI mask.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Battle;
using Battle.Main;
using WebAPI;

using BattleLeaderSkillData = Battle.LeaderSkill;
using UniRx;
using Data.Gen;

public partial class BattleMainScene : MonoBehaviour, IScene<BattleMainSceneContext>
{
	#region define

	protected const int ENEMY_DEPTH_BASE = 120;

	/// <summary>
	/// Triggers fired when an enemy attack breaks the formation: the screen effect and the camera
	/// shake.
	/// </summary>
	protected const string ANIM_STATE_TRIGGER_BREAK_FORMATION = "BreakFormation";
	protected const string ANIM_STATE_TRIGGER_WIGGLE = "Wiggle";

	#endregion

	#region serialize

	// カメラ
	[SerializeField]
	public Camera MainCamera;                                   // メインカメラ
	[SerializeField]
	public GameObject FxEnemyAttributeSmall;                    // 敵の属性オーラ用のエフェクター(小)
	[SerializeField]
	public GameObject FxEnemyAttributeLarge;                    // 敵の属性オーラ用のエフェクタ(大)
	[SerializeField]
	protected GameObject DamagePopupPrefab = null;				// ダメージ用のポップアッププレハブ.
	[SerializeField]
	protected GameObject DamageEffectPrefab = null;				// ダメージ時のエフェクトプレハブ.
	[SerializeField]
	protected GameObject ParamFluctuateEffectPrefab = null;				// バフデバフ発動時のエフェクトプレハブ.
	[SerializeField]
	protected GameObject EnemyPositionIconPrefab = null;				// 敵の位置表示アイコンプレハブ.
	[SerializeField]
	protected GameObject PlayerPositionIconPrefab = null;				// プレイヤーの位置表示アイコンプレハブ.
	[SerializeField]
	protected UnityEngine.Animator PlayerSpecialAttackEffect;               // プレイヤーのスペシャル攻撃時のエフェクト用アニメーター

	[SerializeField]
	protected Transform RestGaugeTransform;					// ゲージのルートTransform

	[SerializeField]
	protected UITexture GroundTexture1;                      // 背景画像
	[SerializeField]
	protected UITexture GroundTexture2;                      // 背景画像
	[SerializeField]
	protected UnityEngine.Animator ScreenEffectAnimator;                 // 画面効果のアニメーター
	[SerializeField]
	protected UnityEngine.Animator WarningEffectAnimator;                // 注意演出のアニメーター
	[SerializeField]
	protected UnityEngine.Animator CameraWiggleAnimator;                // カメラ揺れ演出アニメーター
	[SerializeField]
	protected GameObject CutinRoot = null;                      //スペシャル攻撃時に表示するカットイン画像ルート

	[SerializeField]
	protected GameObject MessageDialogPrefab;               // メッセージのダイアログのプレハブ

	[SerializeField]
	protected RoundNumber RoundNumber;

	[SerializeField]
	protected GameObject InviteFriendDialogPrefab;                 //友達フレンド招待用ダイアログ

	[SerializeField]
	protected UITexture EnemyFaceIcon;                      // エネミーフェイスアイコン

	[SerializeField]
	public GameObject BodyObject;
	[SerializeField]
	protected UIButton MenuButton;				// メニュー開閉ボタン
	[SerializeField]
	public GameObject FxAttributeEffectRoot;
	[SerializeField]
	protected UnityEngine.Animator ItemDropEffectAnimator;  // アイテムドロップ演出用アニメ

	[SerializeField]
	protected UILabel WinConditionsLabel;

	[SerializeField]
	protected Animator ChargeGaugeAnimator;

	[SerializeField]
	protected GameObject BgMask;                     //選択時に背景に黒マスクを表示する処理用
	[SerializeField]
	protected Collider[] Colliders;					// 掴んだ円と、離した時点で触れている円のコライダ. タッチ判定なし時は端末標準の無限に当たる.

	[SerializeField]
	protected Battle.BattleShortageDialog ShortagePrefab; // 行動不能ダイアログのプレハブ.

	//倍速用の追加分
	[SerializeField]
	protected GameObject[] SpeedButton;

	// ダメージポップアップ位置
	[SerializeField]
	public GameObject[] DamagePopRoot;
	//カメラ切替用の追加分
	[SerializeField]
	protected GameObject[] BattleScaneCameras;

	[SerializeField]
	public GameObject BadStatusPrefab;

	#endregion

	#region variable

	/// <summary>
	/// Drop animation trigger names, four entries; any index used with this array must lie in 0 to
	/// 3, since anything else throws IndexOutOfRangeException.
	/// </summary>
	protected string[] mItemDropAnimatorTrigger = new string[] { "DropN", "DropR", "DropSR", "DropSSR" };
	/// <summary>
	/// Aura trigger names, five entries, one per element named in the trigger; a valid index is 0
	/// to 4.
	/// </summary>
	protected string[] mEnemyAttributeEffectTrigger = new string[] { "FxEnemyAuraFire", "FxEnemyAuraWater", "FxEnemyAuraLeaf", "FxEnemyAuraLight", "FxEnemyAuraDark" };
	/// <summary>
	/// Collects UniRx subscriptions so they can all be released with a single Dispose call instead
	/// of one by one.
	/// </summary>
	protected UniRx.CompositeDisposable mEventResources = new UniRx.CompositeDisposable();

	// プレイヤーのスペシャルスキル用動作デリゲート配列
	protected System.Action<PlayerStatus>[] mPlayerSpecialSkillDelegateList;
	/// <summary>
	/// Static, so every caller shares one scene reference; it is read through Instance and stays
	/// null until assigned.
	/// </summary>
	protected static BattleMainScene mInstance;
	/// <summary>
	/// The context handed to the scene; the public Context property returns mContextResult, not
	/// this field.
	/// </summary>
	protected BattleMainSceneContext mContext = null;
	protected BattleMainSceneContext.ContextResult mContextResult = null;
	protected UIPanel mUIRootPanel = null;
	protected Header mCommonHeader = null;
	protected Footer mCommonFooter = null;
	protected Battle.UnisonCutin mUnionCutin;
	protected Battle.Main.MenuScreen mMenuScreen = null;
	protected Battle.Main.ContinueScreen mContinueScreen = null;
	protected Battle.Main.ExpResultScreen mQuestResultScreen = null;
	protected Battle.Main.RewardResultScreen mQuestRewardScreen = null;
	protected Battle.Main.BattleRewardScreen mBattleRewardScreen = null;
	protected Battle.Main.TutorialPlayer mTutorialPlayer = null;
	protected Battle.Main.BattleResult mResult = null;				// 勝利時のリザルト演出
	protected System.Action mOnClose = null;
	protected bool mChangeSceneDone = false;
	protected bool mIsTutorialLock = false;
	public BattleMainScene()
	{
	}
	/// <summary>
	/// Six field positions, 0 through 5, typed short like the keys and values of
	/// mShufflePositionList.
	/// </summary>
	public static readonly short[] PLACE_LIST = { 0, 1, 2, 3, 4, 5 };

	public static BattleMainScene Instance
	{
		get
		{
			return mInstance;
		}
	}
	/// <summary>
	/// Exposes the result object (mContextResult) rather than the input context, so callers reading
	/// Context see battle results.
	/// </summary>
	public BattleMainSceneContext.ContextResult Context
	{
		get
		{
			return this.mContextResult;
		}
	}
	public bool IsBlockUI
	{
		get { return this.mIsBlockUI; }
		set { this.mIsBlockUI = value; }
	}

	public Battle.Main.SaveInfos SaveInfos { get { return this.mSaveInfos; } }
	public bool IsJumpingEnemy { get { return this.mIsJumpingEnemy; } set { this.mIsJumpingEnemy = value; } }
	public BattleMainScene.GameState GameStatus { get { return this.mGameState; } set { this.mGameState = value; } }
	/// <summary>
	/// Boss-death slow motion overrides the chosen speed: with mTimeScale at 2, this returns 0.1
	/// while mIsBossDeadSlow is true and returns 2 again once it is cleared.
	/// </summary>
	public float TimeScale { get { return mIsBossDeadSlow ? 0.1f : mTimeScale; } }


	protected System.Action mOnSpecialSkillDelegate;			// スペシャルスキル使用時に通知するデリゲート
	protected System.Action mOnEnemyMove;                     // 敵が移動完了した時に通知するデリゲート
	protected System.Action mOnAttack;                        // 攻撃があった時に通知するデリゲート

	protected bool mIsLockDialog = false;

	protected BattleMainScene.RunSpeed mSpeed;
	protected float mTimeScale;
	protected bool mIsDraggingCharacter = false;
	protected int mDraggingCharacterId = 0;
	protected int mDraggingHitCircleId = 0;
	protected Battle.Main.SaveInfos mSaveInfos = null;
	/// <summary>
	/// Backing field for IsBlockUI, which reads and writes it with no side effect.
	/// </summary>
	protected bool mIsBlockUI = false;
	protected Battle.Main.SummonRankButton mSummonRankButton;
	protected Battle.Main.FieldEffectInfoDisplay mFieldEffectInfoDisplay = null;
	protected Battle.Main.SupportButton mSupporterButton;
	protected Battle.Main.Circle mCircleObject;

	protected float mAnimStartTime;

	protected UICamera mCommonCamera;
	/// <summary>
	/// Backing field for MaskUI; writing it directly skips UpdateUiMask, so changes should go
	/// through the property.
	/// </summary>
	protected uint mMaskUI = 0;
	protected bool mIsViewContinueDialog = false;
	protected string mWarningAnimationTrigger;
	protected string mFluctuateEffectTrigger;

	protected GameObject mEnemyStandingPositionObject;
	protected UnityEngine.Animator mGroundAnimator;
	protected Battle.Main.Ground mGround = null;

	protected bool mIsDrawEffect = false;
	protected Battle.DamagePopupManager mDamagePopupManager;
	protected Battle.DamageEffectManager mDamageEffectManager;
	protected Battle.ParamFluctuateEffectManager mParamFluctuateEffectManager;

	// ゲームの状態
	protected BattleMainScene.GameState mGameState;
	protected int mSkillChainTargetEnemyIndex = 0;         // スキルチェイン攻撃対象の敵のインデックス

	/// <summary>
	/// Total stage length; WayLength returns it as is and RestDistance subtracts the current
	/// position from it.
	/// </summary>
	protected float mStageWayLength;

	// アイテム使用状態
	protected bool mIsUsingItemTablet = false;         // 魔法の水を使用しているか
	protected bool mIsUsingItemProtection = false;     // ストーンガードを使用しているか

	protected float mTabletStatusUpValue;				// 魔法の水使用時のステータス倍率.

	protected bool mIsWin = false;

	/// <summary>
	/// Starts as an empty list rather than null, so callers can iterate it before any panel is
	/// added.
	/// </summary>
	protected System.Collections.Generic.List<Battle.Main.CharacterInfoPanel> mCharacterInfoPanelList = new System.Collections.Generic.List<Battle.Main.CharacterInfoPanel>();

	protected string mMainBgmId = null;
	protected int mEnemyDropItemRank = 0;
	/// <summary>
	/// Read by TimeScale; while true, the scene reports a fixed 0.1 instead of mTimeScale.
	/// </summary>
	protected bool mIsBossDeadSlow = false;

	//================================================
	// フィールド情報
	//================================================
	public Battle.Main.PlayerStatus[] mFieldInfo;

	// プレイヤーステータス一覧
	public System.Collections.Generic.List<Battle.Main.PlayerStatus> mPlayerStatusList;

	// エネミーステータス一覧
	public System.Collections.Generic.List<Battle.Main.EnemyStatus> mEnemyStatusList;

	protected bool mIsJumpingEnemy;			// 敵へ移動処理を行っているとき

	//================================================
	// プレイヤースペシャルスキル
	//================================================
	protected int mSpecialSkillCutinId;			// スペシャル発動時に表示するカットイン
	protected bool mIsExecShuffle = false;     // シャッフル実行中フラグ
	protected bool mIsShuffling = false;       // シャッフル中フラグ
	protected bool mIsMovingReverse = false;       // 逆移動中フラグ
	protected bool mIsExecResetMovePoint = false;       // 移動ポイントリセット実行中フラグ
	protected int mSpecialSkillSetId;			// スペシャル発動時のセットID
	protected bool mIsRotating = false;            // 回転中フラグ
	protected bool mIsMoveGaugeWarning = false;            // Ar追加：gaugeの緑-赤表示
	protected int mCharacterLowestDistance;            // Ar追加：キャラの距離表示１

	protected bool mIsExecSpecialSkillAttack = false;      // スペシャル攻撃を行うかのチェック攻撃してよければtrue
	protected bool mIsSpecialSkillAttacking = false;   // スペシャル攻撃中フラグ

	protected bool mIsDrawSpecialSkillCutin = false;           // スペシャルスキルカットイン表示中フラグ

	protected float mMoveAttackTimer = 0;		// 移動攻撃のインターバルタイマー
	protected int mMovePointDecreaseValue = 0;
	protected bool mIsExecSupporterSkill = false;      // サポーター攻撃を行うかのチェック攻撃してよければtrue
	protected bool mIsSupporterSkillInvoking = false;	// サポーター実行中
	protected bool mIsBlockSpecialSkillEffect = false;

	/// リバース直後でスクロールを行わないか.
	protected bool mReverseScrollSkip = false;

	//================================================
	// スキルチェイン用の変数
	//================================================
	protected bool mIsExecSkillChain = false;      // スキルチェインを行うかのチェック
	protected bool mIsSkillChainAttacking = false;     // スキルチェイン攻撃中フラグ
	protected bool mIsChainAttackCertainty = false;        // スキル確定チャンスフラグ

	protected bool mIsUnisonPointFastMode = false;
	protected bool mIsSummonPointFastMode = false;
	protected bool mIsMoveGaugeFastMode = false;		// Ar追加　移動用ゲージをアニメーション飛ばして直接表示させる用

	protected WebAPI.Gen.EndBattle.EndBattleResponse.ResultCompRewardInfo mResultCompRewardInfo = null;

	//それぞれの進行状況や戦闘進行用変数
	protected System.Collections.Generic.List<Battle.Main.PlayerStatus> mFieldPlayers = null;
	/// <summary>
	/// Maps one short position to another; it starts null, so readers must check it before use.
	/// </summary>
	protected System.Collections.Generic.Dictionary<short, short> mShufflePositionList = null;
	protected Battle.Main.PlayerPositionIcon mPlayerPositionIcon;		// プレイヤーの位置表示アイコンの参照.
	protected bool mIsPlayersStateAllWait = false;
	protected bool mIsExecEnemyMove = false;           // 敵の移動を行っているフラグ
	protected Battle.Main.EnemyStatus mFieldEnemy = null;                  // ダンジョン中にランダムで現れる敵1体のデータ
	protected List<UnityEngine.GameObject> mEnemyPositionIcon = new List<UnityEngine.GameObject>();		// 敵の位置表示アイコンの参照(リストの前から順にインスタンス化する).
	protected float mEnemyMoveSpeed = 0;         // 敵のXY移動の速さ
	protected bool mIsEnemyMoveScroll = false;         // 敵が移動時にスクロールしたかのフラグ
	protected int mMovePositionResult = 0;               // 敵の移動位置の抽選結果
	protected bool mIsEnemyStateWait = false;        // 敵の状態が全て待機状態かどうかをチェック
	//================================================
	// 召喚攻撃
	//================================================
	protected Data.Gen.MstBattleBondsLevel[] mMstSummonLevel = null;                          // 召喚Lebel情報　追加
	protected int mNextSummonCost = 0;                  // 次のさせつぐポイント
	protected int mSummonCostUpRate = 0;                // 消費ポイント増加増加率
	protected int mMaxSummonPoints = 0;                 // 召喚ポイント全快値
	protected int mMaxUnisonPoints = 0;                 // ユニゾンポイント全快値		Ar追加

	protected int mUnisonCountUpRate = 0;               // ユニゾン消費ポイント増加率
	protected string mUnisonRankName = null;                // ユニゾンランク名
	protected int mSpecialSkillUnisonUpValue = 0;       // ユニゾン必殺技発動時の加算値

	protected float mSpecialSkillUnisonUpSpeed = 0;     // ユニゾン必殺技発動時の加算速度

	protected int mDecreasedMoveDistance = 0;           // 範囲内攻撃スキルにより減少した移動距離

	protected Battle.LeaderSkill mLeaderSkill;
	protected Battle.LeaderSkill mSupporterSkill;

	/// <summary>
	/// Reads mSaveInfos without a null check, unlike SummonLevel below, so it may only be read once
	/// the save data exists; HarfCostRate has the same rule.
	/// </summary>
	public float HarfCostCount { get { return mSaveInfos.SkillHarfCostCount; } }

	public float HarfCostRate { get { return mSaveInfos.SkillHarfCostRate; } }

	/// <summary>
	/// Returns 0 when no save data is loaded, so UI code can read it before setup.
	/// </summary>
	public int SummonLevel { get { return mSaveInfos != null ? mSaveInfos.SummonLevel : 0; } }
	public int NextSummonCost { get { return mNextSummonCost; } }
	/// <summary>
	/// The getter casts the stored points to int and yields 0 with no save data; the setter writes
	/// straight into mSaveInfos and needs it to be non-null.
	/// </summary>
	public int SummonPoints { get { return mSaveInfos != null ? (int)mSaveInfos.SummonPoints : 0;  } set { mSaveInfos.SummonPoints = value; } }
	public int MaxSummonPoints { get { return mMaxSummonPoints; } }
	public int UnisonPoints { get { return mSaveInfos != null ? (int)mSaveInfos.UnisonPoints : 0; } }
	public int MaxUnisonPoints { get { return mMaxUnisonPoints; } }
	public System.Collections.Generic.List<Battle.Main.PlayerStatus> FieldPlayers { get { return mFieldPlayers; } }
	public System.Collections.Generic.List<Battle.Main.CharacterInfoPanel> CharacterInfoPanelList { get { return mCharacterInfoPanelList; } }
	public Battle.Main.EnemyStatus FieldEnemy { get { return mFieldEnemy; } }
	public Battle.Main.PlayerStatus[] FieldInfo { get { return mFieldInfo; } }
	public System.Collections.Generic.List<Battle.Main.PlayerStatus> PlayerStatusList { get { return mPlayerStatusList; } }
	public System.Collections.Generic.List<Battle.Main.EnemyStatus> EnemyStatusList { get { return mEnemyStatusList; } }
	/// <summary>
	/// The 0 fallback means the first enemy is reported when no save data exists.
	/// </summary>
	public int CurrentEnemyIndex { get { return mSaveInfos != null ? mSaveInfos.CurrentEnemyIndex : 0; } }
	public int EnemyDropItemRank { set { mEnemyDropItemRank = value; } }
	public float WayLength { get { return mStageWayLength; } }
	public Battle.LeaderSkill LeaderSkill { get { return mLeaderSkill; } }
	public float CurrentPosition { get { return mSaveInfos != null ? mSaveInfos.StageCurrentPostion : 0f; } }
	public int CharacterLowestDistance { get { return mCharacterLowestDistance; } }
	/// <summary>
	/// Distance left to the goal: with a way length of 100 and a current position of 30 it returns
	/// 70; with no save data the position counts as 0, giving the full 100.
	/// </summary>
	public float RestDistance { get { return mStageWayLength - (mSaveInfos != null ? mSaveInfos.StageCurrentPostion : 0f); } }
	public bool IsBossDeadSlow { get { return mIsBossDeadSlow; } set { mIsBossDeadSlow = value; } }
	public bool IsExecEnemyMove { get { return mIsExecEnemyMove; } }
	public bool IsExecShuffle { get { return mIsExecShuffle; } }
	public bool IsSupporterSkillInvoking { get { return mIsSupporterSkillInvoking; } set { mIsSupporterSkillInvoking = value; } }
	public int DecreasedMoveDistance { get { return mDecreasedMoveDistance; } }
	public bool IsExecSkillChain { get { return mIsExecSkillChain; } }
	/// <summary>
	/// True while any of five flags is set (pending skill chain, enemy move, shuffle, pending or
	/// running special attack); supporter flags and the running skill chain attack do not count
	/// here.
	/// </summary>
	public bool IsSkipChangeAction
	{
		get
		{
			return this.mIsExecSkillChain || this.mIsExecEnemyMove || this.mIsShuffling || this.mIsExecSpecialSkillAttack || this.mIsSpecialSkillAttacking;
		}
	}
	/// <summary>
	/// Spans both the pending phase (exec flag) and the running phase (attacking flag), so callers
	/// need not check the two separately.
	/// </summary>
	public bool IsSpecialSkillAttackSection
	{
		get
		{
			return this.mIsExecSpecialSkillAttack || this.mIsSpecialSkillAttacking;
		}
	}
	/// <summary>
	/// Blocks player actions during a special attack, supporter skill, skill chain, shuffle or
	/// enemy move, and also when no field enemy exists while the state is ON_GAME.
	/// </summary>
	public bool IsLockAction { get { return this.IsSpecialSkillAttackSection || this.mIsExecSupporterSkill || this.mIsSupporterSkillInvoking || this.mIsExecSkillChain || this.mIsSkillChainAttacking || this.mIsShuffling || this.mIsExecEnemyMove || (this.mFieldEnemy == null && this.mGameState == BattleMainScene.GameState.ON_GAME); } }
	/// <summary>
	/// Same conditions as IsLockAction except mIsShuffling, so a sortie is still allowed while a
	/// shuffle runs.
	/// </summary>
	public bool IsLockSortie { get { return this.IsSpecialSkillAttackSection || this.mIsExecSupporterSkill || this.mIsSupporterSkillInvoking || this.mIsExecSkillChain || this.mIsSkillChainAttacking || this.mIsExecEnemyMove || (this.mFieldEnemy == null && this.mGameState == BattleMainScene.GameState.ON_GAME); } }
	/// <summary>
	/// Narrower than IsLockAction: it ignores shuffle, enemy move and the missing-enemy case, but
	/// also blocks while mIsJumpingEnemy is set.
	/// </summary>
	public bool IsLockUpPoint { get { return this.IsSpecialSkillAttackSection || this.mIsExecSupporterSkill || this.mIsSupporterSkillInvoking || this.mIsExecSkillChain || this.mIsSkillChainAttacking || this.mIsJumpingEnemy; } }

	// チュートリアルロックフラグ
	public bool IsTutorialLock
	{
		get
		{
			return this.mIsTutorialLock;
		}
		set
		{
			this.mIsTutorialLock = value;
		}
	}

	public bool IsMoveGaugeFastMode { set { mIsMoveGaugeFastMode = value; } }			// Ar追加　移動用フラグの高速化セット
	public bool IsShuffling { get { return mIsShuffling; } }
	public bool IsSkillChainAttacking { get { return mIsSkillChainAttacking; } }
	public bool IsChainAttackCertainty { set { mIsChainAttackCertainty = value; } }     // チェインチャンスフラグセット
	
	public bool IsUnisonPointFastMode { set { mIsUnisonPointFastMode = value; } /* 【AR】　高速スキップ設定.*/ }
	public bool IsSummonPointFastMode { set { mIsSummonPointFastMode = value; } /* 【AR】　高速スキップ設定.*/ }

	public bool IsBlockSpecialSkillEffect
	{
		get
		{
			return mIsBlockSpecialSkillEffect;
		}
		set
		{
			mIsBlockSpecialSkillEffect = value;
		}
	}

	public Battle.Main.SummonRankButton SummonRankButton { get { return mSummonRankButton; } }

	/// <summary>
	/// The level count equals the length of mMstSummonLevel, which starts null, so reading this
	/// before that array is assigned throws NullReferenceException.
	/// </summary>
	public int MaxSummonLevel { get { return this.mMstSummonLevel.Length; } }


	public Battle.Main.Ground Ground { get { return this.mGround; } }
	public Battle.Main.Circle Circle { get { return this.mCircleObject; } }

	/// <summary>
	/// Dereferences mPlayerPositionIcon with no null check; the icon must exist before this is
	/// read.
	/// </summary>
	public GameObject PlayerPositionIconObject { get { return this.mPlayerPositionIcon.gameObject; } }
	/// <summary>
	/// Returns null when no enemy icon exists, otherwise the first icon, which is the front enemy
	/// since the list is filled from the front.
	/// </summary>
	public GameObject FrontEnemyPositionIconObject { get { return this.mEnemyPositionIcon.Count == 0 ? null : this.mEnemyPositionIcon[0].gameObject; } }

	public Battle.DamagePopupManager DamagePopupManager { get { return this.mDamagePopupManager; } }
	public Battle.DamageEffectManager DamageEffectManager { get { return this.mDamageEffectManager; } }
	public Battle.ParamFluctuateEffectManager ParamFluctuateEffectManager { get { return this.mParamFluctuateEffectManager; } }

	public string FluctuateEffectTrigger { get { return this.mFluctuateEffectTrigger; } set { this.mFluctuateEffectTrigger = value; } }
	/// <summary>
	/// The setter replaces the whole list, so a reference taken from an earlier get no longer
	/// tracks what the scene uses.
	/// </summary>
	public System.Collections.Generic.List<Battle.Main.BattleObject> FluctuateEffectPlayCharacters { get { return this.mFluctuateEffectPlayCharacters; } set { this.mFluctuateEffectPlayCharacters = value; } }
	protected System.Collections.Generic.List<Battle.Main.BattleObject> mFluctuateEffectPlayCharacters = new System.Collections.Generic.List<Battle.Main.BattleObject>();
	public bool IsDraggingCharacter { get { return mIsDraggingCharacter; } set { this.mIsDraggingCharacter = value; } }
	public int DraggingCharacterId { get { return this.mDraggingCharacterId; } set { this.mDraggingCharacterId = value; } }
	public bool IsUsingItemTablet { get { return this.mIsUsingItemTablet; } }
	public bool IsUsingItemProtection { get { return this.mIsUsingItemProtection; } }
	public float TabletStatusUpValue { get { return this.mTabletStatusUpValue; } }
	public BattleMainScene.RunSpeed Speed { get { return this.mSpeed; } }
	/// <summary>
	/// Reports closed when the menu screen has not been created.
	/// </summary>
	public bool IsMenuOpen { get { return (null == this.mMenuScreen ? false : this.mMenuScreen.IsOpen); } }

	/// <summary>
	/// Like DropGold, DropExp and DropItem below, this reads mSaveInfos directly and needs it to be
	/// set.
	/// </summary>
	public bool IsUsedSupportSkill { get { return this.mSaveInfos.IsUsedSupportSkill; } }

	public int DropGold { get { return mSaveInfos.DropGold; } }
	public int DropExp { get { return mSaveInfos.DropExp; } }
	public int[] DropItem { get { return mSaveInfos.DropItem; } }

	public bool IsMovingReverse { get { return this.mIsMovingReverse; } }

	public bool[] LastAttackVoice { get { return this.mLastAttackVoice; } set { this.mLastAttackVoice = value; } }
	/// <summary>
	/// One flag per slot, five slots; any index must be 0 to 4.
	/// </summary>
	protected bool[] mLastAttackVoice = new bool[5];

	public int DraggingHitCircleId
	{
		get
		{
			return this.mDraggingHitCircleId;
		}
		set
		{
			this.mDraggingHitCircleId = (value);
		}
	}
	public bool IsRotating { get { return mIsRotating; } set { mIsRotating = value; } }

	/// <summary>
	/// Plain auto property: unlike MaskUI, setting it triggers no refresh.
	/// </summary>
	public uint MaskFunction { get; set; }

	public uint MaskUI
	{
		get
		{
			return this.mMaskUI;
		}
		set
		{
			// Stored first, because UpdateUiMask runs next and must see the new value.
			mMaskUI = value;
			UpdateUiMask();
		}
	}

	/// プレイヤー側スキルのチュートリアムプレイヤー.
	public Battle.Main.TutorialPlayer TutorialPlayer
	{
		get
		{
			return mTutorialPlayer;
		}
	}
	/// <summary>
	/// Created by the field initializer, so it exists as soon as the object is constructed, before
	/// any scene setup runs.
	/// </summary>
	protected Battle.StatusEffectManager mStatusEffectManager = new Battle.StatusEffectManager(30);
	public Battle.StatusEffectManager StatusEffectManager { get { return this.mStatusEffectManager; } }
	/// <summary>
	/// These three callbacks start null, so code that invokes them must check for null; assigning
	/// one replaces any previous handler rather than adding to it.
	/// </summary>
	public System.Action OnSpecialSkill { get { return this.mOnSpecialSkillDelegate; } set { this.mOnSpecialSkillDelegate = value; } }
	public System.Action OnEnemyMove { get { return this.mOnEnemyMove; } set { this.mOnEnemyMove = value; } }
	public System.Action OnAttack { get { return this.mOnAttack; } set { this.mOnAttack = value; } }
	#endregion
}
