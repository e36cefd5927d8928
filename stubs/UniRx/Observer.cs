// Stand-in for UniRx: observers and the Subscribe overloads. A subscription without an onError
// handler rethrows the error, as UniRx does.
using System;

namespace UniRx
{
	internal sealed class AnonymousObserver<T> : IObserver<T>
	{
		readonly Action<T> onNext;
		readonly Action<Exception> onError;
		readonly Action onCompleted;
		bool stopped;

		public AnonymousObserver(Action<T> onNext, Action<Exception> onError, Action onCompleted)
		{
			this.onNext = onNext;
			this.onError = onError;
			this.onCompleted = onCompleted;
		}

		public void OnNext(T value)
		{
			if (!stopped) onNext(value);
		}

		public void OnError(Exception error)
		{
			if (stopped) return;
			stopped = true;
			onError(error);
		}

		public void OnCompleted()
		{
			if (stopped) return;
			stopped = true;
			onCompleted();
		}
	}

	// What Observable.Create hands its subscribe function: after the first OnError or OnCompleted
	// it passes nothing on and disposes the subscription; disposing it stops notifications.
	internal sealed class AutoDetachObserver<T> : IObserver<T>, IDisposable
	{
		readonly IObserver<T> observer;
		readonly SingleAssignmentDisposable resource = new SingleAssignmentDisposable();
		bool stopped;

		public AutoDetachObserver(IObserver<T> observer)
		{
			this.observer = observer;
		}

		public IDisposable Resource
		{
			set { resource.Disposable = value; }
		}

		public void OnNext(T value)
		{
			if (stopped) return;
			try
			{
				observer.OnNext(value);
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		public void OnError(Exception error)
		{
			if (stopped) return;
			stopped = true;
			try
			{
				observer.OnError(error);
			}
			finally
			{
				resource.Dispose();
			}
		}

		public void OnCompleted()
		{
			if (stopped) return;
			stopped = true;
			try
			{
				observer.OnCompleted();
			}
			finally
			{
				resource.Dispose();
			}
		}

		public void Dispose()
		{
			stopped = true;
			resource.Dispose();
		}
	}

	public static class ObservableExtensions
	{
		static readonly Action<Exception> Rethrow = ex => { throw ex; };
		static readonly Action Nop = () => { };

		public static IDisposable Subscribe<T>(this IObservable<T> source)
		{
			return source.Subscribe(new AnonymousObserver<T>(_ => { }, Rethrow, Nop));
		}

		public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
		{
			return source.Subscribe(new AnonymousObserver<T>(onNext, Rethrow, Nop));
		}

		public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError)
		{
			return source.Subscribe(new AnonymousObserver<T>(onNext, onError, Nop));
		}

		public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted)
		{
			return source.Subscribe(new AnonymousObserver<T>(onNext, Rethrow, onCompleted));
		}

		public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted)
		{
			return source.Subscribe(new AnonymousObserver<T>(onNext, onError, onCompleted));
		}

		public static T AddTo<T>(this T disposable, CompositeDisposable container) where T : IDisposable
		{
			container.Add(disposable);
			return disposable;
		}
	}
}
