// Stand-in for UniRx: Observable's operators that the code calls (Select, Where, SelectMany,
// Merge, Concat, Take/Skip(While), Do, Finally, Last, Catch, CatchIgnore, Retry, StartWith,
// Scan, DistinctUntilChanged, Buffer, AsObservable, AsUnitObservable). An exception from a
// function given to an operator becomes OnError.
using System;
using System.Collections.Generic;

namespace UniRx
{
	public static partial class Observable
	{
		public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector)
		{
			return Create<TR>(o => source.Subscribe(x =>
			{
				TR r;
				try
				{
					r = selector(x);
				}
				catch (Exception e)
				{
					o.OnError(e);
					return;
				}
				o.OnNext(r);
			}, o.OnError, o.OnCompleted));
		}

		public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate)
		{
			return Create<T>(o => source.Subscribe(x =>
			{
				bool pass;
				try
				{
					pass = predicate(x);
				}
				catch (Exception e)
				{
					o.OnError(e);
					return;
				}
				if (pass) o.OnNext(x);
			}, o.OnError, o.OnCompleted));
		}

		// Subscribes to each inner sequence as its value comes; ends when the source and every inner
		// sequence have ended.
		public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, IObservable<TR>> selector)
		{
			// No lock guards active or the observer here, so inner sequences that call back from
			// different threads can interleave or miscount; UniRx serializes them with a gate.
			// Merge is built on this and behaves the same.
			return Create<TR>(o =>
			{
				var group = new CompositeDisposable();
				int active = 1;
				Action done = () =>
				{
					if (--active == 0) o.OnCompleted();
				};
				var outer = new SingleAssignmentDisposable();
				group.Add(outer);
				outer.Disposable = source.Subscribe(x =>
				{
					IObservable<TR> inner;
					try
					{
						inner = selector(x);
					}
					catch (Exception e)
					{
						o.OnError(e);
						return;
					}
					active++;
					var d = new SingleAssignmentDisposable();
					group.Add(d);
					d.Disposable = inner.Subscribe(o.OnNext, o.OnError, () =>
					{
						group.Remove(d);
						done();
					});
				}, o.OnError, done);
				return group;
			});
		}

		public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, IObservable<TR> other)
		{
			return source.SelectMany(_ => other);
		}

		public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, IEnumerable<TR>> selector)
		{
			return Create<TR>(o => source.Subscribe(x =>
			{
				var items = new List<TR>();
				try
				{
					items.AddRange(selector(x));
				}
				catch (Exception e)
				{
					o.OnError(e);
					return;
				}
				foreach (var item in items) o.OnNext(item);
			}, o.OnError, o.OnCompleted));
		}

		public static IObservable<T> Merge<T>(params IObservable<T>[] sources)
		{
			return Merge((IEnumerable<IObservable<T>>)sources);
		}

		public static IObservable<T> Merge<T>(this IEnumerable<IObservable<T>> sources)
		{
			return sources.ToObservable().SelectMany(x => x);
		}

		public static IObservable<T> Merge<T>(this IObservable<IObservable<T>> sources)
		{
			return sources.SelectMany(x => x);
		}

		// Subscribes to each sequence after the one before has ended.
		public static IObservable<T> Concat<T>(this IEnumerable<IObservable<T>> sources)
		{
			return Create<T>(o =>
			{
				var e = sources.GetEnumerator();
				var serial = new SerialDisposable();
				Action next = null;
				next = () =>
				{
					if (serial.IsDisposed) return;
					IObservable<T> current;
					try
					{
						if (!e.MoveNext())
						{
							o.OnCompleted();
							return;
						}
						current = e.Current;
					}
					catch (Exception ex)
					{
						o.OnError(ex);
						return;
					}
					var d = new SingleAssignmentDisposable();
					serial.Disposable = d;
					d.Disposable = current.Subscribe(o.OnNext, o.OnError, next);
				};
				next();
				return serial;
			});
		}

		public static IObservable<T> Concat<T>(this IObservable<T> first, params IObservable<T>[] seconds)
		{
			var all = new List<IObservable<T>>();
			all.Add(first);
			all.AddRange(seconds);
			return all.Concat();
		}

		public static IObservable<T> Take<T>(this IObservable<T> source, int count)
		{
			// A negative count also gives an empty sequence here, where UniRx throws
			// ArgumentOutOfRangeException; only a count of zero gives Empty there.
			if (count <= 0) return Empty<T>();
			return Create<T>(o =>
			{
				int remaining = count;
				return source.Subscribe(x =>
				{
					if (remaining <= 0) return;
					remaining--;
					o.OnNext(x);
					if (remaining == 0) o.OnCompleted();
				}, o.OnError, o.OnCompleted);
			});
		}

		public static IObservable<T> Skip<T>(this IObservable<T> source, int count)
		{
			// A negative count lets every value through here, where UniRx throws
			// ArgumentOutOfRangeException.
			return Create<T>(o =>
			{
				int remaining = count;
				return source.Subscribe(x =>
				{
					if (remaining > 0) remaining--;
					else o.OnNext(x);
				}, o.OnError, o.OnCompleted);
			});
		}

		public static IObservable<T> TakeWhile<T>(this IObservable<T> source, Func<T, bool> predicate)
		{
			return Create<T>(o => source.Subscribe(x =>
			{
				bool pass;
				try
				{
					pass = predicate(x);
				}
				catch (Exception e)
				{
					o.OnError(e);
					return;
				}
				if (pass) o.OnNext(x);
				else o.OnCompleted();
			}, o.OnError, o.OnCompleted));
		}

		public static IObservable<T> SkipWhile<T>(this IObservable<T> source, Func<T, bool> predicate)
		{
			return Create<T>(o =>
			{
				bool skipping = true;
				return source.Subscribe(x =>
				{
					if (skipping)
					{
						try
						{
							skipping = predicate(x);
						}
						catch (Exception e)
						{
							o.OnError(e);
							return;
						}
						if (skipping) return;
					}
					o.OnNext(x);
				}, o.OnError, o.OnCompleted);
			});
		}

		public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext)
		{
			return Create<T>(o => source.Subscribe(x =>
			{
				try
				{
					onNext(x);
				}
				catch (Exception e)
				{
					o.OnError(e);
					return;
				}
				o.OnNext(x);
			}, o.OnError, o.OnCompleted));
		}

		// The action runs once, after the end or the error has been passed on, or when the
		// subscription is disposed.
		public static IObservable<T> Finally<T>(this IObservable<T> source, Action finallyAction)
		{
			return Create<T>(o =>
			{
				bool ran = false;
				Action once = () =>
				{
					if (ran) return;
					ran = true;
					finallyAction();
				};
				IDisposable subscription;
				try
				{
					subscription = source.Subscribe(o.OnNext, ex =>
					{
						try
						{
							o.OnError(ex);
						}
						finally
						{
							once();
						}
					}, () =>
					{
						try
						{
							o.OnCompleted();
						}
						finally
						{
							once();
						}
					});
				}
				catch
				{
					once();
					throw;
				}
				return Disposable.Create(() =>
				{
					try
					{
						subscription.Dispose();
					}
					finally
					{
						once();
					}
				});
			});
		}

		// The last value at the end; an empty source gives InvalidOperationException.
		public static IObservable<T> Last<T>(this IObservable<T> source)
		{
			return Create<T>(o =>
			{
				bool hasValue = false;
				T last = default(T);
				return source.Subscribe(x =>
				{
					hasValue = true;
					last = x;
				}, o.OnError, () =>
				{
					if (!hasValue)
					{
						o.OnError(new InvalidOperationException("sequence is empty"));
						return;
					}
					o.OnNext(last);
					o.OnCompleted();
				});
			});
		}

		// On an error of type TException, goes on with the sequence that the handler gives.
		public static IObservable<T> Catch<T, TException>(this IObservable<T> source, Func<TException, IObservable<T>> errorHandler)
			where TException : Exception
		{
			return Create<T>(o =>
			{
				var serial = new SerialDisposable();
				var first = new SingleAssignmentDisposable();
				serial.Disposable = first;
				first.Disposable = source.Subscribe(o.OnNext, ex =>
				{
					var error = ex as TException;
					if (error == null)
					{
						o.OnError(ex);
						return;
					}
					IObservable<T> next;
					try
					{
						next = errorHandler(error);
					}
					catch (Exception e)
					{
						o.OnError(e);
						return;
					}
					var d = new SingleAssignmentDisposable();
					serial.Disposable = d;
					d.Disposable = next.Subscribe(o);
				}, o.OnCompleted);
				return serial;
			});
		}

		// An error ends the sequence quietly.
		public static IObservable<T> CatchIgnore<T>(this IObservable<T> source)
		{
			return source.Catch<T, Exception>(_ => Empty<T>());
		}

		// An error of type TException goes to the action and ends the sequence quietly.
		public static IObservable<T> CatchIgnore<T, TException>(this IObservable<T> source, Action<TException> errorAction)
			where TException : Exception
		{
			return source.Catch<T, TException>(e =>
			{
				errorAction(e);
				return Empty<T>();
			});
		}

		// Subscribes again after an error, subscribing at most retryCount times in all.
		public static IObservable<T> Retry<T>(this IObservable<T> source, int retryCount)
		{
			return Create<T>(o =>
			{
				int attempts = 0;
				var serial = new SerialDisposable();
				Action subscribe = null;
				subscribe = () =>
				{
					attempts++;
					var d = new SingleAssignmentDisposable();
					serial.Disposable = d;
					d.Disposable = source.Subscribe(o.OnNext, ex =>
					{
						if (attempts < retryCount && !serial.IsDisposed) subscribe();
						else o.OnError(ex);
					}, o.OnCompleted);
				};
				subscribe();
				return serial;
			});
		}

		public static IObservable<T> StartWith<T>(this IObservable<T> source, T value)
		{
			return Create<T>(o =>
			{
				o.OnNext(value);
				return source.Subscribe(o);
			});
		}

		// The first value as it is, then each value folded into the one before.
		public static IObservable<T> Scan<T>(this IObservable<T> source, Func<T, T, T> accumulator)
		{
			return Create<T>(o =>
			{
				bool hasValue = false;
				T acc = default(T);
				return source.Subscribe(x =>
				{
					if (!hasValue)
					{
						hasValue = true;
						acc = x;
					}
					else
					{
						try
						{
							acc = accumulator(acc, x);
						}
						catch (Exception e)
						{
							o.OnError(e);
							return;
						}
					}
					o.OnNext(acc);
				}, o.OnError, o.OnCompleted);
			});
		}

		public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source)
		{
			return Create<T>(o =>
			{
				bool hasValue = false;
				T previous = default(T);
				var comparer = EqualityComparer<T>.Default;
				return source.Subscribe(x =>
				{
					if (hasValue && comparer.Equals(previous, x)) return;
					hasValue = true;
					previous = x;
					o.OnNext(x);
				}, o.OnError, o.OnCompleted);
			});
		}

		// Gathers the values into a list, given at each value of the boundary and at the end.
		public static IObservable<IList<T>> Buffer<T, TWindowBoundary>(this IObservable<T> source, IObservable<TWindowBoundary> windowBoundaries)
		{
			return Create<IList<T>>(o =>
			{
				var list = new List<T>();
				Action flush = () =>
				{
					var current = list;
					list = new List<T>();
					o.OnNext(current);
				};
				var boundary = windowBoundaries.Subscribe(_ => flush(), o.OnError, () =>
				{
					flush();
					o.OnCompleted();
				});
				var values = source.Subscribe(x => list.Add(x), o.OnError, () =>
				{
					flush();
					o.OnCompleted();
				});
				return Disposable.Create(() =>
				{
					boundary.Dispose();
					values.Dispose();
				});
			});
		}

		// Hides what the source is (a subject stays unreachable to the subscriber).
		public static IObservable<T> AsObservable<T>(this IObservable<T> source)
		{
			return Create<T>(o => source.Subscribe(o));
		}

		public static IObservable<Unit> AsUnitObservable<T>(this IObservable<T> source)
		{
			return source.Select(_ => Unit.Default);
		}
	}
}
