/*
 * Runs one player character as a state machine over BattleStatus. StartListening binds the
 * character to its PlayerStatus and installs a callback that applies poison damage, leader,
 * supporter and field-effect HP scaling and buff timers, forces WAIT then DEAD on zero HP, commits
 * a pending mNextStatus by firing an Animator trigger, and then runs the current state's delegate.
 * The motion-name and delegate lists are indexed by BattleStatus value, so both must keep the
 * enum's order. Moves between stand positions use iTween, whose completion calls MoveReset to
 * restore the Animator and pick the next state, while shuffles animate inside
 * StateShuffleDelegate.
 */
using System;
using UnityEngine;
using UniLinq;
using Battle.Main;

namespace Battle.Main
{
	// 自キャラ用オブジェクト.
	public class PlayerObject : BattleObject {
		/// <summary>
		/// Values double as indexes into the lists registered in StartListening, so the order from
		/// SORTIE (0) to MOVE_REVERSE_END (11) must match those arrays; UNKNOWN (-1) has no entry.
		/// </summary>
		public enum BattleStatus {
			UNKNOWN = -1,
			SORTIE,						// 出撃中.
			WAIT,						// 待機中.
			ATTACK,						// 攻撃中.
			SPECIAL_SKILL,				// 特殊技.
			COOP_ATACK,					// 共鳴技.
			STUN,						// 気絶中.
			SHUFFLE,					// 交代中.
			ROTATE,						// 回頭.
			DEAD,						// 死亡
			MOVE,						// ボタンイベントキャラクター移動.
			MOVE_REVERSE_START,			// ボタンイベントキャラクター反転開始.
			MOVE_REVERSE_END,			// ボタンイベントキャラクター反転終了.
		};
		/// <summary>
		/// Both tables are indexed by positionId, so valid stand positions are 0 through 5; for
		/// example position 3 finds the circle object "3_Front" and passes depth base 200 to
		/// UpdateDepth.
		/// </summary>
		protected readonly string[] CIRCLE_NAMES = new[] { "0_Behind", "1_Side", "2_Front", "3_Front", "4_Side", "5_Behind" };
		protected readonly int[] CHARACTER_DEPTH_BASE = new[] { 0, 40, 120, 200, 240, 80 };

		// Exposes the animator to the outside
		public Animator Animator { get { return mAnimator; } }

		// キャラクターステータスの参照.
		public PlayerStatus PlayerStatus { get { return mPlayerStatus; } }
		
