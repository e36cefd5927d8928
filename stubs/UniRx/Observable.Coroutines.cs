// Stand-in for UniRx: coroutines as observables and back (FromCoroutine, ToObservable on an
// IEnumerator, SelectMany to a coroutine, StartAsCoroutine). The coroutines run on
// MainThreadDispatcher; an IEnumerator that a coroutine yields is stepped here, nested, so that
// its exceptions reach the observer too.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
	public static partial class Observable
	{
		// Unit once the coroutine has ended (or at every yield when publishEveryYield), then the
		// end; an exception from the coroutine becomes OnError. Disposing stops the coroutine.
		public static IObservable<Unit> FromCoroutine(Func<IEnumerator> coroutine, bool publishEveryYield = false)
		{
			return Create<Unit>(o =>
			{
				var cancel = new BooleanDisposable();
				Action onYield = null;
				if (publishEveryYield) onYield = () => o.OnNext(Unit.Default);
				MainThreadDispatcher.StartCoroutine(Drive(coroutine(), new CancellationToken(cancel), onYield, () =>
				{
					if (!publishEveryYield) o.OnNext(Unit.Default);
					o.OnCompleted();
				}, o.OnError));
				return cancel;
			});
		}

		// The coroutine gives its own notifications to the observer; an exception from it becomes
		// OnError. Disposing stops the coroutine.
		public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, IEnumerator> coroutine)
		{
			return Create<T>(o =>
			{
				var cancel = new BooleanDisposable();
				MainThreadDispatcher.StartCoroutine(Drive(coroutine(o), new CancellationToken(cancel), null, null, o.OnError));
				return cancel;
			});
		}

		public static IObservable<Unit> ToObservable(this IEnumerator coroutine, bool publishEveryYield = false)
		{
			return FromCoroutine(() => coroutine, publishEveryYield);
		}

		public static IObservable<Unit> SelectMany<T>(this IObservable<T> source, Func<T, IEnumerator> selector)
		{
			return source.SelectMany(x => FromCoroutine(() => selector(x)));
		}

		// Runs routine, stepping the IEnumerators it yields itself, and passes every other yielded
		// value to the engine's scheduler.
		static IEnumerator Drive(IEnumerator routine, CancellationToken cancel, Action onYield, Action onEnd, Action<Exception> onError)
		{
			var stack = new Stack<IEnumerator>();
			stack.Push(routine);
			while (stack.Count > 0)
			{
				if (cancel.IsCancellationRequested) yield break;
				var top = stack.Peek();
				Exception error = null;
				bool moved = false;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					error = e;
				}
				if (error != null)
				{
					onError(error);
					yield break;
				}
				if (cancel.IsCancellationRequested) yield break;
				if (!moved)
				{
					stack.Pop();
					continue;
				}
				var current = top.Current;
				var nested = current as IEnumerator;
				if (nested != null)
				{
					stack.Push(nested);
					continue;
				}
				if (onYield != null) onYield();
				yield return current;
			}
			if (onEnd != null) onEnd();
		}

		// A coroutine (started at once on MainThreadDispatcher) that ends when the source ends.
		// An error goes to onError; without one it is thrown inside the coroutine.
		public static Coroutine StartAsCoroutine<T>(this IObservable<T> source, CancellationToken cancel = default(CancellationToken))
		{
			return StartAsCoroutine(source, null, null, cancel);
		}

		public static Coroutine StartAsCoroutine<T>(this IObservable<T> source, Action<Exception> onError, CancellationToken cancel = default(CancellationToken))
		{
			return StartAsCoroutine(source, null, onError, cancel);
		}

		// onResult gets the last value when the source ends.
		internal static Coroutine StartAsCoroutine<T>(IObservable<T> source, Action<T> onResult, Action<Exception> onError, CancellationToken cancel)
		{
			return MainThreadDispatcher.StartCoroutine(RunAsCoroutine(source, onResult, onError, cancel));
		}

		static IEnumerator RunAsCoroutine<T>(IObservable<T> source, Action<T> onResult, Action<Exception> onError, CancellationToken cancel)
		{
			bool running = true;
			T last = default(T);
			Exception error = null;
			var subscription = source.Subscribe(x => last = x, ex =>
			{
				error = ex;
				running = false;
			}, () => running = false);
			while (running && !cancel.IsCancellationRequested) yield return null;
			if (cancel.IsCancellationRequested)
			{
				subscription.Dispose();
				yield break;
			}
			if (error != null)
			{
				if (onError == null) throw error;
				onError(error);
			}
			else if (onResult != null)
			{
				onResult(last);
			}
		}
	}
}
