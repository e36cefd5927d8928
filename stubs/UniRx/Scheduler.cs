// Stand-in for UniRx: the schedulers that the code names. CurrentThread runs work at once;
// MainThread and MainThreadIgnoreTimeScale run it from MainThreadDispatcher's Update, timed by
// Time.time and Time.unscaledTime.
using System;

namespace UniRx
{
	public interface IScheduler
	{
		IDisposable Schedule(Action action);
		IDisposable Schedule(TimeSpan dueTime, Action action);
	}

	public static class Scheduler
	{
		public static readonly IScheduler CurrentThread = new CurrentThreadScheduler();
		public static readonly IScheduler MainThread = new MainThreadScheduler(false);
		public static readonly IScheduler MainThreadIgnoreTimeScale = new MainThreadScheduler(true);

		sealed class CurrentThreadScheduler : IScheduler
		{
			public IDisposable Schedule(Action action)
			{
				action();
				return Disposable.Empty;
			}

			// No thread may sleep here: a later time waits on the main thread's frames.
			public IDisposable Schedule(TimeSpan dueTime, Action action)
			{
				if (dueTime <= TimeSpan.Zero) return Schedule(action);
				return MainThread.Schedule(dueTime, action);
			}
		}

		sealed class MainThreadScheduler : IScheduler
		{
			readonly bool ignoreTimeScale;

			public MainThreadScheduler(bool ignoreTimeScale)
			{
				this.ignoreTimeScale = ignoreTimeScale;
			}

			public IDisposable Schedule(Action action)
			{
				return MainThreadDispatcher.Post(action);
			}

			public IDisposable Schedule(TimeSpan dueTime, Action action)
			{
				return MainThreadDispatcher.After((float)dueTime.TotalSeconds, ignoreTimeScale, action);
			}
		}
	}

	public enum FrameCountType
	{
		Update
	}
}