		//---------------------------------------------------------------
		// Member variables
		//---------------------------------------------------------------
		protected int mPositionId;						// 立ち位置ID.
		protected PlayerStatus mPlayerStatus;			// キャラクターステータス.
		protected bool mIsFourceWait;					// 立ち位置を再調整するかどうか.
		/// <summary>
		/// Set by MoveReset when a tween finishes and cleared on read by GetMoveEnd, so each
		/// completed move reports true once.
		/// </summary>
		protected bool mMoveEnd;						// フィールドへの移動終了.
		/// <summary>
		/// While true, the StartListening callback commits no state change, StateWaitDelegate
		/// starts no attack and the attack, special-skill and chain delegates do not finish;
		/// MoveToStandPosition sets it and MoveReset clears it.
		/// </summary>
		protected bool mRotating;						// 回頭中.
		protected GameObject mShuffleTargetPosition;	// シャッフル移動先.
		protected Vector3 mShuffleVec = new Vector3();	// シャッフル移動ベクトル.
		protected Vector3 mMovingPos = new Vector3();	// 交代中の座標保持 (transform.positionのYは使い捨てなので保持が必要).
		/// <summary>
		/// mHeight and mTime are set to 0.3 each on the first SHUFFLE frame; they give the peak of
		/// the hop and its duration in seconds.
		/// </summary>
		protected float mHeight;						// シャッフル移動中の高さ.
		protected float mTime;              			// シャッフル移動にかかる時間.
		//---------------------------------------------------------------
		/// <summary>
		/// 交代用に初期化.
		/// </summary>
		/// <param name="playerId">キャラクターID.</param>
		public void StartListening(int playerId, int initMotionId, int positionId, BattleObject controller)
		{
			// The list entry, mPlayerStatus and the lambda's captured player are the same object,
			// so changes made here are visible wherever that PlayerStatus is read.
			PlayerStatus player = mPlayerStatus = BattleMainScene.Instance.PlayerStatusList[playerId];
			player.PositionId = positionId;						// キャラクター番号
			// 深度調整.
			UpdateDepth(CHARACTER_DEPTH_BASE[positionId]);
			mId = playerId;
			mPositionId = positionId;
			Initialize(initMotionId, player, controller);
			// モーションの登録.
			SetMotionKeyNameList (new[]{player.MotionSortie, player.MotionWait, player.MotionAttack, player.MotionSpecialAttack, player.MotionUnisonAttack, player.MotionStun, "Shuffle{0}", player.MotionWait,player.MotionDie,"MoveStart","MoveReverseStart","MoveReverseEnd"});
			// Same order as the motion list; ROTATE also runs StateWaitDelegate, which starts no
			// attack while mRotating is set.
			SetStateDelegateList (new Action<BattleMainScene,bool>[]{
				StateSotieDelegate, StateWaitDelegate, StateAttackDelegate, StateSpecialSkillDelegate,
				StateSkillChainDelegate, StateStunDelegate, StateShuffleDelegate, StateWaitDelegate,StateDeadDelegate,StateMoveDelegate,
				StateMoveReverseStartDelegate,StateMoveReverseEndDelegate
			});//行動状態更新デリゲートの登録

			// Everything before the state-change block runs only during ON_GAME, while the zero-HP
			// check, the state commit and the state delegate run on every call.
			StartListening (main => {
				if (main.GameStatus == BattleMainScene.GameState.ON_GAME) {
					// 毒処理
					// キャラクタに付与されている場の効果の確認.
					for( int i = 0; i < player.IsAffectedFieldEffect.Length; i++ ) {
						FieldEffect fieldEffect = main.Context.StageInfo.FieldEffects[i];
						// 毒・被ダメージUP処理
						if (player.IsAffectedFieldEffect[i] && fieldEffect.EffectID == (int)BattleMainScene.FieldEffect.POISON && main.FieldEnemy != null && !main.IsLockUpPoint &&
							main.GameStatus == BattleMainScene.GameState.ON_GAME && main.IsShuffling == false)
						{
							// 経過時間により体力を減少させる
							mPoisonDamageTemp += (int)player.MaxHp * ((float)fieldEffect.EffectParam/100.0f) * Time.deltaTime;
							if(mPoisonDamageTemp >= 1.0f)
							{
								int damage = (int)mPoisonDamageTemp;
								player.Hp -= damage;
								mPoisonDamageTemp -= damage;
							}
						}
					}
					// リーダーとサポーターによるHP増減.
					LeaderSkill leader = main.Context.StageInfo.LeaderSkill;
					LeaderSkill supporter = main.Context.StageInfo.SupporterSkill;
					// Leader conditions are re-evaluated only when Hp changed since the last call.
					// Cond 0 compares the HP ratio with CondParam: Hp 300 of MaxHp 1000 gives 0.3,
					// which enables the skill for a CondParam of 0.5 and disables it for 0.25.
					if (player.Hp != player.PrevHp) {
						for (int j = 0; j < leader.Cond.Count(); j++) {
							// HPの減少確認.
							if (leader.Cond [j] == 0) {
								// 体力を計算.
								if ((float)player.Hp / (int)player.MaxHp <= leader.CondParam [j]) {
									player.IsAffectedLeaderSkill[j] = true;
								} else {
									player.IsAffectedLeaderSkill[j] = false;
								}
							}
						}
					}
					player.PrevHp = player.Hp;
					// prevMaxHp lets the code below detect whether a leader HP_UP actually changed
					// MaxHp.
					var prevMaxHp = player.MaxHp;

					// リーダースキルの効果を反映.
					for (int j = 0; j < leader.Cond.Count(); j++) {
						// The leader boost is applied only while IsHpIncreasingLeaderSkill is
						// false, and this callback never clears that flag, so it applies once.
						// Example: EffectParam 1.2 turns MaxHp 1000 and Hp 999 into 1200 and 1198,
						// Hp being truncated to an int.
						if (leader.Effect [j] == (int)Const.LeaderSkillEffect.HP_UP && player.IsAffectedLeaderSkill[j]) {
							if (!player.IsHpIncreasingLeaderSkill) {
								player.MaxHp = player.MaxHp * leader.EffectParam [j];
								player.Hp = (int)((float)player.Hp * leader.EffectParam [j]);
							}
						}
					}
					if (prevMaxHp != player.MaxHp) {
						player.IsHpIncreasingLeaderSkill = true;
					}

					// サポーターの有効状態と体力を確認.
					if( supporter != null ) {
						// The supporter boost is tracked by IsHpIncreasingSupporterSkill: it is
						// multiplied in once when the skill becomes active and divided out once
						// when it stops, e.g. EffectParam 1.5 takes MaxHp 1000 to 1500 and back to
						// 1000. IsAffectedSupporterSkill needs an entry for each supporter
						// condition.
						for (int j = 0; j < supporter.Cond.Count(); j++) {
							// HPの増減の確認.
							if (supporter.Effect [j] == (int)Const.LeaderSkillEffect.HP_UP) {
								if (player.IsAffectedSupporterSkill[j]) {
									if (!player.IsHpIncreasingSupporterSkill) {
										player.MaxHp = player.MaxHp * supporter.EffectParam [j];
										player.Hp = (int)((float)player.Hp * supporter.EffectParam [j]);
										player.IsHpIncreasingSupporterSkill = true;
									}
								} else {
									// 減少していた場合は効果を打ち消す.
									if (player.IsHpIncreasingSupporterSkill) {
										player.MaxHp = player.MaxHp / supporter.EffectParam [j];
										player.Hp = (int)((float)player.Hp / supporter.EffectParam [j]);
										player.IsHpIncreasingSupporterSkill = false;
									}
								}
							}
						}
					}

					// キャラクタに付与されている場の効果の確認.
					for( int i = 0; i < main.Context.StageInfo.FieldEffects.Count(); i++ ) {
						FieldEffect fieldEffect = main.Context.StageInfo.FieldEffects[i];
						// 体力増加処理.
						if (fieldEffect.EffectID == (int)BattleMainScene.FieldEffect.HP_UP) {
							if (player.IsAffectedFieldEffect[i]) {
								if (!player.IsHpIncreasingFieldEffect) {
									// Example: EffectParam 20 scales MaxHp and Hp by 1.2; for
									// HP_DOWN the same value scales by 0.8.
									player.MaxHp = player.MaxHp * ( (float)(100 + fieldEffect.EffectParam) / 100.0f );
									player.Hp = (int)((float)player.Hp * ( (float)(100 + fieldEffect.EffectParam) / 100.0f ) );
									player.IsHpIncreasingFieldEffect = true;
								}
							}
						} else if (fieldEffect.EffectID == (int)BattleMainScene.FieldEffect.HP_DOWN) {
							if (player.IsAffectedFieldEffect[i]) {
								if (!player.IsHpIncreasingFieldEffect) {
									player.MaxHp = player.MaxHp * ( (float)(100 - fieldEffect.EffectParam) / 100.0f );
									player.Hp = (int)((float)player.Hp * ( (float)(100 - fieldEffect.EffectParam) / 100.0f ) );
									player.IsHpIncreasingFieldEffect = true;
								}
							}
						}
					}
					// Buff timers pause while IsLockUpPoint is set, since they count down only
					// inside this branch.
					if (!main.IsLockUpPoint) {
						// 共鳴強化カウントチェック.
						if (player.UnisonUpCount > 0.0f) {
							player.UnisonUpCount -= Time.deltaTime;
							if (player.UnisonUpCount < 0.0f) {
								// カウントが0秒を下回った場合は共鳴強化アビリティで上げていたパラメータを下げる.
								player.UnisonUpCount = 0.0f;
								player.UnisonUpRate = 0.0f;
								// ステータスと共鳴ゲージ倍率を更新.
								main.UpdateUnisonParams();
							}
						}
						// 攻撃力強化カウントチェック.
						if (player.AttackUpCount > 0.0f) {
							player.AttackUpCount -= Time.deltaTime;
							if (player.AttackUpCount < 0.0f) {
								// カウントが0秒を下回った場合は攻撃力強化で上げていたパラメータを下げる.
								player.AttackUpCount = 0.0f;
								player.AttackUpRate = 0.0f;
							}
						}
						// 守備力強化カウントチェック.
						if (player.DefenseUpCount > 0.0f) {
							player.DefenseUpCount -= Time.deltaTime;
							if (player.DefenseUpCount < 0.0f) {
								// カウントが0秒を下回った場合は守備力強化で上げていたパラメータを下げる.
								player.DefenseUpCount = 0.0f;
								player.DefenseUpRate = 0.0f;
							}
						}
						// 素早さ強化カウントチェック.
						if (player.AgilityUpCount > 0.0f) {
							player.AgilityUpCount -= Time.deltaTime;
							if (player.AgilityUpCount < 0.0f) {
								// カウントが0秒を下回った場合は素早さ強化で上げていたパラメータを下げる.
								player.AgilityUpCount = 0.0f;
								player.AgilityUpRate = 0.0f;
							}
						}
					}
				}
		
				// changeState tells the state delegate whether this call entered its state, so
				// entry work runs once.
				bool changeState = false;
				// Zero HP takes two calls: a character in any other state is first forced to WAIT,
				// and only from WAIT is it forced to DEAD; nothing happens while IsLockAction is
				// set or once DEAD.
				if (player.Hp <= 0 && mStatus != (int)BattleStatus.DEAD &&
					(!main.IsLockAction)) {
					// パーティの自動入れ替えの確認（敵が死亡しても次のキャラクターに行かないように）.
					if (mStatus != (int)BattleStatus.WAIT) {
						FourceChangeState((int)BattleStatus.WAIT);
					} else {
						FourceChangeState((int)BattleStatus.DEAD);
					}
				}

				// Pushing LastAttackTime forward by deltaTime keeps Time.time minus LastAttackTime
				// constant, so the attack interval in StateWaitDelegate does not count down while
				// any of these hold.
				if (main.GameStatus != BattleMainScene.GameState.ON_GAME || player.Status != (int)PlayerObject.BattleStatus.WAIT ||
					main.IsJumpingEnemy || main.IsLockAction) {
					player.LastAttackTime += Time.deltaTime;		// 共鳴ゲージの溜まり防止.
				}
				// 状態の切り替え.
				if (mCanChangeStatus && mNextStatus != mStatus && !mRotating) {
					bool canChangeStatus = false;
					// WAIT, SORTIE, DEAD and the two reverse-move states may start with no enemy
					// on the field; any other state waits until FieldEnemy is set.
					if (mNextStatus == (int)BattleStatus.WAIT || mNextStatus == (int)BattleStatus.SORTIE ||
					   mNextStatus == (int)BattleStatus.DEAD || mNextStatus == (int)BattleStatus.MOVE_REVERSE_START ||
					   mNextStatus == (int)BattleStatus.MOVE_REVERSE_END) {
						canChangeStatus = true;
					} else if (main.FieldEnemy != null) {
						canChangeStatus = true;
					}

					if (canChangeStatus ) {
						// 待機モーションの中断.
						if (mStatus == (int)BattleStatus.WAIT) {
							// Clearing the wait trigger keeps a queued wait motion from firing
							// after the character has left WAIT.
							mAnimator.ResetTrigger(GetMotionKeyName((int)BattleStatus.WAIT, mPositionId, 0));
						}
						player.Status = mStatus = mNextStatus;
						mCanChangeStatus = false;
						changeState = true;
						// 戦闘開始時の技構えは1体目のみ.
						if (mStatus == (int)BattleStatus.WAIT || mStatus == (int)BattleStatus.SHUFFLE) {
							mAnimator.SetTrigger( GetMotionKeyName( mNextStatus, mPositionId, 0 ) );
						} else if (mStatus == (int)BattleStatus.SPECIAL_SKILL) {
							mAnimator.SetTrigger( GetMotionKeyName( mNextStatus, player.SpecialSkill.Level, 0 ) );
						} else {
							mAnimator.SetTrigger ( mKeyNameList[mNextStatus] );
						}
						mAnimStartTime = Time.time;		// 状態開始の時間を保存.
					}
				}

				// mStatus indexes the delegate list, so it must hold one of the twelve registered
				// states here; the delegate sees changeState true only on the call that committed
				// it.
				mStateDelegateList[mStatus](main, changeState);
			});
		}

