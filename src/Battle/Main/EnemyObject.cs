/*
 * Drives one enemy in battle. StartListening loads its data from the scene, builds a weighted
 * attack lottery and registers a per-frame loop that applies queued state changes, fires animator
 * triggers and runs the delegate for the current BattleStatus. The same loop ticks confusion,
 * poison and blind effects and hands finished ones back to the scene's manager. Attack resolves a
 * chosen EnemyAttack against the player slots, covering blind misses, slot shuffles, damage
 * popups, vitality-triggered player states and special-skill stat changes. The state delegates
 * move between states by queuing through ChangeState or FourceChangeState.
 */
using System;
using System.Collections.Generic;
using UniLinq;
using UnityEngine;
using UniRx;

namespace Battle.Main
{
	public class EnemyObject : BattleObject
	{
		/// <summary>
		/// Values index both mKeyNameList and mStateDelegateList, so entries in those arrays must
		/// stay in this order.
		/// </summary>
		public enum BattleStatus
		{
			UNKNOWN = -1,
			SORTIE = 0,
			WAIT,
			ATTACK,
			SPECIAL_ATTACK,
			STUN,
			DEAD,
			MOVE_ATTACK,
			MOVE,
			MOVE_REVERSE
		}

		protected const int CHARACTER_DEPTH_BASE = 160;

		/// <summary>
		/// The six field slots; Attack picks shuffle destinations from the empty ones.
		/// </summary>
		protected static readonly short[] PLACE_LIST = new short[] { 0, 1, 2, 3, 4, 5 };
		
		
		protected EnemyStatus mEnemyStatus;
		
		/// <summary>
		/// Each byte is an index into EnemyAttackList, repeated Ratio times, so a uniform pick over
		/// the table is weighted by Ratio.
		/// </summary>
		protected byte[] mAttackLotteryTbl;
		protected int mAttackLotteryTblLength;
		protected EnemyAttack mEnemyAttack;
		
		protected float mWaitTime;
		protected float mWaitStartTime;

		/// <summary>
		/// Time.time at the end of the previous frame's effect pass, used to push effect start
		/// times forward while effects are paused.
		/// </summary>
		protected float preTime;

		protected List<StatusEffect> mStatusEffectList = new List<StatusEffect>();
		public List<StatusEffect> StatusEffectList { get { return mStatusEffectList; } }
		
