/*
 * Prepares a battle for the battle scene. It asks the server to start a new battle or to return a
 * suspended one, builds stage, party, supporter and enemy status objects and a save record from
 * the reply, then loads the textures, prefabs and voice clips they need and attaches them. PreLoad
 * drives every step. The Create* builders fill both the status objects and path lists kept in the
 * same order as those objects; LoadAssetBundle queues those paths and SetAssets reads them back by
 * index. The order of the builders matters: stage info comes before the player data update and the
 * players, the supporter comes before the players, and the players set the stage leader skill
 * before the supporter's flag arrays are made. The built objects are shared by reference with a
 * ContextResult that outlives the working fields, and Dispose releases that result.
 */
using Battle;
using Battle.Main;
using Data;
using Data.Gen;
using Data.Player;
using System;
using System.Collections;
using System.Collections.Generic;
using UniLinq;
using UniRx;
using UnityEngine;
using WebAPI;
using WebAPI.Gen;
using static WebAPI.Gen.BeginBattle;

/// <summary>
/// バトルシーンのコンテキスト
/// </summary>
public class BattleMainSceneContext : ISceneContext
{
	/// <summary>
	/// 背景画像パス(バトルフィールド背景を格納する。仮で直指定)
	/// </summary>
	protected const string BG_IMAGE_PATH = "Battle/BackGround/{0}";

	/************************************************************
	 * Result接続用
	 ************************************************************/

	/// <summary>
	/// クエスト情報
	/// </summary>
	protected QuestInfo mQuestInfo;

	/// <summary>
	/// 使用バトルPID
	/// </summary>
	protected int mPartyId;

	/// <summary>
	/// サポーター情報
	/// </summary>
	protected SupporterStatus mSupporterStatus;

	/// <summary>
	/// サポーターPID
	/// </summary>
	protected int mSupporterId;

	/// <summary>
	/// 使用アイテムリスト
	/// </summary>
	protected Dictionary<int, int> mItemIdList;

	/// <summary>
	/// 途中状態情報
	/// </summary>
	protected SaveInfos mSaveInfos;

	/// <summary>
	/// 再攻略フラグ
	/// </summary>
	protected bool mIsRestart;

	/// <summary>
	/// 戦闘開始情報
	/// </summary>
	protected BeginBattleResponse mBeginBattleResult;

	/// <summary>
	/// 戦闘終了情報
	/// </summary>
	protected WebAPI.Gen.EndBattle.EndBattleResponse mEndBattleResult;

	/// <summary>
	/// ステージ情報
	/// </summary>
	protected StageInfo mStageInfo;

	/// <summary>
	/// プレイヤーステータス情報
	/// </summary>
	protected List<PlayerStatus> mPlayerStatusList = new List<PlayerStatus>();

	/// <summary>
	/// 敵ステータス情報
	/// </summary>
	protected List<EnemyStatus> mEnemyStatusList = new List<EnemyStatus>();

	/************************************************************
	 * PreLoad用
	 ************************************************************/

	/// <summary>
	/// 結果情報
	/// </summary>
	protected ContextResult mResult;

	/// <summary>
	/// ステージ背景のパス
	/// </summary>
	protected string mStageBgPath = string.Empty;

	/// <summary>
	/// サポーターのすデフォルメ画像パス
	/// </summary>
	protected string mSupporterSdPath = string.Empty;

	/// <summary>
	/// サポーターのカードイラスト画像
	/// </summary>
	protected string mSupporterCardPath = string.Empty;

	/// <summary>
	/// サポーターのスキルカットインのパス
	/// </summary>
	protected string mSupporterSkillCutinPath = string.Empty;

	/// <summary>
	/// プレイヤーのカードイラストのパス
	/// </summary>
	protected List<string> mCardImgPathList = new List<string>();

	/// <summary>
	/// プレイヤーのスキルカットインの画像のパス
	/// </summary>
	protected List<string> mSkillCutinPathList = new List<string>();

	/// <summary>
	/// プレイヤーの必殺技カットインのパス
	/// </summary>
	protected List<string> mUnisonCutinPathList = new List<string>();

	/// <summary>
	/// プレイヤーのボイスのパス
	/// </summary>
	protected List<string> mPlayerVoicePathList = new List<string>();

	/// <summary>
	/// プレイヤーの足元の画像のパス
	/// </summary>
	protected List<string> mPanelImgPathList = new List<string>();

	/// <summary>
	/// プレイヤーのすでふぉるめキャラのパス
	/// </summary>
	protected List<string> mPlayerSdCharPathList = new List<string>();

	/// <summary>
	/// 敵のすでふぉるめキャラのパス
	/// </summary>
	protected List<string> mEnemySdCharPathList = new List<string>();

	/// <summary>
	/// 敵のアイコンのパス
	/// </summary>
	protected List<string> mEnemyIconPathList = new List<string>();

	/// <summary>
	/// 敵のボイス系
	/// </summary>
	protected List<string> mEnemyVoicePathList = new List<string>();

	/// <summary>
	/// 敵のボイス系(KeyのみでIndex関連付け用)
	/// </summary>
	protected List<string> mEnemyVoiceKey = new List<string>();

	/// <summary>
	/// プレイヤー出撃時のボイスKey
	/// </summary>
	protected List<string> mPlayerSortieVoiceKey = new List<string>();

	/// <summary>
	/// プレイヤー攻撃時ボイス
	/// </summary>
	protected List<string> mPlayerFinishVoiceKey = new List<string>();

	/// <summary>
	/// プレイヤー被死亡ボイス
	/// </summary>
	protected List<string> mPlayerDeathVoiceKey = new List<string>();

	/// <summary>
	/// プレイヤー退却ボイス
	/// </summary>
	protected List<string> mPlayerEscapeVoiceKey = new List<string>();

	/// <summary>
	/// プレイヤー必殺技ボイス
	/// </summary>
	protected List<string> mPlayerUnisonVoiceKey = new List<string>();

	/// <summary>
	/// プレイヤースペシャル攻撃ボイス
	/// </summary>
	protected List<string> mPlayerSpecialSkillVoiceKey = new List<string>();

	/// <summary>
	/// サポーターSP攻撃のパス
	/// </summary>
	protected string mSupporterSpecialSkillVoicePath = string.Empty;
	
	/// <summary>
	/// サポーターSP攻撃Key
	/// </summary>
	protected string mSupporterSpecialSkillVoiceKey = string.Empty;


	/// <summary>
	/// .ctor
	/// </summary>
	/// <param name="questInfo">クエスト情報</param>
	/// <param name="partyId">編成ID</param>
	/// <param name="suppoterId">サポーターID</param>
	/// <param name="itemList">使用アイテムリスト</param>
	public BattleMainSceneContext(QuestInfo questInfo, int partyId, int suppoterId, Dictionary<int, int> itemList)
	{
		// Constructor for a first attempt: the caller's quest, party, supporter and item choices
		// are kept here so that CreateBeginBattleApi can send them to the server.
		this.mQuestInfo = questInfo;
		this.mPartyId = partyId;
		this.mSupporterId = suppoterId;
		this.mItemIdList = itemList;
		this.mIsRestart = false;

		// クエスト開始時点では、セーブデータを初期化する
		var tmp = new SaveInfos();
		// Overwrites any stored save record with an empty SaveInfos, so the LoadData call in
		// PreLoad starts from blank values and not from a previous battle's progress.
		BattleMainScene.SaveData(tmp);
	}

