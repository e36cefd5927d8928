// Stand-in for UniRx: Observable's frame and time factories and operators (EveryUpdate,
// EveryFixedUpdate, NextFrame, Interval, DelayFrame, Delay, Throttle, Timeout,
// ObserveOnMainThread), run from MainThreadDispatcher's Update. Frames count from the one after
// the subscription; times follow Time.time unless the scheduler ignores the time scale.
using System;

namespace UniRx
{
	public static partial class Observable
	{
		// 0, 1, 2, ... once a frame.
		public static IObservable<long> EveryUpdate()
		{
			return Create<long>(o =>
			{
				long count = 0;
				return MainThreadDispatcher.EveryFrame(() => o.OnNext(count++));
			});
		}

		// The engine stand-in has no fixed-step loop: this counts once a frame, like EveryUpdate.
		public static IObservable<long> EveryFixedUpdate()
		{
			return EveryUpdate();
		}

		public static IObservable<Unit> NextFrame(FrameCountType frameCountType = FrameCountType.Update)
		{
			return Create<Unit>(o => MainThreadDispatcher.Post(() =>
			{
				o.OnNext(Unit.Default);
				o.OnCompleted();
			}));
		}

		// 0, 1, 2, ... each period, on Time.time.
		public static IObservable<long> Interval(TimeSpan period)
		{
			return Create<long>(o =>
			{
				long count = 0;
				float seconds = (float)period.TotalSeconds;
				float due = MainThreadDispatcher.Clock(false) + seconds;
				return MainThreadDispatcher.EveryFrame(() =>
				{
					if (MainThreadDispatcher.Clock(false) < due) return;
					due += seconds;
					o.OnNext(count++);
				});
			});
		}

		// Each value, and the end, frameCount frames later; an error at once.
		public static IObservable<T> DelayFrame<T>(this IObservable<T> source, int frameCount, FrameCountType frameCountType = FrameCountType.Update)
		{
			return Create<T>(o =>
			{
				var pending = new CompositeDisposable();
				Action<Action> later = action =>
				{
					int remaining = frameCount;
					IDisposable d = null;
					d = MainThreadDispatcher.EveryFrame(() =>
					{
						if (--remaining > 0) return;
						d.Dispose();
						pending.Remove(d);
						action();
					});
					pending.Add(d);
				};
				var subscription = source.Subscribe(x => later(() => o.OnNext(x)), o.OnError, () => later(o.OnCompleted));
				return Disposable.Create(() =>
				{
					subscription.Dispose();
					pending.Dispose();
				});
			});
		}

		public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime)
		{
			return source.Delay(dueTime, Scheduler.MainThread);
		}

		// Each value, and the end, dueTime later on the scheduler; an error at once.
		public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime, IScheduler scheduler)
		{
			return Create<T>(o =>
			{
				var pending = new CompositeDisposable();
				Action<Action> later = action =>
				{
					IDisposable d = null;
					d = scheduler.Schedule(dueTime, () =>
					{
						pending.Remove(d);
						action();
					});
					pending.Add(d);
				};
				var subscription = source.Subscribe(x => later(() => o.OnNext(x)), ex =>
				{
					pending.Dispose();
					o.OnError(ex);
				}, () => later(o.OnCompleted));
				return Disposable.Create(() =>
				{
					subscription.Dispose();
					pending.Dispose();
				});
			});
		}

		// A value is given once dueTime has passed with no newer value; the end gives the value
		// still waiting at once.
		public static IObservable<T> Throttle<T>(this IObservable<T> source, TimeSpan dueTime)
		{
			return Create<T>(o =>
			{
				var timer = new SerialDisposable();
				bool hasValue = false;
				T latest = default(T);
				var subscription = source.Subscribe(x =>
				{
					hasValue = true;
					latest = x;
					timer.Disposable = Scheduler.MainThread.Schedule(dueTime, () =>
					{
						hasValue = false;
						o.OnNext(latest);
					});
				}, ex =>
				{
					timer.Dispose();
					o.OnError(ex);
				}, () =>
				{
					timer.Dispose();
					if (hasValue)
					{
						hasValue = false;
						o.OnNext(latest);
					}
					o.OnCompleted();
				});
				return Disposable.Create(() =>
				{
					timer.Dispose();
					subscription.Dispose();
				});
			});
		}

		// TimeoutException when dueTime passes from the subscription, or from the last value,
		// with no value.
		public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime)
		{
			return Create<T>(o =>
			{
				var timer = new SerialDisposable();
				Action arm = () => timer.Disposable = Scheduler.MainThread.Schedule(dueTime, () => o.OnError(new TimeoutException()));
				arm();
				var subscription = source.Subscribe(x =>
				{
					arm();
					o.OnNext(x);
				}, ex =>
				{
					timer.Dispose();
					o.OnError(ex);
				}, () =>
				{
					timer.Dispose();
					o.OnCompleted();
				});
				return Disposable.Create(() =>
				{
					timer.Dispose();
					subscription.Dispose();
				});
			});
		}

		// Each notification is passed on at the next main-thread frame.
		public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source)
		{
			return Create<T>(o =>
			{
				var pending = new CompositeDisposable();
				Action<Action> post = action =>
				{
					IDisposable d = null;
					d = MainThreadDispatcher.Post(() =>
					{
						pending.Remove(d);
						action();
					});
					pending.Add(d);
				};
				var subscription = source.Subscribe(x => post(() => o.OnNext(x)), ex => post(() => o.OnError(ex)), () => post(o.OnCompleted));
				return Disposable.Create(() =>
				{
					subscription.Dispose();
					pending.Dispose();
				});
			});
		}
	}
}