		/// <summary>
		/// 立ち位置を無理矢理変更.
		/// </summary>
		/// <param name="positionId">新しい立ち位置ID.</param>
		public void MoveToStandPosition(int positionId) {
			// Forcing ROTATE with mRotating set blocks state commits and attacks until MoveReset
			// runs from the tween's oncomplete.
			mMoveEnd = false;
			mRotating = true;
			FourceChangeState ((int)BattleStatus.ROTATE);
			string targetPositionName = string.Format ("{0}_StandingPosition", positionId);
			// The target is looked up by name, e.g. position 2 finds "2_StandingPosition", so the
			// scene must contain that object.
			GameObject target = GameObject.Find (targetPositionName);

			// A living character has its Animator switched off and is reparented to the stand
			// position, then tweened there over 0.5 s; a dead one starts no tween, so MoveReset is
			// not reached from here.
			if (mStatus != (int)BattleStatus.DEAD) {
				// モーション名が変わったらそれに応じて修正.
				mAnimator.SetTrigger(string.Format ("Wait{0}", positionId));
				mAnimator.enabled = false;
				this.transform.parent = target.transform;
				iTween.MoveTo (this.gameObject, iTween.Hash ("x", target.transform.position.x, "y", target.transform.position.y, "time", 0.5f, "oncomplete", "MoveReset", "oncompletetarget", this.gameObject));
			} else {
				mAnimator.updateMode = AnimatorUpdateMode.UnscaledTime;
			}

			// スタンスを入れ替える.
			GameObject.Find(CIRCLE_NAMES[positionId]).GetComponent<StandingPosition>().RenewCharacterObject ((PlayerObject)CharacterStatus.Controller);

			// mPositionId and the depth change now, while PlayerStatus.PositionId is updated
			// later, in MoveReset.
			mPositionId = positionId;
			// 深度調整.
			UpdateDepth(CHARACTER_DEPTH_BASE[positionId]);
		}