	/// <summary>
	/// .ctor
	/// </summary>
	public BattleMainSceneContext()
	{
		// Restart constructor: nothing else is set here; PreLoad fetches the suspended battle from
		// the server and rebuilds quest, party and supporter from that response and the stored
		// save record.
		this.mIsRestart = true;
	}

	/// <summary>
	/// 結果情報
	/// </summary>
	public ContextResult Result { get { return mResult; } }

	/// <summary>
	/// データロード処理
	/// </summary>
	public IEnumerator PreLoad()
	{
		// The result object is reused if PreLoad runs again on this instance, so the values it
		// already holds stay until they are overwritten.
		var result = mResult = mResult ?? new ContextResult();
		var talkSceneContext = new TalkSceneContext();

		// Stays true unless a restart finds saved progress, shown by a non-zero StartTime; while
		// true, the save record is reset to the battle's starting state further down.
		bool isIntializeSaveInfos = true;

		// The server call and all building run only while no begin-battle response is held. If
		// PreLoad runs again on this same instance, for example after it was handed to the talk
		// scene as the next scene, this block is skipped and only the asset load runs.
		if (null == mBeginBattleResult)
		{
			result.Error = 0;

			// 戦闘開始REQUESTパラメータ作成
			var si = BattleMainScene.LoadData();
			// The save record is loaded before the request so that a restart can rebuild quest
			// details from it; CreateBeginBattleApi chooses between fetching the suspended battle
			// and starting a new one.
			var beginBattle = this.CreateBeginBattleApi();
			yield return beginBattle.Start();

			// 戦闘開始失敗時
			if (null != beginBattle.Exception)
			{
				// Only a WebAPIException carries a server error code; any other exception is
				// treated as a communication failure and is rethrown as it is.
				var ex = beginBattle.Exception as WebAPIException;
				if (null != ex)
				{
					if (ex.ErrorCode == Const.BATTLE_END_OF_EVENT_ERROR)
					{
						// Error 1 (Const.ERROR_END_OF_EVENT) tells the caller the event has ended.
						// Nothing else is built or loaded, and the fields are not cleared.
						result.Error = Const.ERROR_END_OF_EVENT;
						yield break;
					}
					else if (ex.ErrorCode == Const.BATTLE_NO_TMPDATA_ERROR)
					{
						// バトル情報が見つからない場合は、セーブデータを削除して再ロード
						BattleMainScene.DeleteData();
						// The stored save record is deleted before rethrowing, so the stale record
						// is not loaded again on the next attempt.
						throw beginBattle.Exception;
					}
					else
					{
						// 戦闘前エラー
						throw beginBattle.Exception;
					}
				}
				else
				{
					// サーバー通信エラー
					throw beginBattle.Exception;
				}
			}

			// Kept in a field as well as a local: its presence lets a later PreLoad skip the
			// server call, and it is copied into the result. CreateStageInfo must run before
			// UpdatePlayerData, which reads mStageInfo.LoseGradePoint.
			var beginBattleResult = mBeginBattleResult = beginBattle.Result;

			// ステージ情報作成
			var stageInfo = mStageInfo = CreateStageInfo(beginBattleResult.stage_info);

			// プレイヤー情報アップデート
			UpdatePlayerData(beginBattleResult.player_info);

			// 再戦
			if (this.mIsRestart)
			{
				// On restart, the quest's identity comes from the server response, while display
				// and difficulty details come from the save record written by the first attempt in
				// the else branch below. For example, a suspended quest keeps its stored AreaName
				// and ConsumAp but takes quest_id from the response.
				this.mQuestInfo = new QuestInfo
				(
					beginBattleResult.quest_id,
					beginBattleResult.area_manager_id,
					beginBattleResult.area_type,
					si.DefenseStatus,
					si.Difficulty,
					si.ConsumAp,
					si.ChapterNo,
					si.AreaName,
					si.QuestName,
					si.isNagoyaQuest
				);
				// Party and supporter come from the response as well, because the restart
				// constructor received none. A missing supporter_info gives 0, which later skips
				// building a supporter unless 0 equals the tutorial supporter setting.
				this.mPartyId = beginBattleResult.party_info.party_id;
				this.mSupporterId = beginBattleResult.supporter_info != null ? beginBattleResult.supporter_info.player_id : 0;
				si.IsContinue = true;

				// A non-zero StartTime means the earlier attempt had already written its starting
				// state, so that progress is kept and not reset.
				if (si.StartTime != 0.0f)
				{
					isIntializeSaveInfos = false;
				}
			}
			else
			{
				// First attempt: the caller's quest details are copied into the save record so
				// that a later restart can rebuild QuestInfo from it, along with the epilogue path
				// that the tutorial epilogue branch uses.
				si.IsContinue = false;
				var qInfo = this.mQuestInfo;
				si.DefenseStatus = qInfo.DefenseStatus;
				si.Difficulty = qInfo.Difficulty;
				si.ConsumAp = qInfo.ConsumAp;
				si.ChapterNo = qInfo.ChapterNo;
				si.AreaName = qInfo.AreaName;
				si.QuestName = qInfo.QuestName;
				si.isNagoyaQuest = qInfo.IsNagoyaQuest;
				si.PartyId = this.mPartyId;
				si.SupporterId = this.mSupporterId;
				si.EpilogueUrl = beginBattleResult.stage_info.epilogue_scenario_path;

				// 編成情報の更新
				BattleMainScene.SaveData(si);
			}

			// Runs for every first attempt, and for a restart without saved progress, putting the
			// record into the battle's starting state.
			if (isIntializeSaveInfos)
			{
				//召喚レベル
				int summonLevel = 1;

				// Looks for the first SUMMON_LEVEL_SET field effect; its EffectParam becomes the
				// summon level, and later matches are ignored. With none, the level stays 1. For
				// example, effects [other, SUMMON_LEVEL_SET with param 3] give level 3.
				for (int i = 0; i < stageInfo.FieldEffects.Length; i++)
				{
					var fe = stageInfo.FieldEffects[i];

					//召喚レベル以外はスルー
					if (fe.EffectID != (int)BattleMainScene.FieldEffect.SUMMON_LEVEL_SET) { continue; }

					//EffectParamに召喚レベルをもっとる
					summonLevel = fe.EffectParam;
					break;
				}

				//召喚最大量を書き換える
				var mstSummonLevel = MasterData.Get<MstBattleBondsLevel>(summonLevel.ToString());

				//途中状態情報の保存(途中で抜けた際は途中状態から始めない)
				si.PartyId = this.mPartyId;
				// Members are stored in slots 0 to 4 in the order leader, member1 to member4, the
				// same order the party_info fields use.
				si.MemberId[0] = beginBattleResult.party_info.leader_id;
				si.MemberId[1] = beginBattleResult.party_info.member_id1;
				si.MemberId[2] = beginBattleResult.party_info.member_id2;
				si.MemberId[3] = beginBattleResult.party_info.member_id3;
				si.MemberId[4] = beginBattleResult.party_info.member_id4;
				si.SummonLevel = summonLevel;
				// Summon points start at the maximum from the MstBattleBondsLevel row whose key is
				// the summon level written as a string.
				si.SummonPoints = mstSummonLevel.mbbl_max_bonds;
				si.StageCurrentPostion = stageInfo.StartPoint;
				si.CurrentEnemyIndex = 0;
				// Time.time is the number of seconds since the app started; a non-zero value here
				// is what the restart check above reads as saved progress.
				si.StartTime = UnityEngine.Time.time;
				si.MaxDamage = 0;
				si.UseSummonPoints = 0;
				si.SkillChainCount = 0;

				// 初戦の場合は上記で作ったものを流す
				BattleMainScene.SaveData(si);
			}

			// From here on, the working record is the one just loaded and possibly reset; it is
			// exposed through the result below.
			mSaveInfos = si;

			// 使用アイテム情報
			mItemIdList = this.CreateUseItemInfo(beginBattleResult.use_item_info);

			// サポーター情報を作成
			if (this.mSupporterId > 0 ||
			    this.mSupporterId == int.Parse(MasterData.Get<MstSettingParams>("TUTORIAL_SUPPORTER_PID").sp_value))
			{
				// サポーター情報を作成
				var supporterInfo = this.CreateSupporterStatus(beginBattleResult.supporter_info);
				// A supporter is built when the id is positive or equals the tutorial supporter id
				// from MstSettingParams. Because of the short-circuit, int.Parse runs only for an
				// id of zero or below, and it throws if the setting is not a number.
				// CreateSupporterStatus also fills the supporter asset paths.
				this.mSupporterStatus = supporterInfo;

				// サポーターリーダースキル情報
				stageInfo.SupporterSkill = supporterInfo.LeaderSkill;
			}
			// Players are built after the supporter because each player sizes
			// IsAffectedSupporterSkill from the supporter's leader skill. The party leader sets
			// mStageInfo.LeaderSkill, which every player and the supporter flag arrays below read.
			this.mPlayerStatusList = CreatePlayerStatusList(beginBattleResult.party_info);
			// Enemies are built in the order the response gives them, and their path and voice
			// lists grow in that same order.
			this.mEnemyStatusList = CreateEnemyStatusList(beginBattleResult.enemy_info);

			// サポータースキル情報確定
			if (this.mSupporterStatus != null)
			{
				// Must run after CreatePlayerStatusList, which sets the stage leader skill these
				// arrays are sized from. Each array holds one flag per condition or field effect,
				// and all flags start false.
				this.mSupporterStatus.IsAffectedLeaderSkill = new bool[this.mStageInfo.LeaderSkill.Cond.Count()];
				this.mSupporterStatus.IsAffectedSupporterSkill = new bool[this.mSupporterStatus.LeaderSkill.Cond.Count()];
				this.mSupporterStatus.IsAffectedFieldEffect = new bool[this.mStageInfo.FieldEffects.Count()];
			}



			// 結果情報をセットしておく
			result.SaveInfos = mSaveInfos;
			// The result holds references, not copies, so it keeps the built objects alive after
			// PreLoad nulls its fields; assets that SetAssets attaches later also show up through
			// it.
			result.QuestInfo = mQuestInfo;
			result.PartyId = mPartyId;
			result.SupporterStatus = mSupporterStatus;
			result.ItemIdList = mItemIdList;
			result.BeginBattleResult = mBeginBattleResult;
			result.EndBattleResult = mEndBattleResult;
			result.StageInfo = mStageInfo;
			result.PlayerStatusList = mPlayerStatusList;
			result.EnemyStatusList = mEnemyStatusList;

			// プロローグシナリオ
			string prologue = beginBattleResult.stage_info.prologue_scenario_path;
			// The prologue plays in the tutorial prologue state. Once the battle tutorial is
			// passed, it plays when a prologue path exists and the save record does not ask to
			// skip it.
			if (BattleMainScene.IsTutorialPrologueState() || (BattleMainScene.IsPassedBattleTutorial() && !string.IsNullOrEmpty(prologue) && !mSaveInfos.IsSkipPrologue))
			{
				// This same instance is passed as the next scene, together with the data it has
				// built; the working fields are not cleared on this path.
				talkSceneContext.SetNextScene<BattleMainSceneContext>("BattleMainScene", this, false);
				talkSceneContext.ScriptPath = prologue;
				SceneManager.ChangeScene<TalkSceneContext>("TalkScene", talkSceneContext, false);
				// Returns before the asset load and the clearing below, so mBeginBattleResult
				// stays set and a later PreLoad on this instance skips the server call and goes
				// straight to loading assets.
				yield break;
			}
			// エピローグシナリオ
			else if (BattleMainScene.IsTutorialEpilogueState())
			{
				// チュートリアル戦闘時点で再プレイが終了してない可能性がある
				var endBattle = BattleMainScene.CallEndBattle(this.mQuestInfo.QuestId, this.mQuestInfo.AreaManagedId, this.mQuestInfo.AreaType, result).ToLazyTask();
				yield return endBattle.Start();

				if (endBattle.Exception != null)
				{
					// An end-battle failure goes to the scene manager's error handler instead of
					// being thrown, and no scene change follows.
					SceneManager.ErrorHandler(endBattle.Exception);
					yield break;
				}
				BattleMainScene.UpdatePlayerStatus(endBattle.Result);

				// After the epilogue talk scene, the next scene is a new quest scene; the epilogue
				// path comes from the save record written on the first attempt.
				talkSceneContext.SetNextScene<QuestSceneContext>("QuestScene", new QuestSceneContext(), false);
				talkSceneContext.ScriptPath = si.EpilogueUrl;
				SceneManager.ChangeScene<TalkSceneContext>("TalkScene", talkSceneContext, false);
				yield break;
			}
		}

		// Assets load only for a successful response; for any other result code the fields are
		// still cleared and nothing is attached.
		if (mBeginBattleResult.result_code == (int)ResultCode.SUCCESS)
		{
			//BEEN読込追加
			var loader = Observable.FromCoroutine(LoadAssetBundle).ToLazyTask();
			yield return loader.Start();

			// A load failure is rethrown out of PreLoad, which skips the clearing below.
			if (loader.Exception != null) { throw loader.Exception; }
		}

		// Once the assets are attached, the working fields are dropped; the built statuses and
		// stage info stay reachable through mResult.
		mQuestInfo = null;
		mSupporterStatus = null;
		mItemIdList = null;
		mSaveInfos = null;
		mBeginBattleResult = null;
		mEndBattleResult = null;
		mStageInfo = null;
		mPlayerStatusList = null;
		mEnemyStatusList = null;
		mStageBgPath = null;
		mSupporterSdPath = null;
		mSupporterCardPath = null;
		mSupporterSkillCutinPath = null;
		mCardImgPathList = null;
		mSkillCutinPathList = null;
		mUnisonCutinPathList = null;
		mPlayerVoicePathList = null;
		mPanelImgPathList = null;
		mPlayerSdCharPathList = null;
		mEnemySdCharPathList = null;
		mEnemyIconPathList = null;
		mEnemyVoicePathList = null;
		mSupporterSpecialSkillVoicePath = null;
		mSupporterSpecialSkillVoiceKey = null;
		mEnemyVoiceKey = null;
		mPlayerSortieVoiceKey = null;
		mPlayerFinishVoiceKey = null;
		mPlayerDeathVoiceKey = null;
		mPlayerEscapeVoiceKey = null;
		mPlayerUnisonVoiceKey = null;
		mPlayerSpecialSkillVoiceKey = null;
		mSupporterSpecialSkillVoiceKey = null;
		yield break;
	}

