// Stand-in for the game engine (UnityEngine): the coroutine scheduler. A coroutine runs at once up
// to its first yield, then resumes once a frame after Update when what it waits for is done: null
// (the next frame), WaitForSeconds, another Coroutine, an AsyncOperation, a WWW, a
// CustomYieldInstruction. A yielded IEnumerator runs nested.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.StandIn
{
	internal static class Coroutines
	{
		static readonly List<Coroutine> running = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			var c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
			if (routine == null || !owner.gameObject.activeInHierarchy)
			{
				if (routine != null) Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				c.done = true;
				return c;
			}
			c.stack.Push(routine);
			running.Add(c);
			Resume(c);
			return c;
		}

		internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> match)
		{
			foreach (var c in running.Where(x => x.owner == (object)owner && match(x)).ToArray()) Finish(c);
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			Stop(owner, c => true);
		}

		internal static void Clear()
		{
			running.Clear();
		}

		static void Finish(Coroutine c)
		{
			c.done = true;
			running.Remove(c);
		}

		internal static void Step()
		{
			foreach (var c in running.ToArray())
			{
				if (c.done || c.startFrame == Time.frameCount) continue;
				if (Waiting(c.wait, c)) continue;
				Resume(c);
			}
		}

		static bool Waiting(object wait, Coroutine c)
		{
			if (wait == null) return false;
			var seconds = wait as WaitForSeconds;
			if (seconds != null) return Time.time < c.waitStart + seconds.seconds;
			var other = wait as Coroutine;
			if (other != null) return !other.done;
			var op = wait as AsyncOperation;
			if (op != null) return !op.isDone;
			var www = wait as WWW;
			if (www != null) return !www.isDone;
			var custom = wait as CustomYieldInstruction;
			if (custom != null) return custom.keepWaiting;
			return false;
		}

		static void Resume(Coroutine c)
		{
			c.wait = null;
			c.startFrame = Time.frameCount;
			while (!c.done)
			{
				if (c.stack.Count == 0)
				{
					Finish(c);
					return;
				}
				var top = c.stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(c);
					return;
				}
				if (c.done) return;
				if (!moved)
				{
					c.stack.Pop();
					continue;
				}
				var y = top.Current;
				var nested = y as IEnumerator;
				if (nested != null)
				{
					c.stack.Push(nested);
					continue;
				}
				c.wait = y;
				c.waitStart = Time.time;
				var other = y as Coroutine;
				if (other != null && other.done) continue;
				var op = y as AsyncOperation;
				if (op != null && op.isDone) continue;
				return;
			}
		}
	}
}

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal float waitStart;
		internal int startFrame = -1;
		internal bool done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	/// <summary>
	/// The scheduler treats this as no wait at all, so the coroutine resumes on the next frame's
	/// step rather than at the end of the current frame as in Unity.
	/// </summary>
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	/// <summary>
	/// Likewise resumes on the next frame's step here, not after the next fixed update as in Unity.
	/// </summary>
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		/// <summary>
		/// Only 0 or 1 here; Unity also reports values in between.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public bool allowSceneActivation = true;
		public int priority;
	}
}
