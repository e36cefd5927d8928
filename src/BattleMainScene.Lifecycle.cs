/*
 * Runs the battle main scene's life: SetContext hands over the context, then Init copies its
 * results into fields, resets or restores each character from the saved SaveInfos, builds effect
 * pools and display objects, and subscribes UpdateBattle to every frame while the menu is closed.
 * RotateFieldInfo, WithdrawalPlayer and LevelUpStrength change the shared slot array mFieldInfo,
 * the list of field players built from it and the SaveInfos object, and rerun the unison and move
 * corrections after each change. SaveData packs that state with MsgPack under one prefs key, and
 * LoadData and DeleteData read and remove it. Dispose and OnDestroy both run FreeObjects, which
 * releases the subscriptions, pooled effects, enemy objects and context and resets Time.timeScale.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;
using Battle.Main;

/// <summary>
/// バトルメインシーン.
/// </summary>
public partial class BattleMainScene : MonoBehaviour, IScene, IScene<BattleMainSceneContext>
{
	/// <summary>
	/// コンテキストをセットする.
	/// </summary>
	/// <param name="context">BattleMainSceneContext.</param>
	public void SetContext(BattleMainSceneContext context)
	{
		// Init reads mContext.Result first thing, so this must run before Init.
		mContext = context;
	}

	/// <summary>
	/// シーンの初期化. Takes over what the context built in PreLoad, sets up the field, the
	/// characters and the effect pools, and starts the battle in the WAIT state.
	/// </summary>
	public System.Collections.IEnumerator Init()
	{
		// The result and its SaveInfos are kept in fields because the handlers and SaveData read
		// them later; the supporter button, for one, writes IsUsedSupportSkill into this same
		// SaveInfos.
		var contextResult = mContextResult = mContext.Result;
		var saveInfos = mSaveInfos = contextResult.SaveInfos;
		var stageInfo = contextResult.StageInfo;

		mPlayerStatusList = contextResult.PlayerStatusList;
		mEnemyStatusList = contextResult.EnemyStatusList;
		mLeaderSkill = stageInfo.LeaderSkill;
		mSupporterSkill = stageInfo.SupporterSkill;
		// The lowest distance below is cut to an int: a way of 1000 at a share of 0.05 gives 50,
		// while 0.0499 gives 49.
		mStageWayLength = stageInfo.Way;
		// The distance kept between two enemies on the way, as a share of the way.
		mCharacterLowestDistance = (int)(mStageWayLength * Battle.Const.CHARACTER_LOWEST_DISTANCE);
		mMaxUnisonPoints = Battle.Const.MAX_UNISON_POINT;
		// Row n-1 is summon level n (see UpdateSummonParams).
		mMstSummonLevel = MasterData.All<Data.Gen.MstBattleBondsLevel>().OrderBy(l => l.mbbl_level).ToArray();

		// 使用アイテム
		mIsUsingItemTablet = contextResult.ItemIdList.ContainsKey(int.Parse(Battle.Const.ITEM_ID_POWERUP));
		// As with the tablet flag above, only whether ItemIdList holds the parsed id as a key
		// matters, not its value; int.Parse throws if the constant is not a number.
		mIsUsingItemProtection = contextResult.ItemIdList.ContainsKey(int.Parse(Battle.Const.ITEM_ID_PROTECTION));
		mTabletStatusUpValue = Battle.Const.TABLET_ITEM_BONUS;

		// 背景
		GroundTexture1.mainTexture = stageInfo.BgImage;
		GroundTexture2.mainTexture = stageInfo.BgImage;

		// キャラクターの初期状態. Everyone starts off the field, ready to sortie, at full HP.
		mPlayerStatusList.ForEach(p =>
		{
			// MaxHp is cast to int, so a fractional maximum is cut down; PositionId -1 marks a
			// character without a standing position, which WithdrawalPlayer checks for.
			p.Hp = (int)p.MaxHp;
			p.PositionId = -1;
			p.CanSortie = true;
			p.DamageAttrCompatibility = -1;
		});
		mEnemyStatusList.ForEach(e => e.Hp = (int)e.MaxHp);

		// 途中再開: the saved arrays are parallel and in the order of the player list.
		if (saveInfos.IsContinue && null != saveInfos.PlayerHp && saveInfos.PlayerCount == mPlayerStatusList.Count)
		{
			// If the counts differ, nothing is restored and every player keeps the full-HP start
			// above.
			for (int i = 0; i < saveInfos.PlayerCount; ++i)
			{
				PlayerStatus p = mPlayerStatusList[i];
				p.Hp = saveInfos.PlayerHp[i];
				p.StrengthLevel = saveInfos.PlayerStrengthLevel[i];
				p.ReturnCount = saveInfos.PlayerReturnCount[i];
				p.CanSortieInterval = saveInfos.PlayerCanSortieInterval[i];
				// A character saved while still counting down its return, with ReturnCount 3.5
				// say, starts unable to sortie; 0 or less means it may sortie.
				p.CanSortie = 0 >= p.ReturnCount;
				p.UnisonUpCount = saveInfos.PlayerUnisonUpCount[i];
				p.UnisonUpRate = saveInfos.PlayerUnisonUpRate[i];
				p.Attack = saveInfos.PlayerAttack[i];
				p.Defence = saveInfos.PlayerDefence[i];
				p.Agility = saveInfos.PlayerAgility[i];
			}
		}
		// An enemy HP of -1 means no enemy was on the field when saving.
		if (saveInfos.IsContinue && 0 < saveInfos.EnemyHp && saveInfos.CurrentEnemyIndex < mEnemyStatusList.Count)
		{
			// Only the current enemy gets its saved HP; the enemies before and after it keep
			// MaxHp.
			mEnemyStatusList[saveInfos.CurrentEnemyIndex].Hp = saveInfos.EnemyHp;
		}

		// スキルカットイン
		foreach (var p in mPlayerStatusList)
		{
			// Every cut-in is instantiated now, one per player and one for the supporter if
			// present, and kept on its status.
			p.SkillCutinAnimator = CreateSkillCutin(p.SkillCutinPrefab);
		}
		if (null != contextResult.SupporterStatus)
		{
			contextResult.SupporterStatus.SkillCutinAnimator = CreateSkillCutin(contextResult.SupporterStatus.SkillCutinPrefab);
		}

		// エフェクトのプール
		mDamagePopupManager = new Battle.DamagePopupManager(DamagePopupPrefab, Battle.Const.MAX_DAMAGE_POPUP, BodyObject);
		// Each pool is created and then filled with all of its objects here.
		for (int i = 0; i < Battle.Const.MAX_DAMAGE_POPUP; ++i)
		{
			mDamagePopupManager.CreateObject(i);
		}
		mDamageEffectManager = new Battle.DamageEffectManager(DamageEffectPrefab, Battle.Const.MAX_DAMAGE_EFFECT, BodyObject);
		for (int i = 0; i < Battle.Const.MAX_DAMAGE_EFFECT; ++i)
		{
			mDamageEffectManager.CreateObject(i);
		}
		mParamFluctuateEffectManager = new Battle.ParamFluctuateEffectManager(ParamFluctuateEffectPrefab, Battle.Const.MAX_PARAM_FLUCTUATE_EFFECT, BodyObject);
		for (int i = 0; i < Battle.Const.MAX_PARAM_FLUCTUATE_EFFECT; ++i)
		{
			mParamFluctuateEffectManager.CreateObject(i);
		}
		// Yields one frame after building the pools, spreading the setup over two frames.
		yield return null;

		// 効果の適用対象
		SetLeaderSkillEffectFlag();
		SetSupporterSkillEffectFlag();
		SetFieldEffectFlag();

		// 出撃フィールド
		mFieldInfo = new PlayerStatus[Battle.Const.MAX_PLACE];
		// mFieldInfo holds one slot per place, null when empty; mFieldPlayers is the list of
		// occupied slots that RemovePlayerFromFieldInfo rebuilds from it.
		mFieldPlayers = new List<PlayerStatus>();

		// 表示物. The panels and the circles are found here.
		SetupDisplayObjects();
		if (null != contextResult.SupporterStatus)
		{
			mSupporterButton.SetCost(contextResult.SupporterStatus.SkillCost);
		}
		// ドロップ演出: its "BoxIn" event counts the dropped item.
		var dropDispather = ItemDropEffectAnimator.GetComponent<Battle.AnimationEventDispather>();
		if (null != dropDispather)
		{
			dropDispather.SetCallback(gameObject, ItemDropAnimationEvent);
		}

		// The characters that were on the field when saving stand on their positions again.
		if (saveInfos.IsContinue)
		{
			// This runs after SetupDisplayObjects because it looks up the panels and the circle's
			// standing positions. Slot i is restored from FieldPlayerIndexes[i]; -1, which
			// SaveData writes for an empty slot, is skipped, and a character saved with 0 HP is
			// left off.
			for (int i = 0; i < mFieldInfo.Length; ++i)
			{
				int id = saveInfos.FieldPlayerIndexes[i];
				CharacterInfoPanel panel = mCharacterInfoPanelList.FirstOrDefault(c => null != c && c.Id == id);
				if (-1 != id && null != panel && 0 < mPlayerStatusList[panel.PlayerListId].Hp)
				{
					SetFieldInfo(panel, mCircleObject.StandingPositionList[i]);
				}
			}
		}

		// These recalculations follow the restore, just as RotateFieldInfo and WithdrawalPlayer
		// rerun them after the field changes.
		UpdateSummonParams(saveInfos.SummonLevel);
		UpdateUnisonParams();
		UpdateMovePointDecrease();

		// 再生速度. Stored by SetSpeed as the bytes of its int value.
		var speed = RunSpeed.NORMAL;
		var speedData = DataStorage.Prefs.Load(Battle.Const.KEY_CONFIG_PLAY_SPEED);
		if (null != speedData)
		{
			// Reads the int back from the first four bytes; RunSpeed.NORMAL stays when nothing was
			// stored.
			speed = (RunSpeed)System.BitConverter.ToInt32(speedData, 0);
		}
		// SetSpeed also writes the choice back to prefs and updates the speed button.
		SetSpeed(speed);

		// A battle saved after its loss resumes on the lose screen, with the enemy at the goal; one
		// saved after its last enemy fell resumes to the win.
		if (saveInfos.IsLoseScreen)
		{
			mFieldEnemy = mEnemyStatusList[saveInfos.CurrentEnemyIndex];
			mFieldEnemy.CurrentPosition = saveInfos.StageCurrentPostion;
			CreateFieldEnemyObject(mFieldEnemy, true);
			mGameState = GameState.LOSE;
		}
		else
		{
			// With 5 enemies and CurrentEnemyIndex 5 every enemy is done, so the state is WIN; an
			// index of 4 or less starts in WAIT, which BattleStartEffectFade leaves after the
			// start tap.
			mGameState = saveInfos.CurrentEnemyIndex < mEnemyStatusList.Count ? GameState.WAIT : GameState.WIN;
		}

		// バトル更新. Like the panels, the battle stands still while the menu is open.
		Observable.EveryUpdate()
			.Where(_ => !IsMenuOpen)
			.Subscribe(_ => UpdateBattle())
			.AddTo(mEventResources);

		// The per-frame subscription above lives in mEventResources until FreeObjects disposes it.
		yield break;
	}

	/// <summary>
	/// スキルカットインを生成する
	/// </summary>
	protected Animator CreateSkillCutin(GameObject prefab)
	{
		// NGUITools.AddChild parents the instance under CutinRoot and SetChildLayer moves its
		// whole hierarchy to the BattleFront layer; GetComponent returns null if the prefab root
		// has no Animator.
		var cutin = NGUITools.AddChild(CutinRoot, prefab);
		NGUITools.SetChildLayer(cutin.transform, LayerMask.NameToLayer("BattleFront"));
		return cutin.GetComponent<Animator>();
	}

	/// <summary>
	/// シーンをロードする前に必要な処理を記述する.
	/// </summary>
	public System.Collections.IEnumerator Unload()
	{
		// 自身が生成したパネル達はここでクリアしておく
		mCharacterInfoPanelList.ForEach(p =>
		                                {
			// Once the list is cleared, FreeObjects finds no panels left to dispose.
			Destroy(p);
		});
		mCharacterInfoPanelList.Clear();

		yield break;
	}

	/// <summary>
	/// 次のシーンに移る前に必要な処理を記述する
	/// </summary>
	public System.Collections.IEnumerator Dispose()
	{
		// Dispose and OnDestroy both call FreeObjects; it nulls the managers, field info and
		// context it frees, so a repeated call skips those.
		FreeObjects();

		// CommonFooter を表示する.
		if(null != mCommonFooter)
		{
			mCommonFooter.gameObject.SetActive(true);
		}
		
		// CommonHeader を表示する.
		if(null != mCommonHeader)
		{
			mCommonHeader.gameObject.SetActive(true);
		}

		// Time.timeScale is global, so the battle speed would otherwise carry into the next scene.
		Time.timeScale = 1;
		
		yield break;
	}
	
	protected void FreeObjects()
	{
		//--解放
		mCharacterInfoPanelList.ForEach(p =>
		                                {
			if(null != p)
			{
				if(null != p.SDCharacterAnimator)
				{
					p.SDCharacterAnimator = null;
				}
				p.Dispose();
			}
		});
		
		// Disposing the composite stops the per-frame UpdateBattle subscription made in Init;
		// Clear then empties it.
		mEventResources.Dispose();
		mEventResources.Clear();

		if(null != mPlayerPositionIcon)
		{
			Destroy(mPlayerPositionIcon.gameObject);
			mPlayerPositionIcon = null;
		}
		
		if(null != mFieldEnemy)
		{
			// The field enemy's whole game object is destroyed after it stops listening; the loop
			// below then destroys each enemy's Controller component and clears the reference.
			BattleObject controller = mFieldEnemy.Controller;
			if(null != controller)
			{
				controller.StopListening();
				Destroy(controller.gameObject);
			}
		}

		if(null != mEnemyStatusList)
		{
			mEnemyStatusList.ForEach(e => 
			                         {
				if(null != e.Controller)
				{ 
					Destroy(e.Controller);
					e.Controller = null;
				}
			});
		}
		
		mGround = null;
		mFieldInfo = null;
		
		if(null != mParamFluctuateEffectManager)
		{
			// Both the objects in use and those waiting in the pool are destroyed; the pool is
			// copied into a List so that ForEach can be called on it.
			mParamFluctuateEffectManager.usingObjects.ForEach(e => {
				Destroy(e);
			});
			
			mParamFluctuateEffectManager.objectsPool.ToArray().ToList().ForEach(e => {
				Destroy(e);
			});
			
			mParamFluctuateEffectManager = null;
		}
		
		if(null != mDamageEffectManager)
		{
			mDamageEffectManager.usingObjects.ForEach(e => {
				Destroy(e);
			});
			
			mDamageEffectManager.objectsPool.ToArray().ToList().ForEach(e => {
				Destroy(e);
			});
			
			mDamageEffectManager = null;
		}

		if(null != mDamagePopupManager)
		{
			mDamagePopupManager.usingObjects.ForEach(e => {
				Destroy(e);
			});
			
			mDamagePopupManager.objectsPool.ToArray().ToList().ForEach(e => {
				Destroy(e);
			});

			mDamagePopupManager = null;
		}

		if (null != mContext)
		{
			// Clearing the field after Dispose lets a second FreeObjects call pass over the
			// context.
			mContext.Dispose();
			mContext = null;
		}

		if (null != mEnemyPositionIcon)
		{
			mEnemyPositionIcon.Clear();
		}

		Time.timeScale = 1.0f;
	}

	/// <summary>
	/// Awake this instance.
	/// </summary>
	public void Awake()
	{
		// mInstance points at this scene until OnDestroy clears it.
		mInstance = this;
		Battle.BattleContext.Contents = Battle.BattleContext.ContentType.MAIN;

		UIRoot root = FindObjectOfType<UIRoot>();

		mUIRootPanel = root.gameObject.GetComponent<UIPanel>();

		// The array's positions are its keys: it has 21 entries, the lambda entries do nothing,
		// and some handlers sit at two positions, such as SpecialSkiilDelegate7 at index 8 and 16.
		mPlayerSpecialSkillDelegateList = 
			new System.Action<Battle.Main.PlayerStatus>[]
		{
			SpecialSkiilDelegate1,
			SpecialSkiilDelegate2,
			SpecialSkiilDelegate3,
			SpecialSkiilDelegate4,
			SpecialSkiilDelegate5,
			player => {},
			player => {},
			SpecialSkiilDelegate6,
			SpecialSkiilDelegate7,
			SpecialSkiilDelegate8,
			player => {},
			SpecialSkiilDefenseUp,
			SpecialSkiilAttackUp,
			SpecialSkiilAgilityUp,
			SpecialSkiilDelegate15,
			player => {},
			SpecialSkiilDelegate7,
			SpecialSkiilDelegate6,
			SpecialSkiilDelegate8,
			player => {},
			player => {},
		};
	}
	
	/// <summary>
	/// Called when [destory].
	/// </summary>
	public void OnDestroy()
	{
		FreeObjects();

		mInstance = null;
	}

	// OS起動中断中のハンドル
	private void OnApplicationPause(bool isPause)
	{
		// When the app is paused the menu opens, unless it is already open or the pause button is
		// masked; unlike OnClickMenuButton there is no game-state check and no sound.
		if(null != mMenuScreen)
		{
			if (isPause && !mMenuScreen.IsOpen 
			     && (MaskUI & Battle.Const.MASK_UI_PAUSE_BUTTON) == 0)
			{
				OnMenu();
			}
		}
	}

	/// <summary>
	/// Called when [click continue button].
	/// </summary>
	public void OnClickContinueButton()
	{
		// The flag is shared with OnClickEliminatedBattle, so after either button is pressed,
		// further presses of both return at once while it stays set.
		if(mIsViewContinueDialog)
		{
			return;
		}
		mIsViewContinueDialog = true;

		// If ContinueBattle throws, objects are freed before the error handler takes over.
		Observable.FromCoroutine(ContinueBattle)
			.Subscribe(_ => 
			{},
			ex => 
			{
			// 例外発生時の処理
			FreeObjects();
			SceneManager.ErrorHandler(ex);
		});
	}

	/// <summary>
	/// Called when [click eliminated battle].
	/// </summary>
	public void OnClickEliminatedBattle()
	{
		if(mIsViewContinueDialog)
		{
			return;
		}
		mIsViewContinueDialog = true;
		
		EliminatedBattle();
	}
	
	/// <summary>
	/// Called when [click menu button].
	/// </summary>
	public void OnClickMenuButton()
	{
		// The menu opens only when it is closed, not masked by MASK_UI_PAUSE_BUTTON, and the state
		// is neither WAIT nor NOP.
		if( !mMenuScreen.IsOpen 
		   && (MaskUI & Battle.Const.MASK_UI_PAUSE_BUTTON) == 0 
		   && GameStatus != GameState.WAIT 
		   && GameStatus != GameState.NOP )
		{
			SoundManager.Play(SoundID.SE_0015, false, (int)SoundManager.PlayID.FirstPlay);
			OnMenu();
		}
	}
	
	public void OnClickSummonPowerButton()
	{
		// The button effect plays only when LevelUpSummonPower reports a level up.
		if(LevelUpSummonPower())
		{
			mSummonRankButton.ShowEffect();
		}
	}
	
	public void OnClickSupporterButton()
	{
		// The check runs on the next Update frame. Use needs the button not yet pushed, no enemy
		// jump, the ON_GAME state, a supporter, no action lock and enough points: a cost of 30
		// with 25 points plays the NG sound. After one use IsPushedButton blocks any other.
		Observable.NextFrame(FrameCountType.Update).Subscribe(_ =>
		                                      {
			Battle.Main.SupporterStatus sp = mContextResult.SupporterStatus;

			if(false == mSupporterButton.IsPushedButton)
			{
				if(!IsJumpingEnemy
				   && mGameState == GameState.ON_GAME
				   && null != mContextResult.SupporterStatus
				   && !IsLockAction
				   && sp.SkillCost <= SummonPoints)
				{
					RequestSupportSkill();

					// 助っ人スキルを使用した旨を保存しておく
					mSaveInfos.IsUsedSupportSkill = mSupporterButton.IsPushedButton = true;
				}
				else
				{
					SoundManager.Play(SoundID.SE_0007, false, (int)SoundManager.PlayID.FirstPlay);
				}
			}
			else
			{
				SoundManager.Play(SoundID.SE_0007, false, (int)SoundManager.PlayID.FirstPlay);
			}
		});
	}

	public void OnClickBattleStartTap()
	{
		// The coroutine runs on its own; the tap sound plays at once without waiting for it.
		Observable.FromCoroutine(BattleStartEffectFade).ToLazyTask().Start();
		SoundManager.Play(SoundID.SE_0002, false, (int)SoundManager.PlayID.FirstPlay);
	}
	
	protected IEnumerator BattleStartEffectFade()
	{
		ScreenEffectAnimator.SetTrigger("BattleStartTap");
		float animLength = ScreenEffectAnimator.GetCurrentAnimatorStateInfo(0).length;
		animLength = 1.75f;

		// WaitForSeconds uses scaled time, so at a time scale of 2 the 1.75-second wait takes
		// about 0.875 real seconds.
		yield return new WaitForSeconds(animLength);

		// Only after the wait does the state leave WAIT and the player position icon get created
		// under the rest gauge.
		mGameState = GameState.ENEMY_SORTIE;
		mIsDrawEffect = false;

		var go = NGUITools.AddChild(RestGaugeTransform.gameObject, PlayerPositionIconPrefab);
		NGUITools.SetChildLayer(go.transform, LayerMask.NameToLayer("BattleFront"));
		mPlayerPositionIcon = go.GetComponent<PlayerPositionIcon>();
		mPlayerPositionIcon.StartListening();

		yield return null;
	}

	/// <summary>
	/// Called when [click change speed button].
	/// </summary>
	public void OnClickChangeSpeedButton()
	{
		if( (MaskFunction & Battle.Const.MASK_FUNCTION_SPEED_CHANGE) == 0 )
		{
			int speed = (int)mSpeed;
			// The modulo cycles the speed through 1, 2 and 3: 1 becomes 2, 2 becomes 3, 3 wraps to
			// 1, and a stored 0 or 4 goes to 1 or 2.
			speed = speed % 3;
			
			SetSpeed((RunSpeed)(speed + 1));
			
			// SetSpeed only records the scale, so it is applied to Time.timeScale here.
			Time.timeScale = mTimeScale;
			
			SoundManager.Play(SoundID.SE_0015, false, (int)SoundManager.PlayID.FirstPlay);
		}
	}

	/// <summary>
	/// Sets the speed.
	/// </summary>
	/// <param name="speed">Speed.</param>
	public void SetSpeed(RunSpeed speed)
	{
		// The enum's int value indexes the table, so it must lie in 0 to 4; through the button
		// cycle, 1, 2 and 3 give 1, 1.5 and 2 times speed.
		float[] speedTable = 
			new float[]{0.1f, 1f, 1.5f, 2f, 5.0f};
		mSpeed = speed;

		mTimeScale = speedTable[(int)speed];
		UpdateSpeedButton();
	
		// The int is stored as its four BitConverter bytes, the form Init reads back.
		DataStorage.Prefs.Write("battle_config_play_speed", System.BitConverter.GetBytes((int)mSpeed));
	}

	/// <summary>
	/// Gotoes the next. クエストに戻る処理
	/// </summary>
	protected IEnumerator GotoNextscene()
	{
		// 遷移フラグオフ
		mChangeSceneDone = false;
		TutorialFlag status = TutorialController.GetInProgressFlag();

		// エピローグがあるかどうか判定
		string epilogue = mContextResult.SaveInfos.EpilogueUrl;

		QuestSceneContext context = null;

		// With reward info the quest scene gets the area, description, difficulty and managed area
		// id; otherwise it gets the default context.
		if( null != mResultCompRewardInfo )
		{
			context 
				= new QuestSceneContext(	mResultCompRewardInfo.area_prefecture
				                        ,	mResultCompRewardInfo.description
				                        ,	mResultCompRewardInfo.difficulity 
				                        ,	mContextResult.QuestInfo.AreaManagedId);
		}
		else
		{
			context = new QuestSceneContext();
		}

		//エピローグの前のチュートリアルの終了処理
		if (IsTutorialEpilogueState()
		    && string.IsNullOrEmpty(epilogue))
		{
			// Any progress flag other than EpilogueQuest1 sends EpilogueQuest2_End.
			TutorialFlag flag = 
				status == TutorialFlag.EpilogueQuest1 
					? TutorialFlag.EpilogueQuest1_End 
					: TutorialFlag.EpilogueQuest2_End;
			
			var flagSender = TutorialController.SendFinishFlag(flag).ToLazyTask();
			yield return flagSender.Start();
			// On a failed send, objects are freed and the error handler is called; the scene
			// change below still runs.
			if (null != flagSender.Exception)
			{
                FreeObjects();
                SceneManager.ErrorHandler(flagSender.Exception);
			}
		}

		// エピローグがあれば、そちらに行く.
		if (!string.IsNullOrEmpty(epilogue)
		   && mIsWin)
		{
			// The talk scene plays the epilogue script and then moves to the quest scene with the
			// context built above; a loss goes straight to the quest scene.
			TalkSceneContext talkSceneContext = new TalkSceneContext();

			talkSceneContext.SetNextScene<QuestSceneContext>("QuestScene", context, false);
			talkSceneContext.ScriptPath = epilogue;

			SceneManager.ChangeScene<TalkSceneContext>("TalkScene", talkSceneContext, false);
		}
		else
		{
			SceneManager.ChangeScene<QuestSceneContext>("QuestScene", context, true);
		}

		// 遷移フラグオン
		mChangeSceneDone = true;
		yield break;
	}

	/// <summary>
	/// Saveds the data.
	/// </summary>
	public static bool SaveData(SaveInfos saveInfos, BattleMainScene main = null) 
	{
		bool result = false;
		saveInfos.Version = "1";

		// Without a scene the given SaveInfos is packed as it stands; with one, its field, player
		// and enemy state is copied in first.
		if ( null != main )
		{
			// 出撃キャラコンテキスト情報をセーブ.
			{
				// Slot i gets the Id of the status standing there, or -1 if empty, the value
				// Init's restore skips.
				var info = main.mFieldInfo;
				var count = info.Length;
				for (var i = 0; i < count; ++i)
				{
					// プレイヤー情報を保存.
					saveInfos.FieldPlayerIndexes[i] = info[i] != null ? info[i].Id : -1;
				}
			}
			
			// プレイヤーのステータス情報を保存します.
			{
				var status = main.PlayerStatusList.ToArray();
				
				var count = status.Length;
				// The arrays are parallel and sized to the player list; a null entry leaves its
				// index at the array default of 0.
				saveInfos.PlayerCount                = count; 
				saveInfos.PlayerHp                   = new float[count];
				saveInfos.PlayerStrengthLevel        = new int[count];
				saveInfos.PlayerReturnCount          = new float[count];
				saveInfos.PlayerListId                 = new int[count];
				saveInfos.PlayerCanSortieInterval    = new float[count];
				saveInfos.PlayerUnisonUpCount        = new float[count];
				saveInfos.PlayerUnisonUpRate         = new float[count];
				saveInfos.PlayerAttack               = new float[count];
				saveInfos.PlayerDefence              = new float[count];
				saveInfos.PlayerAgility              = new float[count];
				
				for(var i = 0; i < count; ++i)
				{
					PlayerStatus one = status[i];
					
					if (null != one)
					{
						saveInfos.PlayerListId[i] = one.ListId;
						saveInfos.PlayerHp[i] = one.Hp;
						saveInfos.PlayerStrengthLevel[i] = one.StrengthLevel;
						saveInfos.PlayerReturnCount[i] = one.ReturnCount;
						saveInfos.PlayerCanSortieInterval[i] = one.CanSortieInterval;
						saveInfos.PlayerUnisonUpCount[i] = one.UnisonUpCount;
						saveInfos.PlayerUnisonUpRate[i] = one.UnisonUpRate;
						saveInfos.PlayerAttack[i] = one.Attack;
						saveInfos.PlayerDefence[i] = one.Defence;
						saveInfos.PlayerAgility[i] = one.Agility;
					}
				}
			}

			// 敵情報をセーブ.
			{
				EnemyStatus info = main.mFieldEnemy;
				if (null != info)
				{
					// When the field enemy is present but dead, EnemyHp and the status-effect
					// arrays are not written and keep what saveInfos already held.
					if (0 < info.Hp)
					{
						// 敵生存
						EnemyObject controller = (EnemyObject)info.Controller;
						saveInfos.EnemyHp = info.Hp;
						
						// The Controller is cast to EnemyObject; each status effect becomes one
						// index across nine parallel arrays.
						var effectCount = controller.StatusEffectList.Count();
						saveInfos.StatusEffectFlag = new bool[effectCount];
						saveInfos.StatusEffectState = new int[effectCount];
						saveInfos.StatusEffectId = new int[effectCount];
						saveInfos.StatusEffectParam = new float[effectCount];
						saveInfos.StatusEffectType = new int[effectCount];
						saveInfos.StatusEffectIsInitialized = new bool[effectCount];
						saveInfos.StatusEffectIsComplete = new bool[effectCount];
						saveInfos.StatusEffectStartTime = new float[effectCount];
						saveInfos.StatusEffectTimeLength = new float[effectCount];
						
						// 状態異常の保存.
						for(int i = 0; i < effectCount; i++)
						{
							saveInfos.StatusEffectFlag[i] = true;
							saveInfos.StatusEffectState[i] = controller.StatusEffectList[i].State;
							saveInfos.StatusEffectId[i] = controller.StatusEffectList[i].Id;
							saveInfos.StatusEffectParam[i] = controller.StatusEffectList[i].Param;
							saveInfos.StatusEffectType[i] = controller.StatusEffectList[i].Type;
							saveInfos.StatusEffectIsInitialized[i] = controller.StatusEffectList[i].IsInitialized;
							saveInfos.StatusEffectIsComplete[i] = controller.StatusEffectList[i].IsComplete;
							saveInfos.StatusEffectStartTime[i] = controller.StatusEffectList[i].StartTime;
							saveInfos.StatusEffectTimeLength[i] = controller.StatusEffectList[i].TimeLength;
						}
					}
				}
				else
				{
					// -1 tells Init there was no enemy on the field, so no enemy gets a saved HP.
					saveInfos.EnemyHp = -1;
				}
			}
		}
		MsgPack.ObjectPacker packer = new MsgPack.ObjectPacker();

		// The packed data goes under the same key LoadData and DeleteData use; the result is true
		// only when Pack produced data.
		var data = packer.Pack(saveInfos);
		if(null != data)
		{
			DataStorage.Prefs.Write("battle_main_tmp_data", data);
			
			result = true;
		}

		return result;
	}

	/// <summary>
	/// 中断データロード処理.
	/// </summary>
	public static SaveInfos LoadData()
	{
		SaveInfos saveInfos = new SaveInfos();

		// Without stored data, or if Unpack throws, a new empty SaveInfos is returned.
		var data = DataStorage.Prefs.Load("battle_main_tmp_data");
		if(null != data)
		{
			try
			{
				MsgPack.ObjectPacker packer = new MsgPack.ObjectPacker();
				saveInfos = packer.Unpack<SaveInfos>(data);
				// A negative saved position is clamped: StageSavedPosition, StageCurrentPostion
				// and the first enemy position all become 0.
				if (saveInfos.StageSavedPosition < 0)
				{
					saveInfos.StageSavedPosition = 0;
					saveInfos.StageCurrentPostion = 0;
					if (null != saveInfos.EnemyPositon
					    && 0 < saveInfos.EnemyPositon.Length)
					{
						saveInfos.EnemyPositon[0] = 0;
					}
				}
			}
			catch (System.Exception)
			{
				// パースに失敗した場合は消去を行う
				DeleteData();
			}
		}

		return saveInfos;
	}
	
	/// <summary>
	/// 中断データ削除処理.
	/// </summary>
	public static void DeleteData()
	{
		DataStorage.Prefs.Delete("battle_main_tmp_data");
	}
	
	/// <summary>
	/// Uns the init battle.
	/// </summary>
	protected void UnInitializeBattle()
	{
		// Each field player and the field enemy must have a Controller, as its game object is
		// reached without a null check.
		mFieldPlayers.ForEach(p => Destroy(p.Controller.gameObject));
		
		if( null != mFieldEnemy )
			Destroy(mFieldEnemy.Controller.gameObject);
	}
	
	/// <summary>
	/// Eliminateds the battle.
	/// </summary>
	protected void EliminatedBattle()
	{
		// 全滅処理.
		Lose();
	}
	
	//待機位置を入れ替える（スワップ）
	public void RequestShuffle(Dictionary<short, short> list)
	{
		// The swap map is only stored here, with a flag marking it as pending.
		mShufflePositionList = list;
		mIsExecShuffle = true;
	}

	/// <summary>
	/// Rotates the field info.
	/// </summary>
	/// <param name="dir">Dir.</param>
	public void RotateFieldInfo(int dir)
	{
		List<PlayerStatus> fieldPlayers = mFieldPlayers;
		bool executable = false;

		if(null != mFieldEnemy)
		{
			// Rotation needs a field enemy and at least one living field player.
			executable = 0 < fieldPlayers.Where(p => 0 < p.Hp).ToArray().Length;
		}

		// The loop runs at most once and serves as a block that break can leave.
		while(executable)
		{
			//並び替え中 or 移動演出中 or 回転中 は回す事ができない
			if(true == mIsJumpingEnemy)
			{
				executable = false;
				break;
			}
			
			// The first field player's controller stands for all of them in the rotation check.
			PlayerObject o = (PlayerObject)fieldPlayers[0].Controller;
			
			if(true == o.GetIsRotating())
			{
				executable = false;
				break;
			}
			
			//入れ替えカウント中 or ロックアクション中 or 何かの演出中 or ゲーム停止中 は回す事ができない
			if(mIsMovingReverse
			   || IsLockAction
			   || IsBlockUI
			   || GameStatus != GameState.ON_GAME)
			{
				executable = false;
			}
			
			break;
		}
		
		if (executable)
		{
			List<PlayerStatus> newInfo = mFieldInfo.ToList();
			
			// 入れ替え.
			if(0 <= dir)
			{
				// A dir of 0 or more moves the last slot to the front, shifting every slot up by
				// one; a negative dir moves the first slot to the end.
				PlayerStatus last = newInfo.Last();
				newInfo.RemoveAt(newInfo.Count() - 1);
				newInfo.Insert(0, last);
			}
			else
			{
				PlayerStatus first = newInfo.First();
				newInfo.RemoveAt(0);
				newInfo.Add(first);
			}
			
			mFieldInfo = newInfo.ToArray();
			
			// 割り当てたインデックスにキャラの座標を調整する
			foreach(PlayerStatus f in fieldPlayers)
			{
				int index = f.PositionId;
				PlayerObject o = (PlayerObject)f.Controller;
				
				// FieldInfoの変更に応じてプレイヤーの位置インデックスを更新する
				index += dir;
				
				// The index wraps over six positions: with dir 1, position 5 becomes 6 and then 0;
				// with dir -1, position 0 becomes -1 and then 5, matching the one-slot shift of
				// the array.
				if(0 > index)
				{
					index = 5;
				}
				
				index = index % 6;
				
				f.PositionId = index;
				o.MoveToStandPosition(index);
			}
			
			// 立ち位置のUI側の情報も同時に処理する
			List<StandingPosition> positions = mCircleObject.StandingPositionList;
			
			// Each standing position gets the controller now in its slot, looked up by its Id, or
			// null.
			positions.ForEach(s =>
			                  {
				if(null != mFieldInfo[s.Id])
				{
					s.RenewCharacterObject((PlayerObject)mFieldInfo[s.Id].Controller);
				}
				else
				{
					s.RenewCharacterObject(null);
				}
			});
			
			// 攻撃移動補正更新
			UpdateMovePointDecrease();
			// コネキャラ補正更新
			UpdateUnisonParams();
			
			mIsRotating = true;
			SoundManager.Play(SoundID.SE_0005, false, (int)SoundManager.PlayID.FirstPlay);
		}
	}
	
	public void RemovePlayerFromFieldInfo(int id)
	{
		// 消す
		if(null != mFieldInfo[id])
		{
			// mFieldPlayers is rebuilt in slot order from the remaining slots; an already empty
			// slot changes nothing.
			mFieldInfo[id] = null;
			
			// リストから消す.
			mFieldPlayers = mFieldInfo.Where(s => null != s).ToList();
			
			// コネキャラ補正更新
			UpdateUnisonParams();
			// 攻撃移動補正更新
			UpdateMovePointDecrease();
		}
	}

	/// <summary>
	/// Plaies the param fluctuate effect.
	/// </summary>
	/// <param name="controller">Controller.</param>
	/// <param name="effectName">Effect name.</param>
	public void PlayParamFluctuateEffect(BattleObject controller, string effectName)
	{
		// Takes the next instance from the pool filled in Init and shows the named effect on the
		// controller's game object.
		var obj = mParamFluctuateEffectManager.GetNextInstance();
		
		obj.gameObject.SetActive(true);
		obj.Show(effectName, controller.gameObject);
	}
	
	public PlayerStatus SortiePlayer(int statusIndex, PositionName position)
	{
		// statusIndex picks a panel and the int value of position picks a standing position.
		return SetFieldInfo(mCharacterInfoPanelList[statusIndex], mCircleObject.StandingPositionList[(int)position]);
	}

	/// <summary>
	/// Withdrawals the player.
	/// </summary>
	/// <param name="id">Identifier.</param>
	/// <param name="remainTime">Remain time.</param>
	public void WithdrawalPlayer(int id, float remainTime)
	{
		// id indexes the panel list, and the panel's PlayerListId leads to the status.
		CharacterInfoPanel panel = mCharacterInfoPanelList[id];
		int playerStatusListId = panel.PlayerListId;
		PlayerStatus status = mPlayerStatusList[playerStatusListId];
		int statusPosition = status.PositionId;
		
		// A character that is off the field, with PositionId -1, is left untouched.
		if(statusPosition != -1)
		{
			if(status.Hp > 0f)
			{
				SoundManager.Play(SoundID.SE_0043, false, (int)SoundManager.PlayID.FirstPlay);
			}
			
			StandingPosition standingPosition =	
				mCircleObject.StandingPositionList[statusPosition];
			
			RemovePlayerFromFieldInfo(statusPosition);
			
			standingPosition.OnWithdrawal(panel);
			
			// コネキャラ補正更新
			UpdateUnisonParams();
			
			// 攻撃移動補正更新
			UpdateMovePointDecrease();

			// reset field effect
			for(int i = 0; i < status.IsAffectedFieldEffect.Length; i++)
			{
				// For effect id 5, HP had been multiplied by (100 + param)/100: with param 20,
				// MaxHp 1200 becomes 1000 and Hp 600 becomes 500. For id 6 the factor is (100 -
				// param)/100, so param 20 turns MaxHp 800 back into 1000. The flag is cleared at
				// the first reversal, so a later id 5 or 6 entry is not divided again.
				if(status.IsAffectedFieldEffect[i])
				{
					Battle.Main.FieldEffect effect = mContextResult.StageInfo.FieldEffects[i];

					if(effect.EffectID == 5)
					{
						if(status.IsHpIncreasingFieldEffect)
						{
							status.MaxHp /= (100 + effect.EffectParam) / 100f;
							status.Hp = (int)(status.Hp / ((100 + effect.EffectParam) / 100f));
							status.IsHpIncreasingFieldEffect = false;
						}
					}
					else if(effect.EffectID == 6)
					{
						if(status.IsHpIncreasingFieldEffect)
						{
							status.MaxHp /= (100 - effect.EffectParam) / 100f;
							status.Hp = (int)(status.Hp / ((100 - effect.EffectParam) / 100f));
							status.IsHpIncreasingFieldEffect = false;
						}
					}
				}
			}

			// reset roder skill
			for(int i = 0; i < status.IsAffectedLeaderSkill.Length; i++)
			{
				// HP_UP is treated as an HP multiplier, so HP is divided by EffectParam to
				// reverse it.
				if(mLeaderSkill.Effect[i] == (int)Battle.Const.LeaderSkillEffect.HP_UP)
				{
					// The flag is cleared only after the loop, so each HP_UP entry divides; the
					// loop runs as many times as IsAffectedLeaderSkill has entries and indexes
					// mLeaderSkill with the same i.
					if(status.IsHpIncreasingLeaderSkill)
					{
						status.MaxHp /= mLeaderSkill.EffectParam[i];
						status.Hp = (int)(status.Hp / mLeaderSkill.EffectParam[i]);
					}
				}
			}

			status.IsHpIncreasingLeaderSkill = false;

			// If this panel is the one set for the special skill, its pending and running special
			// attack is cancelled.
			if(mSpecialSkillSetId == id)
			{
				mIsExecSpecialSkillAttack = false;
				mIsSpecialSkillAttacking = false;
			}
			
			status.IsOnField = false;
			
			status.PositionId = -1;
			
			status.CanSortie = false;
			// remainTime becomes both the sortie interval and the return count; Init treats a
			// saved ReturnCount above 0 as not yet able to sortie.
			status.CanSortieInterval = remainTime;
			
			status.ReturnCount = status.CanSortieInterval;
			
			mIsBlockUI = false;
		}
	}
	
	//プレイヤーのパラメーター上昇ボタン
	public void LevelUpStrength(int id)
	{
		SaveInfos saveInfos = mSaveInfos;

		PlayerStatus status = mPlayerStatusList[id];
		
		// The cost depends on the current level, read before any change.
		int cost = status.GetStrengtheningCost(status.StrengthLevel);
		
		//キャラのレベル上昇実行条件チェック
		bool flag =
			!mIsJumpingEnemy
			 && !mIsBlockUI
			 && !IsLockSortie
			 && mFieldEnemy != null
			 && GameStatus == GameState.ON_GAME
			 && status.Status != (int)PlayerObject.BattleStatus.DEAD
			 && (MaskUI & (Battle.Const.MASK_UI_CHARACTER_PANEL_0 << status.Id)) == 0
			 && cost <= saveInfos.SummonPoints;
		
		// The mask bit is per character: for Id 2 it is the bit two places above
		// MASK_UI_CHARACTER_PANEL_0. A cost of 40 with 35 summon points fails and plays the NG
		// sound.
		if(flag)
		{
			// When every check passes but the character is off the field, nothing happens and no
			// sound plays.
			if(status.IsOnField)
			{
				//レベル上昇
				status.StrengthLevel++;
				
				//サモンポイント減少
				saveInfos.SummonPoints -= cost;
				
				// The points were taken from mSaveInfos, the SaveInfos object Init kept and the
				// supporter button also writes to; the rank-up effect then plays on the character.
				PlayParamFluctuateEffect(status.Controller, "CharacterRankUp");
				
				// コネキャラ補正更新
				UpdateUnisonParams();

				// 攻撃移動補正更新
				UpdateMovePointDecrease();
					
				//SE
				SoundManager.Play(SoundID.SE_0031, false, (int)SoundManager.PlayID.FirstPlay);
			}
		}
		else
		{
			//NG音
			SoundManager.Play(SoundID.SE_0007, false, (int)SoundManager.PlayID.FirstPlay);
		}
	}
}