	/// <summary>
	/// リソースの破棄
	/// </summary>
	public void Dispose()
	{
		// Only the result is released here; PreLoad handles the working fields.
		if (mResult != null)
		{
			mResult.Dispose();
		}
		mResult = null;
	}

	/// <summary>
	/// 戦闘開始API作成
	/// </summary>
	/// <returns>Apiのインスタンス</returns>
	protected LazyTask<BeginBattleResponse> CreateBeginBattleApi()
	{
		// 再戦の場合
		if (mIsRestart)
		{
			// A restart asks the server for the stored battle, so no quest or party data is sent.
			return BattleMainScene.CallGetTmpBattle().ToLazyTask();
		}
		// 初戦の場合
		else
		{
			var questInfo = mQuestInfo;
			// A first attempt sends the quest, party, supporter and item choices given to the
			// constructor.
			return BattleMainScene.CallBeginBattle(
				questInfo.QuestId,
				questInfo.AreaManagedId,
				questInfo.AreaType,
				questInfo.DefenseStatus,
				this.mPartyId,
				this.mSupporterId,
				this.mItemIdList).ToLazyTask();
		}

	}

	/// <summary>
	/// アセットバンドル(BEEN)ロード
	/// </summary>
	/// <returns>コルーチンIEnumerator</returns>
	protected IEnumerator LoadAssetBundle()
	{
		using (var loader = new AssetLoader())
		{
			// Paths left empty (a member without a voice, no supporter) are not added: the loader
			// keys its cache by path. Each is loaded as the type its status keeps.
			Action<string> add = path => { if (!string.IsNullOrEmpty(path)) { loader.Add<Texture2D>(path); } };
			Action<string> addPrefab = path => { if (!string.IsNullOrEmpty(path)) { loader.Add<GameObject>(path); } };
			Action<string> addVoice = path => { if (!string.IsNullOrEmpty(path)) { loader.Add<AudioClip>(path); } };

			//ステージ背景読込
			add(this.mStageBgPath);
			// プレイヤーパーティ
			for (int i = 0; i < this.mCardImgPathList.Count; ++i)
			{
				// The card, skill cutin, unison cutin and SD lists are appended together once for
				// each built player, so index i names the same member in each of them.
				add(this.mCardImgPathList[i]);
				addPrefab(this.mSkillCutinPathList[i]);
				add(this.mUnisonCutinPathList[i]);
				addPrefab(this.mPlayerSdCharPathList[i]);
				// The voice and panel lists can be shorter than the card list, because the voice
				// list holds only keys that exist. Missing entries are passed as empty strings,
				// which add skips.
				addVoice((i < this.mPlayerVoicePathList.Count) ? this.mPlayerVoicePathList[i] : string.Empty);
				add((i < this.mPanelImgPathList.Count) ? this.mPanelImgPathList[i] : string.Empty);
			}
			// サポーター
			addPrefab(this.mSupporterSkillCutinPath);
			// The supporter paths stay empty when no supporter was built, so these calls add
			// nothing in that case.
			addPrefab(this.mSupporterSdPath);
			add(this.mSupporterCardPath);

			//サポーターのSP攻撃ボイスを追加(存在するなら)
			addVoice(this.mSupporterSpecialSkillVoicePath);
			//プレイヤーSP攻撃ボイスロード
			foreach (var voicePath in this.mPlayerSpecialSkillVoiceKey)
			{
				// Entries are null for skills without a voice key, and addVoice skips them.
				addVoice(voicePath);
			}

			// 敵
			for (int i = 0; i < this.mEnemySdCharPathList.Count; ++i)
			{
				// The enemy SD and icon lists are appended once for each enemy, so they share this
				// loop's index.
				addPrefab(this.mEnemySdCharPathList[i]);
				addVoice((i < this.mEnemyVoicePathList.Count) ? this.mEnemyVoicePathList[i] : string.Empty);
				add(this.mEnemyIconPathList[i]);
			}
			//各ボイスとのロード
			foreach (var path in this.mPlayerSortieVoiceKey) { addVoice(path); }
			foreach (var path in this.mPlayerFinishVoiceKey) { addVoice(path); }
			foreach (var path in this.mPlayerDeathVoiceKey) { addVoice(path); }
			foreach (var path in this.mPlayerEscapeVoiceKey) { addVoice(path); }
			foreach (var path in this.mPlayerUnisonVoiceKey) { addVoice(path); }
			foreach (var path in this.mPlayerSpecialSkillVoiceKey) { addVoice(path); }

			// Load starts the batch. The coroutine then yields once per frame until isDone and
			// rethrows any stored error, so a failure ends it before SetAssets runs.
			loader.Load();
			while (!loader.isDone) { yield return null; }
			if (null != loader.error) { throw loader.error; }

			// The loader is disposed on leaving, so the assets are handed to the statuses now.
			SetAssets(loader);
		}
	}

