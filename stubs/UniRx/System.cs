// Stand-in for UniRx: the .NET 4 types that UniRx brings to .NET 3.5 (IObservable, IObserver,
// IProgress, Progress, CancellationToken, Tuple) and Unit.
using System;

namespace UniRx
{
	public interface IObservable<out T>
	{
		IDisposable Subscribe(IObserver<T> observer);
	}

	public interface IObserver<in T>
	{
		void OnCompleted();
		void OnError(Exception error);
		void OnNext(T value);
	}

	public interface IProgress<in T>
	{
		void Report(T value);
	}

	// Calls its handler at once, on the thread that reports.
	public class Progress<T> : IProgress<T>
	{
		readonly Action<T> report;

		public Progress(Action<T> report)
		{
			this.report = report;
		}

		public void Report(T value)
		{
			report(value);
		}
	}

	// The value of a notification that carries no data.
	[Serializable]
	public struct Unit : IEquatable<Unit>
	{
		public static readonly Unit Default = new Unit();

		public bool Equals(Unit other)
		{
			return true;
		}

		public override bool Equals(object obj)
		{
			return obj is Unit;
		}

		public override int GetHashCode()
		{
			return 0;
		}

		public override string ToString()
		{
			return "()";
		}
	}

	// Cancelled once its source is disposed; default(CancellationToken) is never cancelled.
	public struct CancellationToken
	{
		readonly BooleanDisposable source;

		internal CancellationToken(BooleanDisposable source)
		{
			this.source = source;
		}

		public bool IsCancellationRequested
		{
			get { return source != null && source.IsDisposed; }
		}
	}

	public static class Tuple
	{
		public static Tuple<T1, T2, T3, T4> Create<T1, T2, T3, T4>(T1 item1, T2 item2, T3 item3, T4 item4)
		{
			return new Tuple<T1, T2, T3, T4>(item1, item2, item3, item4);
		}
	}

	[Serializable]
	public struct Tuple<T1, T2, T3, T4>
	{
		readonly T1 item1;
		readonly T2 item2;
		readonly T3 item3;
		readonly T4 item4;

		public Tuple(T1 item1, T2 item2, T3 item3, T4 item4)
		{
			this.item1 = item1;
			this.item2 = item2;
			this.item3 = item3;
			this.item4 = item4;
		}

		public T1 Item1 { get { return item1; } }
		public T2 Item2 { get { return item2; } }
		public T3 Item3 { get { return item3; } }
		public T4 Item4 { get { return item4; } }
	}
}