		/// <summary>
		/// キャラをシャッフルで立ち位置移動.
		/// </summary>
		/// <param name="positionId">新しい立ち位置ID.</param>
		public void ShuffleToStandPosition(int positionId) {
			// Only the target and bookkeeping are set here; the hop itself runs in
			// StateShuffleDelegate, which reads mShuffleTargetPosition.
			FourceChangeState ((int)BattleStatus.SHUFFLE);
			string targetPositionName = string.Format ("{0}_StandingPosition", positionId);
			mShuffleTargetPosition = GameObject.Find (targetPositionName);

			// スタンスを入れ替える.
			GameObject.Find(CIRCLE_NAMES[positionId]).GetComponent<StandingPosition>().RenewCharacterObject ((PlayerObject)CharacterStatus.Controller);
			mPositionId = positionId;
			this.PlayerStatus.PositionId = positionId;
			// 深度調整.
			UpdateDepth(CHARACTER_DEPTH_BASE[positionId]);
			// Resetting LastAttackTime restarts the attack interval after the shuffle.
			mCharacterStatus.LastAttackTime = Time.time;
		}

		// 味方キャラを指定オブジェクトの座標へ移動.
		public void MoveToPanel(GameObject panelObj) {
			// Unlike MoveToStandPosition, this sets no ROTATE state or mRotating; the 0.3 s tween
			// ends in MoveReset, which sets mMoveEnd for GetMoveEnd.
			mMoveEnd = false;
			mAnimator.enabled = false;
			mEventResources.Dispose ();
			// ビューポートの外に抜けてしまうため.
			gameObject.AddComponent<UIPanel>().depth = 150;
			iTween.MoveTo (this.gameObject, iTween.Hash ("x", panelObj.transform.position.x, "y", panelObj.transform.position.y, "time", 0.3f, "oncomplete", "MoveReset", "oncompletetarget", this.gameObject));
		}
		
