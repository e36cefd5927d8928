// Stand-in for UniRx (old API): LazyTask, an observable that runs once Start is called, as a
// coroutine that can be yielded, and keeps its status, last value and error; and the ToLazyTask
// extension. LazyTask<T> keeps its observable in the private field "source", which the code reads
// by reflection.
using System;
using System.Collections;
using UnityEngine;

namespace UniRx
{
	public abstract class LazyTask
	{
		public enum TaskStatus
		{
			WaitingToRun,
			Running,
			Completed,
			Canceled,
			Faulted
		}

		internal readonly BooleanDisposable cancellation = new BooleanDisposable();

		public TaskStatus Status { get; protected set; }

		public bool IsCompleted
		{
			get { return Status == TaskStatus.Completed || Status == TaskStatus.Faulted || Status == TaskStatus.Canceled; }
		}

		public abstract Coroutine Start();

		public void Cancel()
		{
			if (IsCompleted) return;
			cancellation.Dispose();
			Status = TaskStatus.Canceled;
		}
	}

	public class LazyTask<T> : LazyTask
	{
		readonly IObservable<T> source;
		T result;
		Coroutine coroutine;

		public LazyTask(IObservable<T> source)
		{
			this.source = source;
		}

		public T Result
		{
			get { return result; }
		}

		public Exception Exception { get; private set; }

		// Starts the work; a task already started gives its coroutine again.
		public override Coroutine Start()
		{
			if (Status != TaskStatus.WaitingToRun) return coroutine;
			Status = TaskStatus.Running;
			coroutine = Observable.StartAsCoroutine(source, x =>
			{
				result = x;
				Status = TaskStatus.Completed;
			}, ex =>
			{
				Exception = ex;
				Status = TaskStatus.Faulted;
			}, new CancellationToken(cancellation));
			return coroutine;
		}

		// A task (not started) that gives selector's value of this task's result, running this
		// task if it waits to run.
		public LazyTask<TR> Map<TR>(Func<T, TR> selector)
		{
			return new LazyTask<TR>(AfterCompletion().Select(selector));
		}

		// A task, started at once, that runs this task if it waits to run, and completes when
		// this one ends; an error of this task goes to onError.
		public LazyTask<T> Catch(Action<Exception> onError)
		{
			var task = new LazyTask<T>(AfterCompletion().Catch((Exception e) =>
			{
				onError(e);
				return Observable.Empty<T>();
			}));
			task.Start();
			return task;
		}

		// Runs this task if it waits to run; its result goes to onNext, or its error to onError.
		public IDisposable Subscribe(Action<T> onNext, Action<Exception> onError)
		{
			return AfterCompletion().Subscribe(onNext, onError);
		}

		IObservable<T> AfterCompletion()
		{
			return Observable.FromCoroutine<T>(WaitForCompletion);
		}

		IEnumerator WaitForCompletion(IObserver<T> observer)
		{
			if (Status == TaskStatus.WaitingToRun) Start();
			while (!IsCompleted) yield return null;
			if (Status == TaskStatus.Faulted)
			{
				observer.OnError(Exception);
				yield break;
			}
			if (Status == TaskStatus.Completed) observer.OnNext(result);
			observer.OnCompleted();
		}
	}

	public static partial class Observable
	{
		public static LazyTask<T> ToLazyTask<T>(this IObservable<T> source)
		{
			return new LazyTask<T>(source);
		}
	}
}