		protected bool mLockAnimation;
		public bool LockAnimation { set { mLockAnimation = value; } }
		public EnemyAttack EnemyAttack { get { return mEnemyAttack; } }
		public bool IsLockAttack { get { return mIsLockAttack; } }
		public float BlindMissRate { get { return mBlindMissRate; } }
		
		
		public void StartListening(int enemyId, BattleObject controller, BattleStatus initState)
		{
			BattleMainScene instance = BattleMainScene.Instance;
			
			//データ取得
			EnemyStatus enemy = mEnemyStatus = instance.EnemyStatusList[enemyId];
			
			mId = enemy.Id;
			UpdateDepth(CHARACTER_DEPTH_BASE);
			//各パラメータの初期化.
			Initialize((int)initState, enemy, controller);

			// ATTACK and SPECIAL_ATTACK have empty names here; on entering ATTACK the trigger
			// comes from the attack chosen by the lottery instead.
			SetMotionKeyNameList(new string[] {
				enemy.MotionSortie,
				enemy.MotionWait,
				string.Empty,
				string.Empty,
				enemy.MotionStun,
				enemy.MotionDie,
				"MoveAttack",
				"MoveStart",
				"MoveReverse",
			});
			//アニメーションマネージャー.
			SetStateDelegateList(new Action<BattleMainScene, bool>[] {
				StateSotieDelegate,		//出現.
				StateWaitDelegate,		//待機.
				StateAttackDelegate,	//攻撃.
				StateAttackDelegate,	//スペシャル攻撃.
				StateStunDelegate,		//ひるみ.
				StateDeadDelegate,		//死亡.
				StateMoveAttackDelegate,//ダッシュ攻撃.
				StateMoveDelegate,		//ダッシュ移動.
				StateMoveReverseDelegate,//復帰
			});

			int tblIndex = 0;
			int attackCount = enemy.EnemyAttackList.Count;
			// Example: ratios 3 and 1 give a four-byte table [0,0,0,1], so attack 0 is chosen
			// three times in four.
			mAttackLotteryTbl = new byte[enemy.EnemyAttackList.Select<EnemyAttack, int>(i => i.Ratio).Sum()];

			mAttackLotteryTblLength = mAttackLotteryTbl.Length;

			for (int i = 0; i < attackCount; i++)
			{
				EnemyAttack attack = enemy.EnemyAttackList[i];
				short ratio = attack.Ratio;
				for (int j = 0; j < ratio; j++)
				{
					mAttackLotteryTbl[tblIndex + j] = (byte)i;
				}
				tblIndex += attack.Ratio;
			}

			StartListening(main =>
			{
				if(!mLockAnimation)
				{
					if(0 < enemy.Hp && !main.IsExecSkillChain && !main.IsSkillChainAttacking
					   && !main.IsJumpingEnemy && Const.MOVE_POINT_MAX <= enemy.MovePoint
					   && !mIsLockAttack)
					{
						// A full move gauge on a living enemy asks the scene to start a dash
						// attack.
						main.RequestMoveAttack();
					}
					string tempKeyName = string.Empty;
					bool isChangeState = false;
					
					//死亡判定.
					if(0f >= enemy.Hp && (int)BattleStatus.DEAD != mStatus && !main.IsLockAction)
					{
						// When the mask bit for enemy death is set, HP is held at 1 instead, so
						// the enemy cannot die.
						if (0 == (main.MaskFunction & Const.MASK_FUNCTION_ENEMY_DIE))
						{
							FourceChangeState((int)BattleStatus.DEAD);
						}
						else
						{
							enemy.Hp = 1;
						}
					}

					if(BattleMainScene.GameState.ON_GAME != main.GameStatus || (int)BattleStatus.WAIT != enemy.Status
					   || main.IsJumpingEnemy || main.IsLockAction || mIsLockAttack)
					{
						// Moving LastAttackTime forward by the frame time keeps the attack timer
						// still while the game is not running, the enemy is not waiting or actions
						// are locked.
						enemy.LastAttackTime += Time.deltaTime;
					}
					
					if (mCanChangeStatus && mNextStatus != mStatus)
					{
						// The shared status data is updated with the state, and mCanChangeStatus
						// is cleared so that later requests wait until a delegate allows the next
						// change.
						enemy.Status = mStatus = mNextStatus;
						mCanChangeStatus = false;
						isChangeState = true;

						if(mStatus == (int)BattleStatus.ATTACK)
						{
							// Integer Random.Range excludes the upper bound, so every table index
							// can be drawn.
							int ratioId = UnityEngine.Random.Range(0, mAttackLotteryTblLength);
							EnemyAttack attack = mEnemyAttack = enemy.EnemyAttackList[mAttackLotteryTbl[ratioId]];
							mEnemyAttack.AttackId = mAttackLotteryTbl[ratioId];
							tempKeyName = attack.Motion;
						}
						else
						{
							tempKeyName = mKeyNameList[mStatus];
						}
						
						mAnimator.SetTrigger(tempKeyName);
						mAnimStartTime = Time.time;
					}
					// The delegate runs every frame; isChangeState is true only on the frame the
					// state was entered.
					mStateDelegateList[mStatus](main, isChangeState);
				}

				//ステータス異常エネミー攻撃可能判定
				mStatusEffectList.ForEach(e=>{
					float currentTime = Time.time;
					// On its first frame an effect records its start time and applies its flag:
					// confusion locks attacks, poison marks the enemy, blind sets the miss rate
					// from Param as a percentage.
					if(false == e.IsInitialized)
					{
						e.StartTime = currentTime;
						e.IsInitialized = true;
						switch (e.State)
						{
							case (int)Const.SpecialSkillEffect.CONFUSION:
							mIsLockAttack = true;
							break;
							case (int)Const.SpecialSkillEffect.POISON:
							mEnemyStatus.IsPoison = true;
							break;
							case (int)Const.SpecialSkillEffect.BLIND:
							mBlindMissRate = e.Param / 100f;
							break;
						}
					}
					else if(true == e.IsInitialized && currentTime - e.StartTime >= e.TimeLength || enemy.Hp <= 0)
					{
						//復帰
						e.IsComplete = true;
						e.DestroyObject();
						switch (e.State)
						{
							case (int)Const.SpecialSkillEffect.CONFUSION:
							mIsLockAttack = false;
							break;
							case (int)Const.SpecialSkillEffect.POISON:
							mEnemyStatus.IsPoison = false;
							break;
							case (int)Const.SpecialSkillEffect.BLIND:
							mBlindMissRate = 0;
							break;
						}
					}
					else
					{
						//状態異常付与
						switch (e.State)
						{
							case (int)Const.SpecialSkillEffect.CONFUSION:
							if(false == mIsLockAttack)
							{
								mIsLockAttack = true;
							}
							break;
							case (int)Const.SpecialSkillEffect.POISON:
							if(false == main.IsLockUpPoint
							   && BattleMainScene.GameState.ON_GAME == main.GameStatus
							   && !main.IsShuffling)
							{
								// Damage builds up as a fraction and only whole points are
								// subtracted, keeping the remainder. Example: MaxHp 1000 and Param
								// 5 give 50 HP per second; at 0.016 s frames that adds 0.8, then
								// 1.6, so 1 is taken and 0.6 carries over.
								mPoisonDamageTemp += (int)enemy.MaxHp * (e.Param / 100f) * Time.deltaTime;
								if(1f <= mPoisonDamageTemp)
								{
									enemy.Hp -= (int)mPoisonDamageTemp;
									mPoisonDamageTemp -= (int)mPoisonDamageTemp;
								}
							}
							if(false == enemy.IsPoison)
							{
								enemy.IsPoison = true;
							}
							break;
							case (int)Const.SpecialSkillEffect.BLIND:
							if(0 == mBlindMissRate)
							{
								mBlindMissRate = e.Param / 100f;
							}
							break;
						}
						
						//ポイントロック中は持続ターンを増やさない
						if(true == main.IsLockUpPoint || BattleMainScene.GameState.ON_GAME != main.GameStatus || main.IsShuffling)
						{
							// Shifting StartTime by the elapsed frame time freezes the effect's
							// remaining duration while points are locked, the game is not running
							// or the board is shuffling.
							e.StartTime += (currentTime - preTime);
						}
					}
				});
				preTime = Time.time;
				// Finished effects go back to the scene's manager before they are filtered out of
				// the list.
				mStatusEffectList.Where(a => a.IsComplete).ToList()
				.ForEach(a => main.StatusEffectManager.FreeObject(a));

				mStatusEffectList = mStatusEffectList.Where(a => !a.IsComplete).ToList();
			});
		}
		
