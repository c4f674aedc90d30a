// Stand-in for the platform's Common collection helpers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.PiWeb.Common.Collections
{
	public static class EnumerableExtensions
	{
		public static bool ContainsAny<T>(this IEnumerable<T> source, IEnumerable<T> values)
		{
			var set = new HashSet<T>(source);
			return values.Any(set.Contains);
		}

		public static bool IsEmpty<T>(this IEnumerable<T> source) => !source.Any();

		public static IEnumerable<T> FilterNull<T>(this IEnumerable<T> source) where T : class => source.Where(item => item != null);

		public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
		{
			foreach (var item in source)
				action(item);
		}

		public static List<T> GetRange<T>(this IEnumerable<T> source, int index, int count) => source.Skip(index).Take(count).ToList();

		public static bool SequenceEqual<T>(this IEnumerable<T> first, IEnumerable<T> second, Func<T, T, bool> equals)
		{
			var left = first.ToList();
			var right = second.ToList();
			return left.Count == right.Count && left.Zip(right, equals).All(equal => equal);
		}

		public static bool DictionaryEquals<TKey, TValue>(this IDictionary<TKey, TValue> first, IDictionary<TKey, TValue> second, IEqualityComparer<TValue> valueComparer)
		{
			if (first == null || second == null)
				return first == null && second == null;
			return first.Count == second.Count && first.All(entry => second.TryGetValue(entry.Key, out var value) && valueComparer.Equals(entry.Value, value));
		}

		public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
		{
			key = pair.Key;
			value = pair.Value;
		}
	}

	public class ReadOnlyList<T> : System.Collections.ObjectModel.ReadOnlyCollection<T>
	{
		public ReadOnlyList(IEnumerable<T> items) : base(items.ToList())
		{ }
	}

	/// <summary>A cache that keeps the most recently used entries: when it holds more than <c>maxSize</c> entries it shrinks to <c>size</c>.</summary>
	public class LruCache<TKey, TValue>
	{
		private readonly int _Size;
		private readonly int _MaxSize;
		private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> _Entries = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>();
		private readonly LinkedList<KeyValuePair<TKey, TValue>> _Order = new LinkedList<KeyValuePair<TKey, TValue>>();
		private readonly object _Lock;

		public LruCache(int size, int maxSize, bool synchronized)
		{
			_Size = size;
			_MaxSize = Math.Max(size, maxSize);
			_Lock = synchronized ? new object() : null;
		}

		private T Locked<T>(Func<T> action)
		{
			if (_Lock == null)
				return action();
			lock (_Lock)
				return action();
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			var node = Locked(() =>
			{
				if (!_Entries.TryGetValue(key, out var found))
					return null;
				_Order.Remove(found);
				_Order.AddFirst(found);
				return found;
			});
			value = node == null ? default : node.Value.Value;
			return node != null;
		}

		public void Add(TKey key, TValue value)
		{
			Locked(() =>
			{
				if (_Entries.TryGetValue(key, out var existing))
					_Order.Remove(existing);
				_Entries[key] = _Order.AddFirst(new KeyValuePair<TKey, TValue>(key, value));
				if (_Entries.Count > _MaxSize)
				{
					while (_Entries.Count > _Size)
					{
						_Entries.Remove(_Order.Last.Value.Key);
						_Order.RemoveLast();
					}
				}

				return true;
			});
		}

		public void Clear()
		{
			Locked(() =>
			{
				_Entries.Clear();
				_Order.Clear();
				return true;
			});
		}
	}

	public interface IBidiDictionary<TFirst, TSecond>
	{
		TSecond this[TFirst first] { get; }

		TFirst this[TSecond second] { get; }
	}

	/// <summary>A dictionary that maps both ways; each value occurs once.</summary>
	public class BidiDictionary<TFirst, TSecond> : IBidiDictionary<TFirst, TSecond>
	{
		private readonly Dictionary<TFirst, TSecond> _Forward;
		private readonly Dictionary<TSecond, TFirst> _Backward;

		public BidiDictionary(IDictionary<TFirst, TSecond> values)
		{
			_Forward = new Dictionary<TFirst, TSecond>(values);
			_Backward = values.ToDictionary(v => v.Value, v => v.Key);
		}

		public TSecond this[TFirst first] => _Forward[first];

		public TFirst this[TSecond second] => _Backward[second];
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Common.Comparer
{
	public static class SetCompareUtils
	{
		public static bool SetEquals<T>(IEnumerable<T> first, IEnumerable<T> second) => SetEquals(first, second, EqualityComparer<T>.Default);

		public static bool SetEquals<T>(IEnumerable<T> first, IEnumerable<T> second, IEqualityComparer<T> comparer)
		{
			if (first == null || second == null)
				return first == null && second == null;
			return new HashSet<T>(first, comparer).SetEquals(second);
		}

		public static int ComputeSetHashCode<T>(IEnumerable<T> values)
		{
			return values?.Distinct().Aggregate(0, (hash, value) => hash ^ (value?.GetHashCode() ?? 0)) ?? 0;
		}
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Common.Enum
{
	public static class EnumParser<T> where T : struct
	{
		public static T Parse(string value) => (T)System.Enum.Parse(typeof(T), value, true);
	}
}
