/*
 * Opens battle dialogs and exposes each one as a LazyTask that finishes when the dialog is done.
 * Every Open method uses an EveryUpdate stream: tick 0 creates or activates the dialog, later
 * ticks poll its completion condition, and Take(1) ends the task with the dialog as its result.
 * Message dialogs come from a prefab; the PvP dialogs are pre-placed objects from
 * BattlePvpScene.Instance.Dialogs that are activated and linked to the given OpCommand. Awake must
 * run before Instance is used.
 */
using System;
using UnityEngine;
using UniLinq;
using UniRx;

using Battle.Pvp;
using Action = System.Action;

namespace Battle
{
	public class DialogUtil : MonoBehaviour
	{

		#region フィールド
		/// <summary>
		/// メッセージダイアログ
		/// </summary>
		[SerializeField]
		protected GameObject MessageDialogPrefab;

		/// <summary>
		/// インスタンス
		/// </summary>
		protected static DialogUtil mInstance;
		#endregion

		/// <summary>
		/// インスタンスを取得
		/// </summary>
		public static DialogUtil Instance { get { return mInstance; } }

		#region メソッド
		protected void Awake()
		{
			// Each Awake overwrites the static instance, so the most recently awakened DialogUtil
			// wins.
			mInstance = this;
		}

		/// <summary>
		/// ダイアログを閉じる
		/// </summary>
		public static void CloseDialog(MessageDialog dialog)
		{
			dialog.Close();
		}

		public LazyTask<MessageDialog> OpenMessageDialog(string caption, string message, ButtonAction[] actions = null, bool isDisallowOutsideTap = false)
		{
			IDisposable token = null;
			MessageDialog dialog = null;

			//複数のフレームを跨ぐので LazyTask で組み立てる
			return Observable.EveryUpdate()
				.Do(c =>
				{
					// The tick counter is 0 only on the first frame, so the dialog is built once;
					// the Where below runs in that same frame after dialog is assigned.
					if(c == 0)
					{
						if(isDisallowOutsideTap)
						{
							// When outside taps are disallowed, the back button gets a do-nothing
							// handler and the UI is locked; the lock token is disposed when the
							// dialog finishes.
							CommonUI.BackButton.AddCallback(() => { return; }, true);
							token = CommonUI.UILock();
						}

						dialog = OpenModalDialogFromPrefab<MessageDialog>(MessageDialogPrefab, isDisallowOutsideTap);

						dialog.SetMessage(caption, message);

						if (actions != null)
						{
							for (var i = 0; i < actions.Length; i++)
							{
								// A null message becomes an empty label, and a null action
								// defaults to closing the dialog.
								dialog.AddButton(actions[i].Message ?? string.Empty,
									actions[i].Action ?? dialog.Close, "bule");
							}
						}
					}
				})
				.Where(_ => !dialog.enabled)
				.Take(1)
				.Do(_ =>
				{
					// Reached once the dialog component is disabled; releases the UI lock taken on
					// the first tick, if there is one.
					if (token != null)
					{
						token.Dispose();
					}
				})
				.Select(_ => dialog)
			.ToLazyTask();
		}
		
		public LazyTask<OpponentInfoDialog> OpenOpponentInfoDialog(OpCommand command, Action callback = null)
		{
			var dialog = default(OpponentInfoDialog);
			var mian = BattlePvpScene.Instance;
			
			//複数のフレームを跨ぐので LazyTask で組み立てる
			return Observable.EveryUpdate()
			.Do(c =>
			{
				if(c == 0)
				{
					// Dialogs entry 3 supplies the opponent info dialog, which counts as finished
					// when it is no longer active and enabled.
					dialog = OpenModalDialogFromInstance<OpponentInfoDialog>(mian.Dialogs[3]);
					dialog.Setup(0.8f, callback);
					command.Sender = dialog;
				}
			})
			.Where(_ => !dialog.isActiveAndEnabled)
			.Take(1)
			.Select(_ => dialog)
			.ToLazyTask();
		}
		
		public LazyTask<ResultDialog> OpenResultDialog(OpCommand command, WebAPI.Gen.EndPvpBattle.EndPvpBattleResponse response, Action callback = null)
		{
			var dialog = default(ResultDialog);
			var mian = BattlePvpScene.Instance;
			
			//複数のフレームを跨ぐので LazyTask で組み立てる
			return Observable.EveryUpdate()
			.Do(c =>
			{
				if(c == 0)
				{
					// The result and reward dialogs, at Dialogs entries 1 and 2, finish when their
					// IsCompleted becomes true rather than when they are hidden.
					dialog = OpenModalDialogFromInstance<ResultDialog>(mian.Dialogs[1]);
					dialog.Setup(response, callback);
					command.Sender = dialog;
				}
			})
			.Where(_ => dialog.IsCompleted)
			.Take(1)
			.Select(_ => dialog)
			.ToLazyTask();
		}
		
		public LazyTask<RewardDialog> OpenRewardDialog(OpCommand command, WebAPI.Gen.EndPvpBattle.EndPvpBattleResponse response, Action callback = null)
		{
			var dialog = default(RewardDialog);
			var mian = BattlePvpScene.Instance;
			
			//複数のフレームを跨ぐので LazyTask で組み立てる
			return Observable.EveryUpdate()
			.Do(c =>
			{
				if(c == 0)
				{
					dialog = OpenModalDialogFromInstance<RewardDialog>(mian.Dialogs[2]);
					dialog.Setup(response, callback);
					command.Sender = dialog;
				}
			})
			.Where(_ => dialog.IsCompleted)
			.Take(1)
			.Select(_ => dialog)
			.ToLazyTask();
		}
		#endregion

		#region プロトコール
		/// <summary>
		/// ボタンアクション
		/// </summary>
		public class ButtonAction
		{
			/// <summary>
			/// メッセージ
			/// </summary>
			public string Message;

			/// <summary>
			/// ボタンアクション
			/// </summary>
			public Action Action;

			/// <summary>
			/// コンストラクタ
			/// </summary>
			/// <param name="message">メッセージ</param>
			/// <param name="action">ボタンアクション</param>
			public ButtonAction(string message, Action action)
			{
				Message = message;
				Action = action;
			}
		}
		#endregion

		#region 内部メソッド
		/// <summary>
		/// ダイアログを生成（モーダル)プレハブがソースの場合
		/// isDisallowOutsideTap が false の場合は後から追加したダイアログが上位のダイアログとなる
		/// </summary>
		protected T OpenModalDialogFromPrefab<T>(GameObject go, bool isDisallowOutsideTap)
			where T : MonoBehaviour
		{
			var dialog = default(T);

			// When outside taps are disallowed, the prefab is instantiated under the overlay and
			// activated directly; otherwise CommonUI.OpenDialog creates it.
			if (isDisallowOutsideTap)
			{
				var instance = CommonUI.Instance.Overlay.AddChild(go, true);
				dialog = OpenModalDialogFromInstance<T>(instance);
			}
			else
			{
				dialog = CommonUI.OpenDialog(go).GetComponent<T>();
			}

			return dialog;
		}

		/// <summary>
		/// ダイアログを生成（モーダル)インスタンスがソースの場合
		/// </summary>
		public static T OpenModalDialogFromInstance<T>(GameObject go)
			where T : MonoBehaviour
		{
			go.SetActive(true);
			return go.GetComponent<T>();
		}
		#endregion

	}
}