		public void Attack(EnemyAttack enemyAttack)
		{
			const int playerSpecialAttackStatus = 5;

			BattleMainScene main = BattleMainScene.Instance;
			
			//状態情報.
			PlayerStatus[] fieldInfo = main.FieldInfo;
			EnemyStatus fieldEnemy = main.FieldEnemy;
			List<PlayerStatus> fieldPlayers = main.FieldPlayers;

			bool isSkillLock = false;
			
			//リーダースキル.
			LeaderSkill leaderSkill = main.LeaderSkill;
			
			//盲目判定
			float isMiss = 0;
			if(0 < mBlindMissRate)
			{
				do
				{
					// The float Random.Range can return 1, which is drawn again. Example: rate 0.3
					// hits when the draw is below 0.7.
					isMiss = UnityEngine.Random.Range(0f, 1f);
				}while(isMiss == 1);//1-確率以下のとき、攻撃が当たっていた。確率0の時1なので、除外。
			}

			if (0 == (main.MaskFunction & Const.MASK_FUNCTION_ENEMY_SHUFFLE_ATTACK) && isMiss < 1 - mBlindMissRate // 威嚇無効スキル
			    && UnityEngine.Random.Range(0f, 1f) <= enemyAttack.ShuffleRate
			    && !main.IsLockAction && !main.IsRotating)
			{
				// Only slots hit by this attack that hold a player are shuffled.
				short[] affectDir = enemyAttack.Direction.Where(dir => null != fieldInfo[dir]).ToArray();
				if(0 < affectDir.Length)
				{
					// Destinations are the empty slots plus the affected ones, in random order.
					var indices = PLACE_LIST.Where(i => null == fieldInfo[i]).Union(affectDir).OrderBy(i => Guid.NewGuid()).ToList();
					var queue = new Queue<short>(indices);
					Dictionary<short, short> places = new Dictionary<short, short>();
					foreach(short affect in affectDir)
					{
						var shuffleElem = queue.Dequeue();
						// A destination equal to the slot itself goes back to the end of the queue
						// and the next one is taken; only one retry is made.
						if(shuffleElem == affect)
						{
							queue.Enqueue(shuffleElem);
							shuffleElem = queue.Dequeue();
						}
						places.Add(affect, shuffleElem);
					}
					main.RequestShuffle(places);
					// A shuffle stops this attack from also forcing players into the vitality
					// state.
					isSkillLock = true;
				}
			}

			if(main.IsSpecialSkillAttackSection && isMiss < 1 - mBlindMissRate )
			{
				isSkillLock = true;
			}

			foreach(var dir in enemyAttack.Direction)
			{
				PlayerStatus player = fieldInfo[dir];
				short atkCount = enemyAttack.AttackCount;
				for(int i = 0; i < atkCount; ++i)
				{
					if(null != player)
					{
						PlayerObject controller = (PlayerObject)player.Controller;
						// A miss still runs the loop but deals 0, which shows the "miss" sprite
						// instead of a number.
						int damage = (isMiss < 1 - mBlindMissRate)?player.Attacked(fieldEnemy, player, enemyAttack.AttackRate):0;
						
						// Each hit's popup is delayed by i times 700 ms, so repeated hits on one
						// player appear 0.7 s apart.
						Observable.Interval(TimeSpan.FromMilliseconds(i * 700)).Take(1)
						.Subscribe(a => {if(null != controller)
						{
							var popup = main.DamagePopupManager.GetNextInstance();
							if(null != popup)
							{
								if(0 < damage)
								{
									popup.Show(damage, player.Controller.gameObject, false);
								}
								else
								{
									popup.ShowSprite(player.Controller.gameObject, "miss");
								}
							}
						}}).AddTo(mEventResources);
						
						if(0 < player.Hp && !isSkillLock)
						{
							int targetVitality = player.MaxVitality;
							for(int j = 0; j < player.IsAffectedLeaderSkill.Length; ++j)
							{
								if(player.IsAffectedLeaderSkill[j] && (int)Const.LeaderSkillEffect.VITALITY_UP == leaderSkill.Effect[j])
								{
									// VITALITY_UP raises the vitality threshold by multiplication for
									// each matching leader skill.
									targetVitality = (int)(targetVitality * leaderSkill.EffectParam[j]);
								}
							}
							
							// When vitality reaches the threshold it is reset, and the player is
							// forced into state 5 unless it is in state 0 or already in state 5.
							if(targetVitality <= player.Vitality)
							{
								player.Vitality = 0;
								player.LastAttackTime = Time.time;
								if (0 != player.Status && playerSpecialAttackStatus != player.Status)
								{
									controller.FourceChangeState(playerSpecialAttackStatus);
								}
							}
						}
					}
				}
			}
			if(null != fieldEnemy && enemyAttack.IsSpcialAttack && isMiss < 1 - mBlindMissRate)
			{
				for(int i = 0; i < enemyAttack.SpecialAttack.Effect.Length; ++i)
				{
					float param = enemyAttack.SpecialAttack.EffectParam[i];
					int effect = enemyAttack.SpecialAttack.Effect[i];
					// The effect code indexes this array, codes 0 to 6. It is rebuilt on each pass
					// so the lambdas capture that pass's param.
					System.Action[] attackEffects = new System.Action[]
					{
						() => {//自身のスペシャルスキル攻撃に応じた攻撃力変動	1.n倍
							fieldEnemy.Attack *= param;
							main.FluctuateEffectPlayCharacters.Add(fieldEnemy.Controller);
							main.FluctuateEffectTrigger = 1 < param ? "AttackUp" : "AttackDown";
						},
						() => {//自身のスペシャルスキル攻撃に応じた防御力変動	1.n倍
							fieldEnemy.Defence *= param;
							main.FluctuateEffectPlayCharacters.Add(fieldEnemy.Controller);
							main.FluctuateEffectTrigger = 1 < param ? "DefenseUp" : "DefenseDown";
						},
						() => {//自身のスペシャルスキル攻撃に応じた速さ変動
							// Agility is the wait between attacks, so dividing by a param above 1
							// shortens it, which matches the "AttackSpeedUp" trigger.
							fieldEnemy.Agility /= param;
							main.FluctuateEffectPlayCharacters.Add(fieldEnemy.Controller);
							main.FluctuateEffectTrigger = 1 < param ? "AttackSpeedUp" : "AttackSpeedDown";
						},
						() => {//スペシャルスキル攻撃を受けたキャラクターの攻撃	攻撃力1.n倍
							fieldPlayers.FindAll(p => IsSpecialAttackTarget(p.Id, enemyAttack))
							.ForEach(p => {p.Attack *= param; main.FluctuateEffectPlayCharacters.Add(p.Controller); main.FluctuateEffectTrigger = "AttackDown";});
						},
						() => {//スペシャルスキル攻撃に応じた防御力ダウン	防御力1.n倍
							fieldPlayers.FindAll(p => IsSpecialAttackTarget(p.Id, enemyAttack))
							.ForEach(p => {p.Defence *= param; main.FluctuateEffectPlayCharacters.Add(p.Controller); main.FluctuateEffectTrigger = "DefenseDown";});
						},
						() => {//スペシャルスキル攻撃に応じた速さダウン
							fieldPlayers.FindAll(p => IsSpecialAttackTarget( p.Id, enemyAttack))
							.ForEach(p => {p.Agility /= param; main.FluctuateEffectPlayCharacters.Add(p.Controller); main.FluctuateEffectTrigger = "AttackSpeedDown";});
						},
						() => {//自身のスペシャルスキル攻撃に応じた回復	最大HPのn倍回復
							fieldEnemy.Hp += (int)fieldEnemy.MaxHp * param;
							main.FluctuateEffectPlayCharacters.Add(fieldEnemy.Controller);
							main.FluctuateEffectTrigger = "HpUp";
							// Healing is capped at MaxHp.
							if((int)fieldEnemy.MaxHp < fieldEnemy.Hp)
							{
								fieldEnemy.Hp = (int)fieldEnemy.MaxHp;
							}
						},
					};
					attackEffects[effect]();
				}
			}
		}
		