	/// <summary>
	/// 読み込んだアセットをステータスに渡す
	/// </summary>
	/// <param name="loader">読込済みのローダー</param>
	protected void SetAssets(AssetLoader loader)
	{
		// The path lists were filled in the order of the status lists, so index i of a list
		// belongs to status i. An empty path (no voice) gives null.
		Func<string, Texture2D> get = path => string.IsNullOrEmpty(path) ? null : loader.Get<Texture2D>(path) as Texture2D;
		Func<string, GameObject> getPrefab = path => string.IsNullOrEmpty(path) ? null : loader.Get<GameObject>(path) as GameObject;
		Func<string, AudioClip> getVoice = path => string.IsNullOrEmpty(path) ? null : loader.Get<AudioClip>(path) as AudioClip;

		// The background is looked up by the extension-less path that CreateStageInfo built.
		mStageInfo.BgImage = get(this.mStageBgPath);

		for (int i = 0; i < this.mPlayerStatusList.Count; ++i)
		{
			var player = this.mPlayerStatusList[i];
			player.SDCharPrefab = getPrefab(this.mPlayerSdCharPathList[i]);
			player.SkillCutinPrefab = getPrefab(this.mSkillCutinPathList[i]);
			player.FaceIcon = get(this.mCardImgPathList[i]);
			player.PanelIcon = get(this.mPanelImgPathList[i]);
			player.UnisonCutInImage = get(this.mUnisonCutinPathList[i]);
			// Each voice key list holds one entry per player, null when the card has no such
			// voice, so getVoice returns null for those players.
			player.VoiceSortieClip = getVoice(this.mPlayerSortieVoiceKey[i]);
			player.VoiceFinishClip = getVoice(this.mPlayerFinishVoiceKey[i]);
			player.VoiceDeathClip = getVoice(this.mPlayerDeathVoiceKey[i]);
			player.VoiceEscapeClip = getVoice(this.mPlayerEscapeVoiceKey[i]);
			player.VoiceUnisonClip = getVoice(this.mPlayerUnisonVoiceKey[i]);
			player.VoiceSpecialSkillClip = getVoice(this.mPlayerSpecialSkillVoiceKey[i]);
		}

		if (null != this.mSupporterStatus)
		{
			// Runs only when a supporter was built; CreateSupporterStatus filled its paths.
			this.mSupporterStatus.SDCharPrefab = getPrefab(this.mSupporterSdPath);
			this.mSupporterStatus.SkillCutinPrefab = getPrefab(this.mSupporterSkillCutinPath);
			this.mSupporterStatus.FaceIcon = get(this.mSupporterCardPath);
			this.mSupporterStatus.VoiceSpecialSkillClip = getVoice(this.mSupporterSpecialSkillVoicePath);
		}

		for (int i = 0; i < this.mEnemyStatusList.Count; ++i)
		{
			var enemy = this.mEnemyStatusList[i];
			enemy.SDCharPrefab = getPrefab(this.mEnemySdCharPathList[i]);
			enemy.FaceIcon = get(this.mEnemyIconPathList[i]);
			// VoiceKey receives the full "Voice/"-prefixed path that AddVoiceKey built, or null
			// when the enemy has no voice.
			enemy.VoiceKey = this.mEnemyVoiceKey[i];
			enemy.VoiceClip = getVoice(this.mEnemyVoiceKey[i]);
		}
	}


