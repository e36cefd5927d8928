/*
 * Plays the supporter's special skill as a three-state sequence, SORTIE, ATTACK, then RETURN,
 * after which the object destroys itself. StartListening binds to the scene context's
 * SupporterStatus, registers motion names and state delegates in BattleStatus order, and installs
 * a callback that, while the game is ON_GAME, commits a pending state by firing an Animator
 * trigger and then runs the current state's delegate. Each delegate waits for its animation's
 * length to pass before requesting the next state and setting mCanChangeStatus.
 */
using UnityEngine;

namespace Battle.Main {
	public class SuppoterObject : BattleObject
	{
		public enum BattleStatus {
			UNKNOWN = -1,
			SORTIE = 0,
			ATTACK,
			RETURN
		};

		protected readonly string[] CIRCLE_NAMES = new string[]{ "0_Behind", "1_Side",
			"2_Front", "3_Front", "4_Side", "5_Behind" };
		/// <summary>
		/// Indexed by positionId like the player table (0x00 is 0 and 0xf0 is 240), so positions 0
		/// through 5 are valid.
		/// </summary>
		protected readonly int[] CHARACTER_DEPTH_BASE = new int[]{
			0x00, 40, 120, 200, 0xf0, 80 };

		//---------------------------------------------------------------
		protected SupporterStatus mSupporterInfo;	// キャラクターステータス.
		protected int mPositionId;					// 立ち位置ID.

		public Animator Animator { get { return mAnimator; } }

		//---------------------------------------------------------------
		protected override void Initialize (int initStatus, CommonStatus status, BattleObject controller)
		{
			base.Initialize (initStatus, status, controller);
			// The supporter starts off the field with mStatus -1 and SORTIE pending, so the first
			// commit differs from mStatus and plays the sortie motion.
			status.IsOnField = false; /* 場に立っているか */
			status.Status = -1;
			mStatus = -1;
			mNextStatus = (int)BattleStatus.SORTIE;
		}

		//---------------------------------------------------------------
		//---------------------------------------------------------------
		// 初期設定.
		//---------------------------------------------------------------
		public void StartListening(int initMotionId, int positionId, BattleObject controller)
		{
			SupporterStatus player = mSupporterInfo = BattleMainScene.Instance.Context.SupporterStatus;
			Initialize (initMotionId, player, controller);
			player.PositionId = mPositionId = positionId;				// キャラクター番号
			// 深度調整.
			UpdateDepth(CHARACTER_DEPTH_BASE[positionId]);

			//---------------------------------------------------------------
			// モーションの登録.
			SetMotionKeyNameList( new string[] {
				"SupportIn{0}", "SpAttack{0}", "SupportOut"
			} );

			SetStateDelegateList(
				new System.Action<BattleMainScene, bool>[] { 
				StateSortieDelegate, StateAttackDelegate, StateReturnDelegate
			});	//行動状態更新デリゲートの登録
			StartListening (
				( BattleMainScene main ) => {
					//---------------------------------------------------------------
					// ゲーム中のみ処理.
					if (main.GameStatus == BattleMainScene.GameState.ON_GAME) {
						bool changeState = false;
						// 状態の切り替え.
						if (mCanChangeStatus && mNextStatus != mStatus) {
							player.Status = mStatus = mNextStatus;
							mCanChangeStatus = false;
							changeState = true;
							// 戦闘開始時の技構えは1体目のみ.
							if (mStatus == (int)BattleStatus.SORTIE ) {
								mAnimator.SetTrigger (GetMotionKeyName (mNextStatus, mPositionId, 0));
							} else if (mStatus == (int)BattleStatus.ATTACK ) {
								// The attack trigger is chosen by the special skill's level, while
								// SORTIE's uses the stand position.
								mAnimator.SetTrigger( GetMotionKeyName( mNextStatus, player.SpecialSkill.Level, 0 ) );
							} else {
								mAnimator.SetTrigger ( mKeyNameList[mNextStatus] );
							}
							mAnimStartTime = Time.time;		// 状態開始の時間を保存.
						}
						// 行動状態処理.
						mStateDelegateList[mStatus]( main, changeState );
					}
				} );
		}
		//---------------------------------------------------------------
		protected void StateSortieDelegate( BattleMainScene main, bool isChangeState)
		{
			if (!isChangeState) {
				float animTime = Time.time;
				AnimatorStateInfo ainm = mAnimator.GetCurrentAnimatorStateInfo (0);
				float frameCount = ainm.length;
				if (animTime - mAnimStartTime > frameCount )
				{
					// Each stage advances only if no other state was requested: SORTIE to ATTACK
					// here, ATTACK to RETURN below.
					if (mNextStatus == (int)BattleStatus.SORTIE ) 
					{
						ChangeState( (int)BattleStatus.ATTACK );
					}
					mCanChangeStatus = true;
				}
			}
		}
		//---------------------------------------------------------------
		protected void StateAttackDelegate( BattleMainScene main, bool isChangeState )
		{
			// Entry only plays the sound effect; damage waits for the animation to end.
			if (isChangeState) {
				SoundManager.Play(SoundID.SE_0030, false, (int)SoundID.TYPE_SE);
			} else {
				float animTime = Time.time;
				AnimatorStateInfo ainm = mAnimator.GetCurrentAnimatorStateInfo (0);
				float frameCount = ainm.length;
				if (animTime - mAnimStartTime > frameCount )
				{
					// Skill damage is applied with the supporter status when the attack animation
					// ends.
					if (main.FieldEnemy != null) {
						// ダメージ処理.
						// 特殊技のダメージ処理.
						main.SpecialSkillToEnemy(mSupporterInfo);
					}
					if (mNextStatus == (int)BattleStatus.ATTACK) {
						ChangeState( (int)BattleStatus.RETURN );
					}
					mCanChangeStatus = true;
				}
			}
		}
		//---------------------------------------------------------------
		protected void StateReturnDelegate( BattleMainScene main, bool isChangeState)
		{
			if (!isChangeState) {
				float animTime = Time.time;
				AnimatorStateInfo ainm = mAnimator.GetCurrentAnimatorStateInfo (0);
				float frameCount = ainm.length;
				if( frameCount < Time.time - mAnimStartTime )
				{
					if (mNextStatus == (int)BattleStatus.RETURN ) 
					{
						// After the return motion, the scene's OnSpecialSkill handler is invoked
						// if set and IsSupporterSkillInvoking cleared before the object destroys
						// itself.
						if (null != main.OnSpecialSkill) {
							main.OnSpecialSkill();
						}
						main.IsSupporterSkillInvoking = false;
						Destroy( gameObject );
					}
					mCanChangeStatus = true;
				}
			}
		}
	}

}