		/// <summary>
		/// True when any occupied slot targeted by the attack holds the player with this id.
		/// </summary>
		protected bool IsSpecialAttackTarget(int id, EnemyAttack enemyAttack)
		{
			PlayerStatus[] fieldInfo = BattleMainScene.Instance.FieldInfo;
			foreach(var dir in enemyAttack.Direction)
			{
				PlayerStatus player = fieldInfo[dir];
				
				if(null == player)
					continue;
				
				if(player.Id == id)
					return true;
			}
			
			return false;
		}
		
		//****************************************
		// 状態遷移一般
		//----------------------------------------
		#region 状態遷移状態遷移一般
		
		//出現.
		protected void StateSotieDelegate(BattleMainScene main, bool isChangeState)
		{
			if(false == isChangeState)
			{
				AnimatorStateInfo stateInfo = mAnimator.GetCurrentAnimatorStateInfo(0);
				float animTime = stateInfo.length;
				
				if(mAnimStartTime + animTime < Time.time)
				{
					// After the sortie animation the attack timer restarts, WAIT is queued and
					// mLockAnimation stops the state block of the loop until LockAnimation is set
					// false.
					mCharacterStatus.LastAttackTime = Time.time;
					ChangeState((int)BattleStatus.WAIT);
					mCanChangeStatus = true;
					mLockAnimation = true;
				}
			}
		}
		//待機.
		protected void StateWaitDelegate(BattleMainScene main, bool isChangeState)
		{
			if(main.IsLockAction)
			{
				main.Ground.SetScrollSpeed(0, true);
			}
			else
			{
				main.Ground.SetScrollSpeed(1, true);
			}
			EnemyStatus enemyStatus = mEnemyStatus;
			// Example: Agility 3 and LastAttackTime 10 allow an attack once Time.time reaches 13,
			// later if paused frames moved LastAttackTime forward.
			if(0 < main.FieldPlayers.Count && false == main.IsTutorialLock && false == main.IsExecEnemyMove
			   && enemyStatus.Agility <= Time.time - enemyStatus.LastAttackTime && BattleMainScene.GameState.ON_GAME == main.GameStatus
			   && !main.IsLockAction && !mIsLockAttack)
			{
				ChangeState((int)BattleStatus.ATTACK);
				mCanChangeStatus = true;
			}
		}
		//攻撃.
		protected void StateAttackDelegate(BattleMainScene main, bool isChangeState)
		{
			main.Ground.SetScrollSpeed(1, true);
			if(isChangeState)
			{
				// A shuffle attack plays its own sound in place of the normal start sound.
				if(0f < mEnemyAttack.ShuffleRate)//防御値無視攻撃(シャッフル)
				{
					SoundManager.Play(SoundID.SE_0028, false, 2);
				}
				else
				{
					PlayAttackStartSound();
				}
				main.SetAttributeToPlayer(mEnemyStatus, mEnemyAttack, false);
				SetEnemyAttackHitSound(mEnemyAttack);
			}
			else
			{
				EnemyStatus enemyStatus = mEnemyStatus;
				
                //条件:現在のアニメーション再生が終わるまで待機。
                AnimatorStateInfo stateInfo = mAnimator.GetCurrentAnimatorStateInfo(0);
                float animTime = stateInfo.length;
                if(mAnimStartTime + animTime < Time.time)
                {
                    enemyStatus.LastAttackTime = Time.time;
                    
                    // WAIT is queued only when nothing else has been requested, so a stun or death
                    // forced during the attack is kept.
                    if(((int)BattleStatus.ATTACK == mNextStatus && (int)BattleStatus.ATTACK == mStatus)
					   || ((int)BattleStatus.SPECIAL_ATTACK == mNextStatus && (int)BattleStatus.SPECIAL_ATTACK == mStatus))
                    {
                        ChangeState((int)BattleStatus.WAIT);
                    }
                    mCanChangeStatus = true;
                }
			}
		}
		//ひるみ.
		protected void StateStunDelegate(BattleMainScene main, bool isChangeState)
		{
			main.Ground.SetScrollSpeed(0, true);
			if(false == isChangeState)
			{
				//条件:ひるみ時間が経過するまで待機。
				if(Const.STUN_TIME < Time.time - mAnimStartTime)
				{
					FourceChangeState((int)BattleStatus.WAIT);
				}
			}
		}
		//死亡.
		protected void StateDeadDelegate(BattleMainScene main, bool isChangeState)
		{
			if(isChangeState)
			{
				// All effects are destroyed at once on death, without the per-effect undo steps of
				// the update loop.
				mStatusEffectList.ForEach(e=>{
					e.DestroyObject();
				});
				mStatusEffectList.Clear();
				
				//セーブしているステータス消去
				main.SaveInfos.StatusEffectFlag = null;
				
				//最終ボスのデスシーンスロー開始
				if(main.CurrentEnemyIndex + 1 == main.EnemyStatusList.Count())
				{
					main.MaskFunction |= Const.MASK_FUNCTION_SPEED_CHANGE;
					main.IsBossDeadSlow = true;
					if(!main.IsDraggingCharacter)
					{
						Time.timeScale = 0.2f;
					}
				}
				
				main.Ground.SetScrollSpeed(0, true);
				main.IsBlockUI = true;
				main.FieldEnemy.AttributeAnimator.gameObject.SetActive(false);
				main.ClearFieldEnemyInfo();
				main.EnemyDropItemRank = mEnemyStatus.DropItemRank;
				SoundManager.Play(SoundID.SE_0037, false, 2);
				
				// The object is destroyed 3 seconds later, after the scene's reference to it is
				// cleared.
				Observable.Interval(TimeSpan.FromSeconds(3)).Take(1)
				.Subscribe(t => {
                    main.ClearCurrentEnemyObject();
				    UnityEngine.Object.Destroy(this.gameObject);
				}).AddTo(mEventResources);
			}
		}
		//ダッシュ攻撃
		protected void StateMoveAttackDelegate(BattleMainScene main, bool isChangeState)
		{
			if(isChangeState)
			{
				main.Ground.SetScrollSpeed(0, true);
				// A dash attack passes no attack data and sets the move flag; the hit sound uses
				// the most recently chosen attack.
				main.SetAttributeToPlayer(mEnemyStatus, null, true);
				SetEnemyAttackHitSound(mEnemyAttack);
			}
			else
			{
				//条件:現在のアニメーション再生が終わるまで待機。
				AnimatorStateInfo stateInfo = mAnimator.GetCurrentAnimatorStateInfo(0);
				float animTime = stateInfo.length;
				if(mAnimStartTime + animTime < Time.time)
				{
					FourceChangeState((int)BattleStatus.MOVE);
					mCanChangeStatus = true;
					// When the dash animation ends the enemy moves to MOVE and the scene applies
					// its move stun.
					main.MoveStun();
				}
			}
		}
		//ダッシュ移動
		protected void StateMoveDelegate(BattleMainScene main, bool isChangeState)
		{
			if(isChangeState)
			{
				// Entry only plays the sound; the end check starts on the next frame.
				SoundManager.Play(SoundID.SE_0027, false, 2);
				return;
			}
			
			EnemyStatus enemyStatus = mEnemyStatus;
			
			//条件:現在のアニメーション再生が完了。
			AnimatorStateInfo stateInfo = mAnimator.GetCurrentAnimatorStateInfo(0);
			float animTime = stateInfo.length;
			
			if(mAnimStartTime + animTime < Time.time)
			{
				enemyStatus.LastAttackTime = Time.time;
				FourceChangeState((int)BattleStatus.WAIT);
				mCanChangeStatus = true;
				
				// Leaving the dash clears the scene's jump state, which otherwise blocks new dash
				// requests and keeps the attack timer paused.
				main.SetEnemyJumpState(false);
				return;
			}
		}