	/// <summary>
	/// プレイヤー情報アップデート
	/// </summary>
	/// <param name="info">更新情報</param>
	protected void UpdatePlayerData(BeginBattleResponse.PlayerInfo info)
	{
		// プレイヤーデータアップデート
		PlayerData.Status.AP = info.ap;
		PlayerData.Status.RecoveryTime = info.recovery_time;
		// AP and recovery time are replaced by the server's values, while GradePoint is adjusted
		// by the stage's LoseGradePoint. For example, GradePoint 10 with a LoseGradePoint of -15
		// gives -5, which the next line raises to 0.
		PlayerData.Status.GradePoint += this.mStageInfo.LoseGradePoint;
		// マイナスの場合補正
		if (PlayerData.Status.GradePoint < 0) { PlayerData.Status.GradePoint = 0; }
		PlayerData.Status.Grade = info.grade_id;

		// NEW情報は消しておく
		foreach (var x in PlayerData.Card) { x.Value.NewFlag = false; }
	}

	/// <summary>
	/// ステージ情報を作成する
	/// </summary>
	/// <param name="info">情報</param>
	/// <returns>生成したインスタンス</returns>
	protected StageInfo CreateStageInfo(BeginBattleResponse.StageInfo info)
	{
		var result = new StageInfo();
		// Builds "Battle/BackGround/{name}" and cuts it at the first dot to drop the extension.
		// For example, bg_forest.png gives Battle/BackGround/bg_forest; a name with no dot is kept
		// whole.
		mStageBgPath = string.Format(BG_IMAGE_PATH, info.battle_background_img);
		int index = mStageBgPath.IndexOf(".");
		if (index != -1) { mStageBgPath = mStageBgPath.Substring(0, index); }

		result.StageName = info.name;
		result.Way = info.way;
		result.StartPoint = info.start_point;
		// Any non-zero boss_flag marks a boss stage.
		result.IsBossStage = info.boss_flag == 0 ? false : true;
		result.LoseGradePoint = info.lose_grade_point;
		result.LoseRankingPoint = info.lose_ranking_point;
		// With no field_effect block, the stage gets an empty array, so flag arrays can be sized
		// from its length without a null check; null entries in effect_list are dropped.
		if (info.field_effect == null)
		{
			result.FieldEffects = new FieldEffect[0];
		}
		else
		{
			result.FieldEffects = info.field_effect.effect_list.Where(x => x.Value != null).Select(x => FieldEffect.MakeFrom(x.Value)).ToArray();
		}

		return result;
	}

	/// <summary>
	/// サポーター情報を作成する
	/// </summary>
	/// <param name="info">情報</param>
	/// <returns>生成したインスタンス</returns>
	protected SupporterStatus CreateSupporterStatus(BeginBattleResponse.SupporterInfo info)
	{
		// サポーターのステータス情報を作成
		var supporterStatus = new SupporterStatus();
		// サポーターデータから情報を作る
		if (info != null)
		{
			// These fields are filled only when supporter_info is present. With null info, a
			// status with default fields is returned and the supporter asset paths stay empty.
			supporterStatus.CardExp = info.card_exp;
			supporterStatus.CardId = info.leader_card_id.ToString();
			supporterStatus.CardLevel = info.card_level;
			supporterStatus.CardSpecialSkillLevel = info.card_special_skill_level;
			supporterStatus.Grade = info.player_grade;
			supporterStatus.IsFriend = info.friend_flag == 0 ? false : true;
			supporterStatus.LastLoginDate = info.last_login_date;
			supporterStatus.Level = info.player_level;
			supporterStatus.Name = info.player_name;
			supporterStatus.PlayerId = info.player_id;
			supporterStatus.Point = info.point;

			// この時点での表示用カード情報
			var supporterCard = new Card();
			// A temporary Card is built from the supporter's card id and levels only so that its
			// GetAttack, GetDefense and GetRecover can work out stats; it is not stored.
			supporterCard.CardId = info.leader_card_id.ToString();
			supporterCard.Level = info.card_level;
			supporterCard.SkillLevel = info.card_special_skill_level;

			// カードマスタ情報
			var cardMaster = MasterData.Get<MstCardInfo>(supporterCard.CardId);
			this.mSupporterSdPath = cardMaster.GetSDCharPath();
			this.mSupporterCardPath = cardMaster.GetIconPath();
			this.mSupporterSkillCutinPath = cardMaster.GetSkillCutinPath();

			supporterStatus.IsPlayer = true;
			supporterStatus.Id = info.player_id;
			supporterStatus.Name = info.player_name;
			supporterStatus.Level = info.player_level;
			// Race, MaxHp, Agility, MaxVitality and Unison are set to -1 for the supporter, while
			// strength is fixed at 5 and SkillCost uses the level-5 sortie cost to match it.
			supporterStatus.Race = -1;
			// Subtracting 1 turns the master's 1-based attribute id into a 0-based value, as is
			// done for the other master ids in this file.
			supporterStatus.Attribute = (int)cardMaster.mci_attribute_id - 1;
			supporterStatus.Attack = supporterCard.GetAttack();
			supporterStatus.Defence = supporterCard.GetDefense();
			supporterStatus.Recover = supporterCard.GetRecover();
			supporterStatus.StrengthLevel = 5;
			supporterStatus.MaxHp = -1.0f;
			supporterStatus.Agility = -1.0f;
			supporterStatus.MaxVitality = -1;
			supporterStatus.Unison = -1;
			supporterStatus.SkillCost = (int)cardMaster.mci_sortiecost_lv5;

			// スペシャルスキル情報
			var skills = new int[]
				{
					(int)cardMaster.mci_specialskill1_id, (int)cardMaster.mci_specialskill2_id, (int)cardMaster.mci_specialskill3_id, (int)cardMaster.mci_specialskill4_id,
				}.Where(id => 0 != id).ToArray();

			// スペシャルスキル習得可能と仮定しておく
			var skillId = skills[supporterCard.SkillLevel - 1];
			// The skill is picked from the card's non-zero special skill ids by skill level,
			// counting from 1. For example, ids {101, 0, 103, 0} filter to {101, 103}, and skill
			// level 2 picks 103; a level above the number of ids throws an index exception.
			var skillMaster = MasterData.Get<MstSpecialSkill>(skillId.ToString());

			var specialSkillInfo = new SpecialSkill();
			specialSkillInfo.Name = skillMaster.mss_name;
			specialSkillInfo.AttributeId = (int)skillMaster.mss_skill_attributeid - 1;
			specialSkillInfo.Level = supporterCard.SkillLevel;
			specialSkillInfo.EffectType = (int)skillMaster.mss_effect1 - 1;
			specialSkillInfo.EffectValue = skillMaster.mss_effect1_param;
			// Master values are scaled: effect2 is divided by 1000, so 2500 gives 2.5, and
			// effect3_param is divided by 100, so 80 gives 0.8.
			specialSkillInfo.EffectTime = skillMaster.mss_effect2 / 1000.0f;
			specialSkillInfo.AllowOverlap = skillMaster.mss_effect2_param;
			specialSkillInfo.EffectTarget = (int)skillMaster.mss_effect3;
			specialSkillInfo.HitRate = skillMaster.mss_effect3_param / 100.0f;
			supporterStatus.MotionSpecialAttack = specialSkillInfo.MotionKey = skillMaster.mss_motion_key;
			supporterStatus.SpecialSkill = specialSkillInfo;
			// A voice key that is empty or "0" means there is no voice, and both supporter voice
			// fields become null, which the loader and SetAssets skip. Otherwise both hold
			// "Voice/" plus the key.
			var srspk = skillMaster.mss_voice_key;
			//ボイスの有無で処理変更
			mSupporterSpecialSkillVoicePath = this.mSupporterSpecialSkillVoiceKey = (!string.IsNullOrEmpty(srspk) && srspk != "0") ? "Voice/" + srspk : null;

			// モーション
			var motionMaster = MasterData.Get<MstCardMotion>(cardMaster.mci_motion_id.ToString());

			supporterStatus.MotionWait = motionMaster.mcm_wait_motion_key;
			supporterStatus.MotionAttack = motionMaster.mcm_attack_motion_key;

			// サポーターのリーダースキル情報を作成
			var leaderSkillMaster = MasterData.Get<MstLeaderSkill>(cardMaster.mci_leaderskill_id.ToString());
			var leaderSkillInfo = new LeaderSkill();
			leaderSkillInfo.Name = leaderSkillMaster.mls_name;
			leaderSkillInfo.Text = leaderSkillMaster.mls_text;
			leaderSkillInfo.AttributeId = (int)leaderSkillMaster.mls_skill_attributeid - 1;
			// Leader skill effects are 1-based in the master. After subtracting 1, unused slots
			// holding 0 become -1 and are dropped, and params and conditions keep only as many
			// leading entries as remain. For example, effects {3, 5, 0} give Effect {2, 4}, and
			// params {150, 50, 0} give EffectParam {1.5, 0.5}.
			leaderSkillInfo.Effect = new int[] { (int)leaderSkillMaster.mls_effect1 - 1, (int)leaderSkillMaster.mls_effect2 - 1, (int)leaderSkillMaster.mls_effect3 - 1, }.Where(e => e >= 0).ToArray();
			var leaderSkillEffectCount = leaderSkillInfo.Effect.Length;
			leaderSkillInfo.EffectParam = new float[] { leaderSkillMaster.mls_effect1_param / 100.0f, leaderSkillMaster.mls_effect2_param / 100.0f, leaderSkillMaster.mls_effect3_param / 100.0f, }.Take(leaderSkillEffectCount).ToArray();
			leaderSkillInfo.Cond = new int[] { (int)leaderSkillMaster.mls_cond1 - 1, (int)leaderSkillMaster.mls_cond2 - 1, (int)leaderSkillMaster.mls_cond3 - 1, }.Take(leaderSkillEffectCount).ToArray();
			leaderSkillInfo.CondParam = new float[] { leaderSkillMaster.mls_cond1_param / 100.0f, leaderSkillMaster.mls_cond2_param / 100.0f, leaderSkillMaster.mls_cond3_param / 100.0f, }.Take(leaderSkillEffectCount).ToArray();
			supporterStatus.LeaderSkill = leaderSkillInfo;
		}

		return supporterStatus;
	}

