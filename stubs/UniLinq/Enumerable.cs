// Stand-in for UniLinq (the engine's copy of LINQ to objects under its own namespace): the
// operators that the code calls, each forwarding to System.Linq.Enumerable.
using System;
using System.Collections;
using System.Collections.Generic;
using L = System.Linq.Enumerable;

namespace UniLinq
{
	/// <summary>
	/// Only some of UniLinq's operators are here: Skip, Min, Any without a predicate and others
	/// that UniLinq has are not defined in this stub.
	/// </summary>
	public static class Enumerable
	{
		public static IEnumerable<int> Range(int start, int count)
		{
			return L.Range(start, count);
		}

		public static IEnumerable<T> Where<T>(this IEnumerable<T> source, Func<T, bool> predicate)
		{
			return L.Where(source, predicate);
		}

		public static IEnumerable<TR> Select<T, TR>(this IEnumerable<T> source, Func<T, TR> selector)
		{
			return L.Select(source, selector);
		}

		public static IEnumerable<TR> Select<T, TR>(this IEnumerable<T> source, Func<T, int, TR> selector)
		{
			return L.Select(source, selector);
		}

		public static IEnumerable<TR> SelectMany<T, TR>(this IEnumerable<T> source, Func<T, IEnumerable<TR>> selector)
		{
			return L.SelectMany(source, selector);
		}

		public static IEnumerable<TR> Cast<TR>(this IEnumerable source)
		{
			return L.Cast<TR>(source);
		}

		public static IEnumerable<TR> OfType<TR>(this IEnumerable source)
		{
			return L.OfType<TR>(source);
		}

		public static IEnumerable<T> AsEnumerable<T>(this IEnumerable<T> source)
		{
			return source;
		}

		public static List<T> ToList<T>(this IEnumerable<T> source)
		{
			return L.ToList(source);
		}

		public static T[] ToArray<T>(this IEnumerable<T> source)
		{
			return L.ToArray(source);
		}

		public static Dictionary<TK, TE> ToDictionary<T, TK, TE>(this IEnumerable<T> source, Func<T, TK> keySelector, Func<T, TE> elementSelector)
		{
			return L.ToDictionary(source, keySelector, elementSelector);
		}

		public static bool Any<T>(this IEnumerable<T> source, Func<T, bool> predicate)
		{
			return L.Any(source, predicate);
		}

		public static bool All<T>(this IEnumerable<T> source, Func<T, bool> predicate)
		{
			return L.All(source, predicate);
		}

		public static bool Contains<T>(this IEnumerable<T> source, T value)
		{
			return L.Contains(source, value);
		}

		public static int Count<T>(this IEnumerable<T> source)
		{
			return L.Count(source);
		}

		public static int Count<T>(this IEnumerable<T> source, Func<T, bool> predicate)
		{
			return L.Count(source, predicate);
		}

		public static T First<T>(this IEnumerable<T> source)
		{
			return L.First(source);
		}

		public static T First<T>(this IEnumerable<T> source, Func<T, bool> predicate)
		{
			return L.First(source, predicate);
		}

		public static T FirstOrDefault<T>(this IEnumerable<T> source)
		{
			return L.FirstOrDefault(source);
		}

		public static T FirstOrDefault<T>(this IEnumerable<T> source, Func<T, bool> predicate)
		{
			return L.FirstOrDefault(source, predicate);
		}

		public static T Last<T>(this IEnumerable<T> source)
		{
			return L.Last(source);
		}

		public static T ElementAt<T>(this IEnumerable<T> source, int index)
		{
			return L.ElementAt(source, index);
		}

		public static T ElementAtOrDefault<T>(this IEnumerable<T> source, int index)
		{
			return L.ElementAtOrDefault(source, index);
		}

		public static IEnumerable<T> Distinct<T>(this IEnumerable<T> source)
		{
			return L.Distinct(source);
		}

		public static IEnumerable<T> Concat<T>(this IEnumerable<T> first, IEnumerable<T> second)
		{
			return L.Concat(first, second);
		}

		public static IEnumerable<T> Union<T>(this IEnumerable<T> first, IEnumerable<T> second)
		{
			return L.Union(first, second);
		}

		public static IEnumerable<T> Except<T>(this IEnumerable<T> first, IEnumerable<T> second)
		{
			return L.Except(first, second);
		}

		public static IEnumerable<T> Intersect<T>(this IEnumerable<T> first, IEnumerable<T> second)
		{
			return L.Intersect(first, second);
		}

		public static IEnumerable<T> Reverse<T>(this IEnumerable<T> source)
		{
			return L.Reverse(source);
		}

		public static IEnumerable<T> Take<T>(this IEnumerable<T> source, int count)
		{
			return L.Take(source, count);
		}

		public static IEnumerable<T> TakeWhile<T>(this IEnumerable<T> source, Func<T, bool> predicate)
		{
			return L.TakeWhile(source, predicate);
		}

		public static System.Linq.IOrderedEnumerable<T> OrderBy<T, TK>(this IEnumerable<T> source, Func<T, TK> keySelector)
		{
			return L.OrderBy(source, keySelector);
		}

		public static System.Linq.IOrderedEnumerable<T> OrderByDescending<T, TK>(this IEnumerable<T> source, Func<T, TK> keySelector)
		{
			return L.OrderByDescending(source, keySelector);
		}

		public static System.Linq.IOrderedEnumerable<T> ThenBy<T, TK>(this System.Linq.IOrderedEnumerable<T> source, Func<T, TK> keySelector)
		{
			return L.ThenBy(source, keySelector);
		}

		public static IEnumerable<System.Linq.IGrouping<TK, T>> GroupBy<T, TK>(this IEnumerable<T> source, Func<T, TK> keySelector)
		{
			return L.GroupBy(source, keySelector);
		}

		public static int Sum(this IEnumerable<int> source)
		{
			return L.Sum(source);
		}

		public static int Sum<T>(this IEnumerable<T> source, Func<T, int> selector)
		{
			return L.Sum(source, selector);
		}

		public static long Sum<T>(this IEnumerable<T> source, Func<T, long> selector)
		{
			return L.Sum(source, selector);
		}

		public static int Max<T>(this IEnumerable<T> source, Func<T, int> selector)
		{
			return L.Max(source, selector);
		}
	}
}