		protected void StateMoveReverseDelegate(BattleMainScene main, bool isChangeState)
		{
			if(false == isChangeState)
			{
				AnimatorStateInfo stateInfo = mAnimator.GetCurrentAnimatorStateInfo(0);
				float animTime = stateInfo.length;

				if(mAnimStartTime + animTime < Time.time)
				{
					mCharacterStatus.LastAttackTime = Time.time;
					ChangeState((int)BattleStatus.WAIT);
					mCanChangeStatus = true;
				}
			}
		}
		#endregion
		//****************************************
		// 状態遷移一般
		//----------------------------------------
		
		public void MoveEnd()
		{
			// Ends a move at once without waiting for the animation, clearing the jump flag
			// directly.
			mEnemyStatus.LastAttackTime = Time.time;
			FourceChangeState((int)BattleStatus.WAIT);
			mCanChangeStatus = true;
			
			BattleMainScene.Instance.IsJumpingEnemy = false;
		}

		public void PlayAttackStartSound()
		{
			// An attack covering all six slots uses a separate start sound.
			if(6 == mEnemyAttack.Direction.Length)
			{
				SoundManager.Play(SoundID.SE_0026, true, 2);
			}
			else
			{
				SoundManager.Play(SoundID.SE_0025, true, 2);
			}
		}

		protected void SetEnemyAttackHitSound(EnemyAttack attackInfo)
		{
			// A null attack, as in some dash attacks, gives the normal hit sound.
			mEnemyStatus.IsStrongDamageSound = (null != attackInfo && 6 == attackInfo.Direction.Length);

		}
	}
}
