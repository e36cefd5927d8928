// Stand-in for UniRx: Subject (passes each notification to its current observers) and
// AsyncSubject (keeps the last value and gives it, with the end, to observers before and after
// the end).
using System;
using System.Collections.Generic;

namespace UniRx
{
	public sealed class Subject<T> : IObservable<T>, IObserver<T>, IDisposable
	{
		readonly List<IObserver<T>> observers = new List<IObserver<T>>();
		bool stopped;
		bool disposed;
		Exception error;

		public void OnNext(T value)
		{
			// OnNext after Dispose is silently ignored in this stub, whereas UniRx's Subject
			// throws ObjectDisposedException.
			if (stopped || disposed) return;
			foreach (var o in observers.ToArray()) o.OnNext(value);
		}

		public void OnError(Exception error)
		{
			if (stopped) return;
			stopped = true;
			this.error = error;
			var current = observers.ToArray();
			observers.Clear();
			foreach (var o in current) o.OnError(error);
		}

		public void OnCompleted()
		{
			if (stopped) return;
			stopped = true;
			var current = observers.ToArray();
			observers.Clear();
			foreach (var o in current) o.OnCompleted();
		}

		public IDisposable Subscribe(IObserver<T> observer)
		{
			// Subscribing after Dispose returns an empty subscription and sends nothing in this
			// stub; UniRx's Subject throws ObjectDisposedException.
			if (disposed) return Disposable.Empty;
			if (stopped)
			{
				if (error != null) observer.OnError(error);
				else observer.OnCompleted();
				return Disposable.Empty;
			}
			observers.Add(observer);
			return Disposable.Create(() => observers.Remove(observer));
		}

		// Drops the observers; they, and observers that come later, get nothing more.
		public void Dispose()
		{
			disposed = true;
			observers.Clear();
		}
	}

	public sealed class AsyncSubject<T> : IObservable<T>, IObserver<T>, IDisposable
	{
		readonly List<IObserver<T>> observers = new List<IObserver<T>>();
		bool stopped;
		bool hasValue;
		T value;
		Exception error;

		public void OnNext(T value)
		{
			if (stopped) return;
			hasValue = true;
			this.value = value;
		}

		public void OnError(Exception error)
		{
			if (stopped) return;
			stopped = true;
			this.error = error;
			var current = observers.ToArray();
			observers.Clear();
			foreach (var o in current) o.OnError(error);
		}

		public void OnCompleted()
		{
			if (stopped) return;
			stopped = true;
			var current = observers.ToArray();
			observers.Clear();
			foreach (var o in current) Finish(o);
		}

		void Finish(IObserver<T> observer)
		{
			if (hasValue) observer.OnNext(value);
			observer.OnCompleted();
		}

		public IDisposable Subscribe(IObserver<T> observer)
		{
			if (stopped)
			{
				if (error != null) observer.OnError(error);
				else Finish(observer);
				return Disposable.Empty;
			}
			observers.Add(observer);
			return Disposable.Create(() => observers.Remove(observer));
		}

		// Drops the observers; they get nothing more.
		public void Dispose()
		{
			observers.Clear();
		}
	}
}