	/// <summary>
	/// 味方ステータスを作成する
	/// </summary>
	/// <param name="info">情報</param>
	/// <returns>生成したインスタンス</returns>
	protected List<PlayerStatus> CreatePlayerStatusList(BeginBattleResponse.PartyInfo info)
	{
		// Builds one status for each non-null entry of GetMembers and skips null entries, so the
		// statuses and every per-player path list stay in the same order as each other.
		var resultList = new List<PlayerStatus>();

		// パーティの総数回回す
		var party = new Party();
		party.Leader = info.leader_id;
		party.Member1 = info.member_id1;
		party.Member2 = info.member_id2;
		party.Member3 = info.member_id3;
		party.Member4 = info.member_id4;
		var players = party.GetMembers();
		var totalLength = players.Count;
		int listId = 0;
		int skillEffectCount = 0;

		for (int i = 0; i < totalLength; ++i)
		{
			// パーティの有無カウント
			if (players[i] == null) { continue; }
			if (players[i] != null)
			{
				var result = new PlayerStatus();

				// Card情報の作成
				var cardInfo = players[i];

				// カードマスタ情報
				var cardMaster = MasterData.Get<MstCardInfo>(cardInfo.CardId);
				// カードソース
				var cardSource = cardInfo.GetMaster();

				// モーション情報
				var motionMaster = MasterData.Get<MstCardMotion>(cardMaster.mci_motion_id.ToString());

				// ボイス情報
				var voiceMaster = cardMaster.mci_voice_id == 0 ? null : MasterData.Get<MstCardVoice>(cardMaster.mci_voice_id.ToString());

				result.IsPlayer = true;
				// Id is the index in GetMembers, counting null entries, while ListId counts only
				// built statuses. With entry 1 null, entry 2 gets Id 2 and ListId 1.
				result.Id = i;
				result.CardId = cardInfo.CardId;
				result.Name = cardMaster.mci_name;
				result.Level = cardInfo.Level;
				result.Race = (int)cardMaster.mci_race - 1;
				result.Attribute = (int)cardMaster.mci_attribute_id - 1;
				result.Type = (int)cardMaster.mci_battle_type_id - 1;// + 1 = マイナス1は最初が0起算になっていないから
				// Agility is divided by 1000 and Recover is multiplied by Battle.Const.HEAL_POINT;
				// the int cast on MaxHp drops any fractional part.
				result.Agility = cardSource.mcs_agility / 1000.0f;
				result.MaxVitality = (int)cardSource.mcs_vitality;
				// Six position values in the order behind2, side2, flont2, flont1, side1, behind1,
				// the same order in which enemy attack directions use indices 0 to 5.
				result.MatchPosition = new int[]
				{
					(int)cardMaster.mci_best_place_behind2,
					(int)cardMaster.mci_best_place_side2,
					(int)cardMaster.mci_best_place_flont2,
					(int)cardMaster.mci_best_place_flont1,
					(int)cardMaster.mci_best_place_side1,
					(int)cardMaster.mci_best_place_behind1,
				};
				result.NormalResist = (int)cardSource.mcs_normal_resist;
				result.MatchResist = (int)cardSource.mcs_fit_resist;
				result.Attack = cardInfo.GetAttack();
				result.Defence = cardInfo.GetDefense();
				result.Recover = cardInfo.GetRecover() * Battle.Const.HEAL_POINT;
				result.MaxHp = (float)(int)cardInfo.GetHitpoint();
				result.Unison = (int)cardInfo.GetUnison();
				result.MotionSortie = motionMaster.mcm_sortie_motion_key;
				result.MotionWait = motionMaster.mcm_wait_motion_key;
				result.MotionAttack = motionMaster.mcm_attack_motion_key;
				result.MotionUnisonAttack = motionMaster.mcm_unison_attack_motion_key;
				result.MotionStun = motionMaster.mcm_down_motion_key;
				result.MotionDie = motionMaster.mcm_death_motion_key;
				// Each voice key list gets exactly one entry per player, null when the card has no
				// voice master or lacks that key, so index i stays aligned; mPlayerVoicePathList
				// receives only the paths that exist.
				this.AddVoiceKey(this.mPlayerSortieVoiceKey, this.mPlayerVoicePathList, voiceMaster != null ? voiceMaster.mcv_sortie_motion_key : null);
				this.AddVoiceKey(this.mPlayerFinishVoiceKey, this.mPlayerVoicePathList, voiceMaster != null ? voiceMaster.mcv_finish_key : null);
				this.AddVoiceKey(this.mPlayerDeathVoiceKey, this.mPlayerVoicePathList, voiceMaster != null ? voiceMaster.mcv_death_key : null);
				this.AddVoiceKey(this.mPlayerEscapeVoiceKey, this.mPlayerVoicePathList, voiceMaster != null ? voiceMaster.mcv_escape_key : null);
				this.AddVoiceKey(this.mPlayerUnisonVoiceKey, this.mPlayerVoicePathList, voiceMaster != null ? voiceMaster.mcv_unison_attack_key : null);

				result.SortieCost = (int)cardMaster.mci_sortiecost_lv0;
				// Six entries: the costs for levels 1 to 5, with the level-5 cost repeated as the
				// last.
				result.StrengtheningCostList = new int[]
				{
					(int)cardMaster.mci_sortiecost_lv1,
					(int)cardMaster.mci_sortiecost_lv2,
					(int)cardMaster.mci_sortiecost_lv3,
					(int)cardMaster.mci_sortiecost_lv4,
					(int)cardMaster.mci_sortiecost_lv5,
					(int)cardMaster.mci_sortiecost_lv5
				};

				// スペシャルスキル情報
				var skills = new int[]
					{
						(int)cardMaster.mci_specialskill1_id,
						(int)cardMaster.mci_specialskill2_id,
						(int)cardMaster.mci_specialskill3_id,
						(int)cardMaster.mci_specialskill4_id
					}.Where(id => 0 != id).ToArray();

				// キャラが習得しているスペシャルスキルを完全取得仮定
				var skillId = skills[cardInfo.SkillLevel - 1];
				// Same choice as for the supporter: the skill level picks, counting from 1, among
				// the card's non-zero special skill ids.
				var skillMaster = MasterData.Get<MstSpecialSkill>(skillId.ToString());

				var specialSkillInfo = new SpecialSkill();
				specialSkillInfo.Name = skillMaster.mss_name;
				specialSkillInfo.AttributeId = (int)skillMaster.mss_skill_attributeid - 1;
				specialSkillInfo.Level = cardInfo.SkillLevel;
				specialSkillInfo.EffectType = (int)skillMaster.mss_effect1 - 1;
				specialSkillInfo.EffectValue = skillMaster.mss_effect1_param;
				specialSkillInfo.EffectTime = skillMaster.mss_effect2 / 1000.0f;
				specialSkillInfo.AllowOverlap = skillMaster.mss_effect2_param;
				specialSkillInfo.EffectTarget = (int)skillMaster.mss_effect3;
				specialSkillInfo.HitRate = skillMaster.mss_effect3_param / 100.0f;
				result.MotionSpecialAttack = specialSkillInfo.MotionKey = skillMaster.mss_motion_key;
				result.SpecialSkill = specialSkillInfo;

				// An empty voice key becomes null here, and AddVoiceKey also treats "0" as no
				// voice.
				this.AddVoiceKey(this.mPlayerSpecialSkillVoiceKey, this.mPlayerVoicePathList, (!string.IsNullOrEmpty(skillMaster.mss_voice_key) ? skillMaster.mss_voice_key : null));

				// パーティリーダーの場合はリーダースキルを作成する
				if (i == 0)
				{
					// Only index 0 defines the stage leader skill; the entries after it size
					// IsAffectedLeaderSkill from it.
					var leaderSkillMaster = MasterData.Get<MstLeaderSkill>(cardMaster.mci_leaderskill_id.ToString());
					var leaderSkillInfo = new LeaderSkill();
					leaderSkillInfo.Name = leaderSkillMaster.mls_name;
					leaderSkillInfo.Text = leaderSkillMaster.mls_text;
					leaderSkillInfo.AttributeId = (int)leaderSkillMaster.mls_skill_attributeid - 1;
					leaderSkillInfo.Effect = new int[] { (int)leaderSkillMaster.mls_effect1 - 1, (int)leaderSkillMaster.mls_effect2 - 1, (int)leaderSkillMaster.mls_effect3 - 1, }.Where(e => e >= 0).ToArray();
					skillEffectCount = leaderSkillInfo.Effect.Length;
					leaderSkillInfo.EffectParam = new float[] { leaderSkillMaster.mls_effect1_param / 100.0f, leaderSkillMaster.mls_effect2_param / 100.0f, leaderSkillMaster.mls_effect3_param / 100.0f, }.Take(skillEffectCount).ToArray();
					leaderSkillInfo.Cond = new int[] { (int)leaderSkillMaster.mls_cond1 - 1, (int)leaderSkillMaster.mls_cond2 - 1, (int)leaderSkillMaster.mls_cond3 - 1, }.Take(skillEffectCount).ToArray();
					leaderSkillInfo.CondParam = new float[] { leaderSkillMaster.mls_cond1_param / 100.0f, leaderSkillMaster.mls_cond2_param / 100.0f, leaderSkillMaster.mls_cond3_param / 100.0f, }.Take(skillEffectCount).ToArray();
					mStageInfo.LeaderSkill = leaderSkillInfo;
				}

				result.IsAffectedLeaderSkill = new bool[this.mStageInfo.LeaderSkill.Cond.Count()];

				// Players get supporter flags only when a supporter was built before this call.
				if (this.mSupporterStatus != null)
				{
					result.IsAffectedSupporterSkill = new bool[this.mSupporterStatus.LeaderSkill.Cond.Count()];
				}


				result.IsAffectedFieldEffect = new bool[this.mStageInfo.FieldEffects.Count()];
				result.ListId = listId;
				// Paths are appended only for built players, in the same order as resultList.
				this.mCardImgPathList.Add(cardMaster.GetIconPath());
				this.mSkillCutinPathList.Add(cardMaster.GetSkillCutinPath());
				this.mUnisonCutinPathList.Add(cardMaster.GetUnisonCutinPath());
				this.mPanelImgPathList.Add(cardMaster.GetBattlePanelImagePath());
				this.mPlayerSdCharPathList.Add(cardMaster.GetSDCharPath());
				resultList.Add(result);
				++listId;
			}
		}
		return resultList;
	}

