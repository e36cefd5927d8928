// Stand-in for UniRx: the disposables (Disposable.Empty/Create, CompositeDisposable,
// SerialDisposable, and the single-assignment and boolean ones that the operators use).
using System;
using System.Collections.Generic;

namespace UniRx
{
	public static class Disposable
	{
		public static readonly IDisposable Empty = new AnonymousDisposable(null);

		// The action runs on the first Dispose only.
		public static IDisposable Create(Action disposeAction)
		{
			return new AnonymousDisposable(disposeAction);
		}

		sealed class AnonymousDisposable : IDisposable
		{
			Action action;

			public AnonymousDisposable(Action action)
			{
				this.action = action;
			}

			public void Dispose()
			{
				var a = action;
				action = null;
				if (a != null) a();
			}
		}
	}

	// Disposes what it holds together; once disposed, what is added later is disposed at once.
	public sealed class CompositeDisposable : IDisposable
	{
		readonly List<IDisposable> items = new List<IDisposable>();
		bool disposed;

		public int Count { get { return items.Count; } }

		public void Add(IDisposable item)
		{
			if (disposed)
			{
				item.Dispose();
				return;
			}
			items.Add(item);
		}

		// Lets go of an item without disposing it.
		internal void Remove(IDisposable item)
		{
			items.Remove(item);
		}

		// Disposes what it holds and stays usable.
		public void Clear()
		{
			var current = items.ToArray();
			items.Clear();
			foreach (var d in current) d.Dispose();
		}

		public void Dispose()
		{
			if (disposed) return;
			disposed = true;
			Clear();
		}
	}

	// Holds one disposable at a time: setting a new one disposes the old one, and once disposed,
	// a new one is disposed at once.
	public sealed class SerialDisposable : IDisposable
	{
		IDisposable current;

		public bool IsDisposed { get; private set; }

		public IDisposable Disposable
		{
			get { return current; }
			set
			{
				if (IsDisposed)
				{
					if (value != null) value.Dispose();
					return;
				}
				var old = current;
				current = value;
				if (old != null) old.Dispose();
			}
		}

		public void Dispose()
		{
			if (IsDisposed) return;
			IsDisposed = true;
			var old = current;
			current = null;
			if (old != null) old.Dispose();
		}
	}

	// Takes its disposable once; if it was disposed before, the disposable is disposed at once.
	internal sealed class SingleAssignmentDisposable : IDisposable
	{
		IDisposable current;
		bool disposed;

		public IDisposable Disposable
		{
			set
			{
				if (disposed)
				{
					if (value != null) value.Dispose();
					return;
				}
				current = value;
			}
		}

		public void Dispose()
		{
			if (disposed) return;
			disposed = true;
			var d = current;
			current = null;
			if (d != null) d.Dispose();
		}
	}

	internal sealed class BooleanDisposable : IDisposable
	{
		public bool IsDisposed { get; private set; }

		public void Dispose()
		{
			IsDisposed = true;
		}
	}
}