		//---------------------------------------------------------------
		/// <summary>
		/// 移動が終わったか.
		/// </summary>
		/// <returns><c>true</c> 移動が終わった, <c>false</c> 今も移動中.</returns>
		public bool GetMoveEnd() {
			// Reading the flag clears it, so a caller polling each frame sees true once per
			// completed move.
			if (mMoveEnd) {
				mMoveEnd = false;
				return true;
			}
			return false;
		}

		//---------------------------------------------------------------
		/// <summary>
		/// 移動中か.
		/// </summary>
		/// <returns><c>true</c> 移動中, <c>false</c> 移動していない.</returns>
		public bool GetIsRotating () {
			return mRotating;
		}

		//---------------------------------------------------------------
		/// <summary>
		/// 指定対象に攻撃を行う.
		/// </summary>
		/// <param name="id">Identifier.</param>
		public void Attack(int id, bool isChainAttack) {
			BattleMainScene main = BattleMainScene.Instance;
			SaveInfos saveInfos = main.SaveInfos;

			// ダメージ計算を行う.
			EnemyStatus enemyInfo = main.FieldEnemy;
			// No damage is dealt with no field enemy, or while the enemy is executing its move or
			// jumping.
			if (enemyInfo != null && !main.IsExecEnemyMove && !main.IsJumpingEnemy) {
				EnemyObject enemyObject = (EnemyObject)enemyInfo.Controller;

				// Chain attacks scale damage by Const.CHAIN_ATTACK_RATE instead of 1.
				float rate = 1.0f;
				if (isChainAttack) {
					rate = Const.CHAIN_ATTACK_RATE;
				}
				int damage = enemyInfo.Attacked(main.PlayerStatusList[id], enemyInfo, rate);
				DamagePopup damagePopup = main.DamagePopupManager.GetNextInstance();
				if (null != damagePopup) {
					damagePopup.Show(damage,main.DamagePopRoot[mPlayerStatus.PositionId], mPlayerStatus.AttackAttrCompatibility == 2);
				}
				
				if (saveInfos.MaxDamage < damage) {
					// 最大ダメージを更新.
					saveInfos.MaxDamage = damage;
				}
				
				////////////////////////////////////////
				// 敵に対するダメージ計算を行う。HPが０になったらロストイベント処理に回す.
				if (enemyInfo.Hp > 0) {
					// A full vitality gauge on a surviving enemy is emptied, its LastAttackTime
					// stamped, and the enemy stunned.
					if (enemyInfo.MaxVitality <= enemyInfo.Vitality) {
						enemyInfo.Vitality = 0;
						enemyInfo.LastAttackTime = Time.time;
						// ダウン処理.
						enemyObject.FourceChangeState( (int)EnemyObject.BattleStatus.STUN );
					}
				} else {
					// Without the ENEMY_DIE mask bit a lethal hit stuns the enemy and records a
					// final-hit voice; with it the enemy is held at 1 HP.
					if( ( main.MaskFunction & Const.MASK_FUNCTION_ENEMY_DIE ) == 0 ) {
						// 気絶させる
						main.LastAttackVoice[id] = true;
						enemyObject.FourceChangeState( (int)EnemyObject.BattleStatus.STUN );
					} else {
						enemyInfo.Hp = 1;
					}
				}
			}
		}
		