	/// <summary>
	/// 敵ステータス配列を作成する
	/// </summary>
	/// <param name="info">情報</param>
	/// <returns>生成したインスタンス</returns>
	protected List<EnemyStatus> CreateEnemyStatusList(GenAPI<BeginBattleResponse>.HashResponse<BeginBattleResponse.EnemyInfo> info)
	{
		var resultList = new List<EnemyStatus>();
		foreach (var x in info)
		{
			// Enemies follow the response's enumeration order, and every per-enemy list is
			// appended in that same order.
			var source = x.Value;
			var result = new EnemyStatus();
			result.IsPlayer = false;
			result.Id = source.enemy_id;
			result.Name = source.name;
			result.MovePointUpSpeed = source.level;
			// Race and attribute are turned from 1-based into 0-based values.
			result.Race = source.race - 1;
			result.Attribute = source.attribute - 1;
			result.Attack = source.attack;
			result.Defence = source.defense;
			result.Recover = source.recover;
			result.MaxHp = source.hitpoint;
			result.Agility = source.agility / 1000.0f;
			result.MaxVitality = source.vitality;
			result.DropItemRank = source.drop_item_rank;
			result.DropGold = source.drop_gold;
			result.DropExp = source.drop_card_exp;
			result.SortieWaitTime = source.sortie_wait_time;
			result.CurrentPosition = 0;
			result.MotionSortie = source.sortie_motion_key;
			result.MotionWait = source.wait_motion_key;
			result.MotionStun = source.down_motion_key;
			result.MotionDie = source.death_motion_key;
			result.MotionCharge = source.charge_motion_key;

			// Adds one entry per enemy to mEnemyVoiceKey, null when there is no voice, and adds
			// only existing paths to mEnemyVoicePathList.
			this.AddVoiceKey(this.mEnemyVoiceKey, this.mEnemyVoicePathList, source.voice_key);

			var moveInfo = source.move_attack_info;
			// Percent values become fractions: a move_attack_rate of 30 gives 0.3.
			result.MoveAttackRate = moveInfo.move_attack_rate / 100.0f;
			result.MoveInterval = moveInfo.move_attack_time;
			result.MoveDistance = moveInfo.move_attack_move_distance;

			var attackInfoList = new List<EnemyAttack>();
			foreach (var y in source.attack_info)
			{
				var attackSource = y.Value;
				var attackInfo = new EnemyAttack();
				attackInfo.Ratio = (short)attackSource.attack_weight;
				attackInfo.AttackRate = attackSource.attack_rate / 100.0f;
				attackInfo.AttackCount = (short)attackSource.attack_hit;
				attackInfo.Attribute = (short)attackSource.attack_attribute;
				attackInfo.ShuffleRate = attackSource.attack_change_rate / 100.0f;
				attackInfo.Motion = attackSource.attack_motion_key;
				// Each set position flag becomes its index from 0 to 5, and unset flags are
				// dropped. For example, only behind2 and flont2 set give {0, 2}.
				attackInfo.Direction = new short[]
				{
					(short)(attackSource.attack_behind2 != 0 ? 0 : -1),
					(short)(attackSource.attack_side2 != 0 ? 1 : -1),
					(short)(attackSource.attack_flont2 != 0 ? 2 : -1),
					(short)(attackSource.attack_flont1 != 0 ? 3 : -1),
					(short)(attackSource.attack_side1 != 0 ? 4 : -1),
					(short)(attackSource.attack_behind1 != 0 ? 5 : -1)
				}.Where(e => -1 != e).ToArray();
				attackInfo.SpecialAttack = null;
				// Any non-zero attack_special_flag makes this a special attack. Only then is
				// attack_special_info read; otherwise SpecialAttack stays null.
				attackInfo.IsSpcialAttack = attackSource.attack_special_flag == 0 ? false : true;

				if (attackInfo.IsSpcialAttack)
				{
					var attackSpecialSource = attackSource.attack_special_info;
					var attackSpecial = new EnemySpecialAttack();
					attackSpecial.Name = attackSpecialSource.special_attack_name;
					attackSpecial.BreakVitality = attackSpecialSource.special_attack_vitality;
					// Effects drop the slots whose 1-based value was 0, and EffectParam keeps as
					// many leading params as there are effects left.
					attackSpecial.Effect = new int[]
					{
						attackSpecialSource.special_attack_effect1 - 1,
						attackSpecialSource.special_attack_effect2 - 1,
						attackSpecialSource.special_attack_effect3 - 1,
					}.Where(et => et >= 0).ToArray();
					attackSpecial.EffectParam = new float[]
					{
						attackSpecialSource.special_attack_effect_param1 / 100.0f,
						attackSpecialSource.special_attack_effect_param2 / 100.0f,
						attackSpecialSource.special_attack_effect_param3 / 100.0f,
					}.Take(attackSpecial.Effect.Length).ToArray();
					attackInfo.SpecialAttack = attackSpecial;
				}

				attackInfoList.Add(attackInfo);
			}
			result.EnemyAttackList = attackInfoList;
			mEnemySdCharPathList.Add(source.GetSDCharPath());
			mEnemyIconPathList.Add(source.GetIconPath());
			resultList.Add(result);
		}
		return resultList;
	}

