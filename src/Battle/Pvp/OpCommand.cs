/*
 * Describes one queued battle step and builds ready-made sequences of steps. Each step records an
 * operation code, a payload in Param, a completion callback in Next, a sync mode and a priority.
 * The static factories take a pooled instance from the PvP controller's ActionManager, give it the
 * next id from a shared counter and fill it with Set. The array factories return steps in the
 * order they are meant to run, usually wrapped in waits on the characters involved so one phase
 * finishes before the next begins.
 */
using UniRx;
using WebAPI.Gen;
using System;
using System.Collections.Generic;

namespace Battle.Pvp
{
	public class OpCommand
	{
		/// <summary>
		/// The numeric values run from NOP = 0 to EXEC_ASYNC_TASK = 4.
		/// </summary>
		public enum OpCode : int
		{
			NOP = 0,
			SET_CHARACTER_STATE,
			WAIT_CHARACTER,
			WAIT_CHARACTERS,
			EXEC_ASYNC_TASK
		}

		public enum Sync : int
		{
			ASYNC = 0,
			SYNC
		}

		public int Id { get; set; }
		public int Priority { get; set; }
		public OpCode Code { get; set; }
		public bool IsComplete { get; set; }
		/// <summary>
		/// Only the wait, rotate, shuffle, row and dialog factories request SYNC; ChangeStatus
		/// keeps the ASYNC default.
		/// </summary>
		public Sync SyncType { get; set; }		// 同期待ち

		public object Sender { get; set; }
		public object Param { get; set; }
		public Action<object> Next { get; set; }
		/// <summary>
		/// Shared across all commands and never reset, so ids only increase while the process runs:
		/// the first command built gets 0, the next 1.
		/// </summary>
		protected static int mCount = 0;

		//--------------------------------------------------------------------------------------------------------------
		//	public/internal
		//--------------------------------------------------------------------------------------------------------------
		#region public/internal

		public OpCommand()
		{
			Priority = 100;
			SyncType = Sync.ASYNC;
			IsComplete = false;
		}

		/// <summary>
		/// Resets a pooled instance for reuse; IsComplete goes back to false so an earlier run's
		/// state does not carry over. Id is left alone, because the factories assign it separately.
		/// </summary>
		public OpCommand Set(OpCode code, object param, Action<object> next = null, Sync type = Sync.ASYNC, int priority = 100)
		{
			Priority = priority;
			Code = code;
			Param = param;
			Next = next;
			SyncType = type;
			IsComplete = false;
			return this;
		}

		public static OpCommand ChangeStatus(CharacterAbstract character, int state, bool forceChange = false, bool isThrowAwayPacket = false, Action<object> doneAction = null)
		{
			var op = BattlePvpScene.Instance.Controller.ActionManager.GetNextInstance();
			op.Id = mCount++;

			// The payload is a four-item tuple in the order (character, state, forceChange,
			// isThrowAwayPacket).
			op.Set(
				OpCode.SET_CHARACTER_STATE,
				UniRx.Tuple.Create(character, state, forceChange, isThrowAwayPacket),
				doneAction
				);
			return op;
		}

		public static OpCommand Wait(float waitTime, Action<object> doneAction = null)
		{
			var op = BattlePvpScene.Instance.Controller.ActionManager.GetNextInstance();
			op.Id = mCount++;
			// Param holds a task built from a time-scaled timer: one value, the wait time itself,
			// is taken from it.
			op.Set(
				OpCode.EXEC_ASYNC_TASK,
				BattleObservable.CreateTimeScaledTimeSpanObservable(waitTime).Take(1).Select(_ => waitTime).ToLazyTask(),	// lazy
				doneAction,
				OpCommand.Sync.SYNC
				);

			return op;
		}

		public static OpCommand WaitCharacters(List<CharacterAbstract> characters, Action<object> doneAction = null)
		{
			var op = BattlePvpScene.Instance.Controller.ActionManager.GetNextInstance();
			op.Id = mCount++;
			op.Set(
				OpCode.WAIT_CHARACTERS,
				characters,
				doneAction,
				OpCommand.Sync.SYNC
				);
			return op;
		}

		public static OpCommand WaitCharacter(CharacterAbstract character, Action<object> doneAction = null)
		{
			var op = BattlePvpScene.Instance.Controller.ActionManager.GetNextInstance();
			op.Id = mCount++;
			op.Set(
				OpCode.WAIT_CHARACTER,
				character,
				doneAction,
				OpCommand.Sync.SYNC
				);

			return op;
		}

