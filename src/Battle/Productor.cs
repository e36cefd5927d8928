using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Battle.Pvp;

using UniRx;

namespace Battle
{
	/// <summary>
	/// Plays battle cutscenes and calls back when they end; Awake makes the most recently woken
	/// instance the shared one.
	/// </summary>
	public class Productor : MonoBehaviour
	{
		/// <summary>
		/// プロダクション用のアニメーター
		/// </summary>
		[SerializeField]
		public Animator ProductionAnimator;

		/// <summary>
		/// 観客のエフェクトのアニメーター
		/// </summary>
		[SerializeField]
		public Animator SpectatorsAnimator;

		/// <summary>
		/// ユニゾンカットイン処理
		/// </summary>
		[SerializeField]
		public UnisonCutin UnisonCutin;

		/// <summary>
		/// 勝利条件テキスト
		/// </summary>
		[SerializeField]
		public UILabel WinConditionsLabel;

		/// <summary>
		/// アニメーション開始時間
		/// </summary>
		protected float mAnimStartTime = 0.0f;

		/// <summary>
		/// アニメーションの終了時間
		/// </summary>
		protected float mAnimLength = 0.0f;

		/// <summary>
		/// Rxのストリーム
		/// </summary>
		protected IDisposable mStream = null;

		/// <summary>
		/// インスタンスそのもの
		/// </summary>
		protected static Productor mInstance = null;

		/// <summary>
		/// インスタンスのプロパティです.
		/// </summary>
		public static Productor Instance
		{
			get
			{
				return mInstance;
			}
		}

		/// <summary>
		/// MonoBehaviourのライフサイクル.
		/// </summary>
		public void Awake()
		{
			// A later Awake replaces the static instance; nothing clears it when the object is
			// destroyed.
			mInstance = this;
		}

		/// <summary>
		/// 破棄するときの処理です.
		/// </summary>
		public void Dispose()
		{
			// Disposing only stops the pending completion wait; animations keep playing.
			Stop();
		}

		/// <summary>
		/// 動作を止めます.
		/// </summary>
		public void Stop()
		{
			if (mStream != null)
			{
				mStream.Dispose();
				mStream = null;
			}
		}

		/// <summary>
		/// バトル開始時の演出.
		/// </summary>
		/// <param name="message">表示するメッセージ.</param>
		public void BattleStart(string message, System.Action action = null)
		{
			PlayAndWaitAnimation("BattleStart", action);
			// The label is set after the trigger, but in the same frame, so the text shows from
			// the first frame.
			WinConditionsLabel.text = message;
		}

		/// <summary>
		/// スタートタップ時にスキルチャージ時の演出.
		/// </summary>
		public void StartTap(System.Action action = null)
		{
			PlayAndWaitAnimation("BattleStartTap", action);
		}

		/// <summary>
		/// バトル終了時に勝利演出.
		/// </summary>
		public void BattleWin(System.Action action = null)
		{
			PlayAndWaitAnimation("Win", action);
		}

		/// <summary>
		/// バトル終了時に敗北演出.
		/// </summary>
		public void BattleLose(System.Action action = null)
		{
			PlayAndWaitAnimation("Lose", action);
		}

		/// <summary>
		/// プレイヤーが陣形を崩したときの演出.
		/// </summary>
		public void PlayerBreakFormation(System.Action action = null)
		{
			PlayAndWaitAnimation("BreakFormationPlayer", action);
		}

		/// <summary>
		/// 相手が陣形を崩したときの演出.
		/// </summary>
		public void OpponentBreakFormation(System.Action action = null)
		{
			PlayAndWaitAnimation("BreakFormationEnemy", action);
		}

		/// <summary>
		/// バトル途中で再開するときの演出.
		/// </summary>
		public void BattleContinue(System.Action action = null)
		{
			PlayAndWaitAnimation("Continue", action);
		}

		/// <summary>
		/// 指定したアニメーションを再生して完了まで待機します.
		/// </summary>
		/// <param name="triggerName">アニメーションのトリガー名.</param>
		/// <param name="action">完了時に行うアクション.</param>
		public void PlayAndWaitAnimation(string triggerName, System.Action action)
		{
			// 再生開始した時間を記録しておく
			mAnimStartTime = UnityEngine.Time.time;

			ProductionAnimator.SetTrigger(triggerName);
			// MaxValue keeps the completion check false until the state length is read one fixed
			// step later.
			mAnimLength = float.MaxValue;	// 完了までは再生のステートの長さからなるべく再生しないように大きな数値を入れておく
			Observable.EveryFixedUpdate().Take(1).Subscribe((long c) =>
			{
				// The state is read after a fixed step so the animator has entered the triggered
				// state; reading right away would give the old state's length.
				mAnimLength = ProductionAnimator.GetCurrentAnimatorStateInfo(0).length;
			});

			// Each call disposes the previous wait before replacing mStream, so Stop cancels the
			// current wait.
			Stop();
			mStream = Observable.EveryUpdate().Where(_ => (UnityEngine.Time.time - mAnimStartTime) >= mAnimLength).Take(1).Subscribe(_ =>
			{
				if(action != null)
				{
					action();
				}
			});
		}

		/// <summary>
		/// スキル攻撃の演出を行います.
		/// </summary>
		/// <param name="character">キャラクタークラス.</param>
		public void SkillAttackCutin(CharacterAbstract character, System.Action action = null)
		{
			var anim = character.SkillCutinAnimator;
			// The player and enemy states differ; the skill level picks the state, e.g. level 3
			// gives "FxSkillCutin3".
			string animName = (character.IsPlayer) ? "FxSkillCutin{0}" : "PvpEnemyFxSkillCutinLv{0}";

			// 再生開始した時間を記録しておく
			mAnimStartTime = UnityEngine.Time.time;

			anim.Play(string.Format(animName, character.SpecialSkill.Level));
			mAnimLength = float.MaxValue;	// 完了までは再生のステートの長さからなるべく再生しないように大きな数値を入れておく
			Observable.EveryFixedUpdate().Take(1).Subscribe((long c) =>
			{
				mAnimLength = anim.GetCurrentAnimatorStateInfo(0).length;
			});

			Stop();
			mStream = Observable.EveryUpdate().Where(_ => (UnityEngine.Time.time - mAnimStartTime) >= mAnimLength).Take(1).Subscribe(_ =>
			{
				if(action != null)
				{
					// The animator goes back to Idle only when a callback is given.
					anim.Play("Idle");
					action();
				}
			});
		}

		/// <summary>
		/// ユニゾン攻撃の演出を行います.
		/// </summary>
		/// <param name="list">参加しているキャラのリスト.</param>
		public void UnisonAttackCutin(List<CharacterAbstract> list, System.Action action = null)
		{
			var anim = this.UnisonCutin;

			anim.Show(list);
			Stop();
			// The completion callback runs on the first fixed update where the cut-in reports
			// finished.
			mStream = Observable.EveryFixedUpdate().TakeWhile((_) => !anim.IsFinished()).Subscribe(
				(long _) => {},
				(Exception ex) => {},
				() => {
					if(action != null)
					{
						action();
					}
				}
			);
		}

		/// <summary>
		/// 観客のエフェクトのレベルを設定します.
		/// </summary>
		/// <param name="lv">設定するレベル.</param>
		public void SetSpectatorsEffect (int lv)
		{
			// The level picks the state name, e.g. 2 plays "BgMobLv2".
			SpectatorsAnimator.Play (string.Format ("BgMobLv{0}", lv));
		}
	}
}