	/// <summary>
	/// 使用アイテムリスト作成
	/// </summary>
	/// <param name="info">情報</param>
	/// <returns>生成したインスタンス</returns>
	protected Dictionary<int, int> CreateUseItemInfo(GenAPI<BeginBattleResponse>.HashResponse<BeginBattleResponse.UseItemInfo> info)
	{
		var result = new Dictionary<int, int>();
		foreach (var x in info)
		{
			// Keys arrive as strings and are parsed into item ids. Int32.Parse throws on a
			// non-numeric key, and Dictionary.Add throws if two keys parse to the same id, such as
			// "7" and "07".
			result.Add(System.Int32.Parse(x.Key), x.Value.use_item_count);
		}
		return result;
	}

	/// <summary>
	/// ボイスKeyを指定のリストに追加
	/// </summary>
	/// <param name="listOrig">元のみリスト</param>
	/// <param name="listTotal">総リスト</param>
	/// <param name="key">追加したい文字列(リスト内に空白文字が挿入されても構わない)</param>
	protected void AddVoiceKey(List<string> listOrig, List<string> listTotal, string key)
	{
		// Null, empty and "0" keys all count as no voice. For example, "abc" adds "Voice/abc" to
		// both lists, while "0" adds null to listOrig and nothing to listTotal, so listOrig gets
		// one entry per call and listTotal holds only real paths.
		bool bExist = false;
		if (!string.IsNullOrEmpty(key))
		{
			if (key != "0")
			{
				bExist = true;
			}
		}
		var path = bExist ? "Voice/" + key : null;
		listOrig.Add(path);
		if (path != null) { listTotal.Add(path); }
	}


	/// <summary>
	/// リザルト用情報クラス
	/// </summary>
	public class ContextResult
	{
		/// <summary>
		/// PreLoad fills these with references to the objects it built, so later changes to those
		/// objects show up here.
		/// </summary>
		public SaveInfos SaveInfos;
		public QuestInfo QuestInfo;
		public int PartyId;
		public SupporterStatus SupporterStatus;
		public Dictionary<int, int> ItemIdList;
		/// <summary>
		/// 0 means no error. Const.ERROR_END_OF_EVENT (1) means the battle could not start because
		/// its event has ended.
		/// </summary>
		public int Error;
		public BeginBattleResponse BeginBattleResult;
		public WebAPI.Gen.EndBattle.EndBattleResponse EndBattleResult;
		public StageInfo StageInfo;
		public List<PlayerStatus> PlayerStatusList;
		public List<EnemyStatus> EnemyStatusList;
		/// <summary>リソースの破棄</summary>
		public void Dispose()
		{
			// Each status is disposed, then the list is cleared and dropped.
			if (this.PlayerStatusList != null)
			{
				this.PlayerStatusList.ForEach(elem => elem.Dispose());
				this.PlayerStatusList.Clear();
				this.PlayerStatusList = null;
			}
			if (this.EnemyStatusList != null)
			{
				this.EnemyStatusList.ForEach(elem => elem.Dispose());
				this.EnemyStatusList.Clear();
				this.EnemyStatusList = null;
			}
			if (this.SupporterStatus != null)
			{
				this.SupporterStatus.Dispose();
				this.SupporterStatus = null;
			}
			if (this.StageInfo != null && null != this.StageInfo.BgImage)
			{
				this.StageInfo.BgImage = null;
				this.StageInfo = null;
			}
		}
	}
}
