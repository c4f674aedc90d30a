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

		public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
		{
			key = pair.Key;
			value = pair.Value;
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
