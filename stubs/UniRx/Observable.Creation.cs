// Stand-in for UniRx: Observable's factories (Create, Return, Throw, Empty, Never, Defer, Start,
// Repeat, ToObservable on a sequence). All but Start give their values at subscription.
using System;
using System.Collections.Generic;

namespace UniRx
{
	public static partial class Observable
	{
		public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe)
		{
			return new AnonymousObservable<T>(subscribe);
		}

		sealed class AnonymousObservable<T> : IObservable<T>
		{
			readonly Func<IObserver<T>, IDisposable> subscribe;

			public AnonymousObservable(Func<IObserver<T>, IDisposable> subscribe)
			{
				this.subscribe = subscribe;
			}

			public IDisposable Subscribe(IObserver<T> observer)
			{
				var detach = new AutoDetachObserver<T>(observer);
				detach.Resource = subscribe(detach) ?? Disposable.Empty;
				return detach;
			}
		}

		public static IObservable<T> Return<T>(T value)
		{
			return Create<T>(o =>
			{
				o.OnNext(value);
				o.OnCompleted();
				return Disposable.Empty;
			});
		}

		public static IObservable<Unit> ReturnUnit()
		{
			return Return(Unit.Default);
		}

		public static IObservable<T> Throw<T>(Exception error)
		{
			return Create<T>(o =>
			{
				o.OnError(error);
				return Disposable.Empty;
			});
		}

		public static IObservable<T> Empty<T>()
		{
			return Create<T>(o =>
			{
				o.OnCompleted();
				return Disposable.Empty;
			});
		}

		public static IObservable<T> Never<T>()
		{
			return Create<T>(o => Disposable.Empty);
		}

		// The factory runs at each subscription; an exception from it becomes OnError.
		public static IObservable<T> Defer<T>(Func<IObservable<T>> observableFactory)
		{
			return Create<T>(o =>
			{
				IObservable<T> source;
				try
				{
					source = observableFactory();
				}
				catch (Exception e)
				{
					o.OnError(e);
					return Disposable.Empty;
				}
				return source.Subscribe(o);
			});
		}

		// Runs the action once, at the next main-thread frame (no thread is used), whether or not
		// anything subscribes; subscribers get Unit and the end, or the error.
		public static IObservable<Unit> Start(Action action)
		{
			return Start(() =>
			{
				action();
				return Unit.Default;
			}, Scheduler.MainThread);
		}

		// Runs the function once on the scheduler, from this call; subscribers get its result.
		public static IObservable<T> Start<T>(Func<T> function, IScheduler scheduler)
		{
			var subject = new AsyncSubject<T>();
			scheduler.Schedule(() =>
			{
				T result;
				try
				{
					result = function();
				}
				catch (Exception e)
				{
					subject.OnError(e);
					return;
				}
				subject.OnNext(result);
				subject.OnCompleted();
			});
			return subject.AsObservable();
		}

		public static IObservable<T> Repeat<T>(T value, int repeatCount)
		{
			return Create<T>(o =>
			{
				for (int i = 0; i < repeatCount; i++) o.OnNext(value);
				o.OnCompleted();
				return Disposable.Empty;
			});
		}

		// Gives the items at subscription, one after another.
		public static IObservable<T> ToObservable<T>(this IEnumerable<T> source)
		{
			return Create<T>(o =>
			{
				using (var e = source.GetEnumerator())
				{
					while (true)
					{
						T current;
						try
						{
							if (!e.MoveNext()) break;
							current = e.Current;
						}
						catch (Exception ex)
						{
							o.OnError(ex);
							return Disposable.Empty;
						}
						o.OnNext(current);
					}
				}
				o.OnCompleted();
				return Disposable.Empty;
			});
		}
	}
}