		//---------------------------------------------------------------
		/// <summary>
		/// 出撃状態モーション。
		/// </summary>
		/// <returns>The step delegate.</returns>
		/// <param name="main">メインシーンの参照.</param>
		protected void StateSotieDelegate(BattleMainScene main, bool isChangeState) {
			// Once the sortie animation's length has passed, LastAttackTime is stamped so the
			// first attack waits a full interval, and state 1 (WAIT) is requested.
			if (!isChangeState) {
				float animTime = Time.time;
				AnimatorStateInfo ainm = mAnimator.GetCurrentAnimatorStateInfo (0);
				float frameCount = ainm.length;
				if (animTime - mAnimStartTime > frameCount )
				{
					mCharacterStatus.LastAttackTime = animTime;
					ChangeState(1);
					mCanChangeStatus = true;
					main.PlayVoice(mPlayerStatus.VoiceSortieClip);
				}
			}
		}
		//---------------------------------------------------------------
		/// <summary>
		/// STANDING状態モーション。
		/// </summary>
		/// <returns>The step delegate.</returns>
		/// <param name="main">メインシーンの参照.</param>
		protected void StateWaitDelegate(BattleMainScene main, bool isChangeState) {
			// 一つでもイベント管理がうまくいていない所があれば、攻撃できないように.
			if (main.GameStatus == BattleMainScene.GameState.ON_GAME && !mRotating && !main.IsTutorialLock) {
				PlayerStatus playerStatus = mPlayerStatus;

				// 攻撃間隔を計算.
				float agility = playerStatus.AgilityStrengthened;
				StageInfo stageInfo = BattleMainScene.Instance.Context.StageInfo;
				LeaderSkill leader = stageInfo.LeaderSkill;
				// Bounded by IsAffectedLeaderSkill, so leader.Effect and EffectParam need at least
				// that many entries.
				for (int i = 0, max = playerStatus.IsAffectedLeaderSkill.Length; i < max; i++) {
					if (playerStatus.IsAffectedLeaderSkill [i] && leader.Effect [i] == (int)Const.LeaderSkillEffect.AGILITY_UP) {
						agility /= (float)leader.EffectParam [i];
					}
				}
				for(int i = 0; i < stageInfo.FieldEffects.Count(); i++ ) {
					if( playerStatus.IsAffectedFieldEffect[i] ) {
						// 素早さ増減.
						if( stageInfo.FieldEffects[i].EffectID == (int)BattleMainScene.FieldEffect.AGILITY_UP ) {
							agility /= (float)( 100 + stageInfo.FieldEffects[i].EffectParam ) / 100.0f;
						} else if( stageInfo.FieldEffects[i].EffectID == (int)BattleMainScene.FieldEffect.AGILITY_DOWN ) {
							agility /= (float)( 100 - stageInfo.FieldEffects[i].EffectParam ) / 100.0f;
						}
					}
				}
				
				EnemyStatus enemyStatus = main.FieldEnemy;
				if (enemyStatus != null && !main.IsSkipChangeAction) {
					// When the interval has elapsed and the enemy is alive, ATTACK is requested
					// and mCanChangeStatus set so the callback commits it on its next call.
					if (agility <= Time.time - playerStatus.LastAttackTime && 0 < enemyStatus.Hp &&
						(!main.IsLockAction) && !main.IsJumpingEnemy) {
						// 次の状態はGUI側で切り替える.
						ChangeState ((int)BattleStatus.ATTACK);
						mCanChangeStatus = true;
					}
				}
			}
		}
		
        /// <summary>
		/// 攻撃
		/// </summary>
		/// <param name="main">Main.</param>
		/// <param name="isChangeState">If set to <c>true</c> is change state.</param>
		protected void StateAttackDelegate(BattleMainScene main, bool isChangeState) {
			// Entry sets the attack attribute on the enemy and plays the attack sound; this
			// delegate applies no damage.
			if (isChangeState) {
				if( main.FieldEnemy != null ) {
					main.SetAttributeToEnemy(mPlayerStatus);
					SoundManager.Play(SoundID.SE_0030, true, (int)SoundID.TYPE_SE);
				}
			} else {
				float animTime = Time.time;
				PlayerStatus playerStatus = mPlayerStatus;
				AnimatorStateInfo ainm = mAnimator.GetCurrentAnimatorStateInfo (0);
				float frameCount = ainm.length;
				if (animTime - mAnimStartTime > frameCount && !mRotating) {
					playerStatus.LastAttackTime = animTime;
					// Returns to WAIT only if no other state was requested meanwhile;
					// mCanChangeStatus is opened either way.
					if (mNextStatus == (int)BattleStatus.ATTACK) {
						ChangeState ((int)BattleStatus.WAIT);
					}
					mCanChangeStatus = true;
				}
			}
		}

