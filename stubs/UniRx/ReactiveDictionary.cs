// Stand-in for UniRx: ReactiveDictionary, a dictionary that tells ObserveAdd's observers about
// each new key.
using System;
using System.Collections.Generic;

namespace UniRx
{
	public struct DictionaryAddEvent<TKey, TValue>
	{
		public DictionaryAddEvent(TKey key, TValue value) : this()
		{
			Key = key;
			Value = value;
		}

		public TKey Key { get; private set; }
		public TValue Value { get; private set; }
	}

	public class ReactiveDictionary<TKey, TValue> : IDisposable
	{
		readonly Dictionary<TKey, TValue> inner = new Dictionary<TKey, TValue>();
		Subject<DictionaryAddEvent<TKey, TValue>> add;

		// Setting a new key is an add; setting a key already there replaces its value quietly.
		public TValue this[TKey key]
		{
			get { return inner[key]; }
			set
			{
				bool isNew = !inner.ContainsKey(key);
				inner[key] = value;
				if (isNew && add != null) add.OnNext(new DictionaryAddEvent<TKey, TValue>(key, value));
			}
		}

		public bool ContainsKey(TKey key)
		{
			return inner.ContainsKey(key);
		}

		public IObservable<DictionaryAddEvent<TKey, TValue>> ObserveAdd()
		{
			return add ?? (add = new Subject<DictionaryAddEvent<TKey, TValue>>());
		}

		// Ends ObserveAdd's observers.
		public void Dispose()
		{
			if (add == null) return;
			add.OnCompleted();
			add.Dispose();
			add = null;
		}
	}
}
