// Stand-in for UniRx: MainThreadDispatcher, the behaviour that runs UniRx's coroutines and its
// per-frame work (frames, timers, work posted to the main thread) from its Update. It is made on
// first use on an object kept across scene loads, and made again if it was destroyed.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
	public sealed class MainThreadDispatcher : MonoBehaviour
	{
		static MainThreadDispatcher instance;

		readonly List<FrameWork> work = new List<FrameWork>();

		static MainThreadDispatcher Instance
		{
			get
			{
				if (instance == null)
				{
					var go = new GameObject("MainThreadDispatcher");
					instance = go.AddComponent<MainThreadDispatcher>();
					DontDestroyOnLoad(go);
				}
				return instance;
			}
		}

		public static new Coroutine StartCoroutine(IEnumerator routine)
		{
			return ((MonoBehaviour)Instance).StartCoroutine(routine);
		}

		// Calls tick once a frame, from the frame after this one, until the result is disposed.
		// An exception from tick is logged and ends it.
		internal static IDisposable EveryFrame(Action tick)
		{
			var w = new FrameWork { tick = tick, frame = Time.frameCount };
			Instance.work.Add(w);
			return w;
		}

		// Runs action once, in the next frame's Update.
		internal static IDisposable Post(Action action)
		{
			IDisposable d = null;
			d = EveryFrame(() =>
			{
				d.Dispose();
				action();
			});
			return d;
		}

		// Runs action in the first Update at which the clock has gone seconds past now.
		internal static IDisposable After(float seconds, bool ignoreTimeScale, Action action)
		{
			var due = Clock(ignoreTimeScale) + seconds;
			IDisposable d = null;
			d = EveryFrame(() =>
			{
				if (Clock(ignoreTimeScale) < due) return;
				d.Dispose();
				action();
			});
			return d;
		}

		internal static float Clock(bool ignoreTimeScale)
		{
			return ignoreTimeScale ? Time.unscaledTime : Time.time;
		}

		void Update()
		{
			var frame = Time.frameCount;
			foreach (var w in work.ToArray())
			{
				if (w.disposed || w.frame >= frame) continue;
				try
				{
					w.tick();
				}
				catch (Exception e)
				{
					w.Dispose();
					Debug.LogException(e);
				}
			}
			work.RemoveAll(w => w.disposed);
		}

		sealed class FrameWork : IDisposable
		{
			public Action tick;
			public int frame;
			public bool disposed;

			public void Dispose()
			{
				disposed = true;
			}
		}
	}
}