		//---------------------------------------------------------------
		protected void StateSpecialSkillDelegate(BattleMainScene main, bool isChangeState) {
			if (isChangeState) {
				if( main.FieldEnemy != null ) {
					main.SetAttributeToEnemy(mPlayerStatus);
				}
			} else {
				float animTime = Time.time;
				PlayerStatus playerStatus = mPlayerStatus;
				AnimatorStateInfo ainm = mAnimator.GetCurrentAnimatorStateInfo (0);
				float frameCount = ainm.length;
				if (animTime - mAnimStartTime > frameCount && !mRotating) {
					playerStatus.LastAttackTime = animTime;
					// Special-skill damage lands when the animation ends, then StrengthLevel
					// resets and WAIT is requested whatever else was pending.
					if (main.FieldEnemy != null) {
						// ダメージ処理.
						// 特殊技のダメージ処理.
						main.SpecialSkillToEnemy(mPlayerStatus);
					}
					playerStatus.StrengthLevel = 0;
					ChangeState( (int)BattleStatus.WAIT );
					mCanChangeStatus = true;
				}
			}
		}
		
		//---------------------------------------------------------------
		protected void StateSkillChainDelegate(BattleMainScene main, bool isChangeState) {
			if (!isChangeState) {
				float animTime = Time.time;
				PlayerStatus playerStatus = mPlayerStatus;

				AnimatorStateInfo ainm = mAnimator.GetCurrentAnimatorStateInfo (0);
				float frameCount = ainm.length;
				if (animTime - mAnimStartTime > frameCount && !mRotating) {
					playerStatus.LastAttackTime = animTime;
					ChangeState ((int)BattleStatus.WAIT);
					mCanChangeStatus = true;
				}
			}
		}		
		
		//---------------------------------------------------------------
		protected void StateStunDelegate(BattleMainScene main, bool isChangeState) {
			if (!isChangeState) {
				// Stun lasts Const.STUN_TIME seconds from entry regardless of animation length;
				// LastAttackTime restarts the interval and WAIT follows only if nothing else was
				// requested.
				if (Const.STUN_TIME < Time.time - mAnimStartTime) {
					mCanChangeStatus = true;
					PlayerStatus playerStatus = mPlayerStatus;
					playerStatus.LastAttackTime = Time.time;	// 共鳴ゲージの残り具合をリセットする.
					if (mNextStatus == (int)BattleStatus.STUN) {
						ChangeState ((int)BattleStatus.WAIT);
					}
				}
			}
		}
		
				//---------------------------------------------------------------
		protected void StateShuffleDelegate(BattleMainScene main, bool isChangeState) {
			if (!isChangeState) {
				// moveY follows a half sine over mTime: at 0.15 of 0.3 s it is sin(pi/2) = 1, so
				// the hop peaks 0.3 above the straight path, and it falls back to 0 at mTime.
				double moveY = Math.Sin(Math.PI / (double)mTime * (double)(Time.time - mAnimStartTime));
				// mMovingPos advances linearly by the fraction deltaTime / mTime of the full
				// vector per frame, kept apart from the displayed Y offset.
				mMovingPos += mShuffleVec / mTime * Time.deltaTime;

				transform.position = new Vector3(mMovingPos.x, mMovingPos.y + mHeight * (float)moveY, mMovingPos.z);
				// After mTime the character snaps onto the target and is reparented, but WAIT is
				// requested only once the current animation's length has also passed.
				if (mTime < Time.time - mAnimStartTime) {
					// 移動終了.
					this.transform.parent = mShuffleTargetPosition.transform;	// 立ち位置にキャラを追加.
					mPlayerStatus.PositionId = mPositionId;
					this.gameObject.transform.position = mShuffleTargetPosition.transform.position;
					mCanChangeStatus = true;
					mAnimator.updateMode = AnimatorUpdateMode.Normal;
					AnimatorStateInfo ainm = mAnimator.GetCurrentAnimatorStateInfo( 0 );
					float frameCount = ainm.length;
					if( frameCount < Time.time - mAnimStartTime ) {
						ChangeState ((int)BattleStatus.WAIT);

                    }
                }
			} else {
				// Entry frame: switch the Animator to unscaled time, fix duration and height, and
				// record the start point and the vector to the target.
				mAnimator.updateMode = AnimatorUpdateMode.UnscaledTime;
				mTime = 0.3f;
				mHeight = 0.3f;
				mAnimStartTime = Time.time;
				// 初期座標を保持.
				mShuffleVec = new Vector3(mShuffleTargetPosition.transform.position.x - this.transform.position.x,mShuffleTargetPosition.transform.position.y - this.transform.position.y,mShuffleTargetPosition.transform.position.z - this.transform.position.z);
				mMovingPos = this.transform.position;
			}
		}
		