		public static OpCommand Rotate(int side, bool isPlayer = true, Action<object> doneAction = null)
		{
			BattlePvpScene main = BattlePvpScene.Instance;
			var op = main.Controller.ActionManager.GetNextInstance();
			op.Id = mCount++;
			// RotateCharacter is called while the command is being built, and only its return
			// value is stored in Param.
			op.Set(
				OpCode.EXEC_ASYNC_TASK,
				BattlePvpScene.Instance.Controller.RotateCharacter(side, isPlayer),
				doneAction,
				OpCommand.Sync.SYNC
				);

			return op;
		}

		/// <summary>
		/// 単体攻撃として設定されているコマンドを登録する
		/// </summary>
		public static OpCommand[] SkillAttack(CharacterAbstract from, Action<object> doneAction = null)
		{
			// Three steps: wait for the character, switch it to state 3, then wait again. Only the
			// last step carries doneAction.
			var work = new OpCommand[3];
			work[0] = WaitCharacter(from);
			work[1] = (ChangeStatus(from, 3));
			work[2] = WaitCharacter(from, doneAction);
			return work;
		}

		public static OpCommand[] UnisonAttack(List<CharacterAbstract> from, Action<object> doneAction = null)
		{
			var cnt = from.Count;
			// Two waits bracket one state change per character. For example, 3 characters give 5
			// steps: wait all, three state-4 changes, wait all. An empty list still gives 2 steps.
			var work = new OpCommand[cnt + 2];

			work[0] = WaitCharacters(from);

			for (int i = 0; i < cnt; ++i)
			{
				work[i+1] = (ChangeStatus(from[i], 4));
			}
			work[cnt + 1] = WaitCharacters(from, doneAction);
			return work;
		}

		public static OpCommand[] Shuffle(List<CharacterAbstract> targets, int[] positions, bool isPlayer = true, Action<object> doneAction = null)
		{
			var work = new OpCommand[2];
			BattlePvpScene main = BattlePvpScene.Instance;
			var op = main.Controller.ActionManager.GetNextInstance();
			op.Id = mCount++;
			// The shuffle step has no callback of its own; doneAction fires only on the wait that
			// follows it.
			op.Set(
				OpCode.EXEC_ASYNC_TASK,
				BattlePvpScene.Instance.Controller.Shuffle(positions, isPlayer),
				null,
				OpCommand.Sync.SYNC
				);
			work[0] = op;

			work[1] = WaitCharacters(targets, doneAction);

			return work;
		}

		public static OpCommand[] RowReplace(List<CharacterAbstract> targets, bool isPlayer = true, Action<object> doneAction = null)
		{
			var work = new OpCommand[3];
			BattlePvpScene main = BattlePvpScene.Instance;
			// This step is built before the two waits, so it takes a lower Id than both even
			// though it sits in the middle of the returned array. For example, ids 10, 11 and 12
			// come out as waits 11 and 12 around the row step 10.
			var op = main.Controller.ActionManager.GetNextInstance();
			op.Id = mCount++;
			op.Set(
				OpCode.EXEC_ASYNC_TASK,
				BattlePvpScene.Instance.Controller.RowReplace(isPlayer),
				null,
				OpCommand.Sync.SYNC
				);

			work[0] = WaitCharacters(targets);
			work[1] = op;
			work[2] = WaitCharacters(targets, doneAction);

			return work;
		}

		public static OpCommand OpponentInfoDialog(Action<object> doneAction = null)
		{
			var op = BattlePvpScene.Instance.Controller.ActionManager.GetNextInstance();
			op.Id = mCount++;
			op.Set(
				OpCode.EXEC_ASYNC_TASK,
				DialogUtil.Instance.OpenOpponentInfoDialog(op, null),
				doneAction,
				OpCommand.Sync.SYNC
				);
			return op;
		}

		public static OpCommand ResultDialog(WebAPI.Gen.EndPvpBattle.EndPvpBattleResponse response, Action<object> doneAction = null)
		{
			var op = BattlePvpScene.Instance.Controller.ActionManager.GetNextInstance();
			op.Id = mCount++;
			op.Set(
				OpCode.EXEC_ASYNC_TASK,
				DialogUtil.Instance.OpenResultDialog(op, response, null),
				doneAction,
				OpCommand.Sync.SYNC
				);
			return op;
		}

		public static OpCommand RewardDialog(WebAPI.Gen.EndPvpBattle.EndPvpBattleResponse response, Action<object> doneAction = null)
		{
			var op = BattlePvpScene.Instance.Controller.ActionManager.GetNextInstance();
			op.Id = mCount++;
			op.Set(
				OpCode.EXEC_ASYNC_TASK,
				DialogUtil.Instance.OpenRewardDialog(op, response, null),
				doneAction,
				OpCommand.Sync.SYNC
				);
			return op;
		}
		#endregion public/internal
	}
}

// end of file