		//---------------------------------------------------------------
		protected void StateDeadDelegate(BattleMainScene main, bool isChangeState) {
			if (isChangeState) {
				SoundManager.Play(SoundID.SE_0037, false, (int)SoundID.TYPE_SE);
				main.PlayVoice(mPlayerStatus.VoiceDeathClip);
				// The Animator is re-enabled, since MoveToStandPosition and MoveToPanel switch it
				// off, and run in unscaled time for the death motion.
				mAnimator.enabled = true;
				mAnimator.updateMode = AnimatorUpdateMode.UnscaledTime;
            } else {
                AnimatorStateInfo ainm = mAnimator.GetCurrentAnimatorStateInfo(0);
                float frameCount = ainm.length;
                // When the death animation's length has passed, skill strength resets, the scene
                // withdraws this player id with SORTIE_REMAIN_TIME_LONG, and the GameObject is
                // destroyed.
                if (frameCount < Time.time - mAnimStartTime)
                {
					mPlayerStatus.StrengthLevel = 0;
					main.WithdrawalPlayer(mId,Const.SORTIE_REMAIN_TIME_LONG);
					Destroy(gameObject);
                }
			}
		}
		//-------------------------
		protected void StateMoveDelegate(BattleMainScene main, bool isChangeState) {
			if (!isChangeState) {
				AnimatorStateInfo ainm = mAnimator.GetCurrentAnimatorStateInfo (0);
				float frameCount = ainm.length;
				// MOVE and MOVE_REVERSE_END both return to WAIT once their animation's length has
				// passed.
				if (frameCount < Time.time - mAnimStartTime) {
					ChangeState ((int)BattleStatus.WAIT);
					mCanChangeStatus = true;
				}
			}
		}
		//-------------------------
		protected void StateMoveReverseStartDelegate(BattleMainScene main, bool isChangeState) {
		}
		//-------------------------
		protected void StateMoveReverseEndDelegate(BattleMainScene main, bool isChangeState) {
			if (!isChangeState) {
				AnimatorStateInfo ainm = mAnimator.GetCurrentAnimatorStateInfo (0);
				float frameCount = ainm.length;
				if (frameCount < Time.time - mAnimStartTime) {
					ChangeState ((int)BattleStatus.WAIT);
					mCanChangeStatus = true;
				}
			}
		}

		//---------------------------------------------------------------
		/// <summary>
		/// iTweenの移動完了時の更新.
		/// </summary>
		protected void MoveReset() {
			// Tween completions are ignored in SHUFFLE, whose end is handled in
			// StateShuffleDelegate.
			if (mStatus != (int)BattleStatus.SHUFFLE) {
				BattleMainScene main = BattleMainScene.Instance;
				mAnimator.speed = 1.0f;
				mRotating = false;
				mMoveEnd = true;
				mAnimator.enabled = true;
				mAnimator.updateMode = AnimatorUpdateMode.Normal;
				// Stamping LastAttackTime restarts the attack interval after the move.
				mCharacterStatus.LastAttackTime = Time.time;
				if (mStatus != (int)BattleStatus.DEAD) {
					// 登場の前に待機状態へ.
					if (mStatus == (int)BattleStatus.SORTIE) {
						SoundManager.Play( mPlayerStatus.VoiceSortieClip, true, (int)SoundID.TYPE_VOICE );
					}
					// Setting mStatus to -1 makes the pending WAIT differ from mStatus, so the
					// callback commits it and fires the wait trigger even if the character was
					// already waiting; with a jumping enemy mStatus becomes MOVE instead.
					if (mNextStatus != (int)BattleStatus.STUN) {
						if( !main.IsJumpingEnemy ) {
							mStatus = -1;
						} else {
							mStatus = (int)BattleStatus.MOVE;
						}
						// スタンの解除.
						mAnimator.ResetTrigger(mPlayerStatus.MotionStun);
						ChangeState( (int)BattleStatus.WAIT );
					} else if (mStatus != (int)BattleStatus.STUN) {
						ChangeState ((int)BattleStatus.STUN);
					}
					mCanChangeStatus = true;
				}
				// PlayerStatus.PositionId catches up with mPositionId here, and the scene's
				// IsRotating is cleared.
				mPlayerStatus.PositionId = mPositionId;
				main.IsRotating = false;
			}
		}
	}
}
