/*
 * Compares AlarmRuleInfo instances by value over every field they expose. The property
 * configurations count as equal when they hold the same keys, matched ordinally, with equal values
 * by default object equality. The hash uses only Uuid: infos that are equal always share a Uuid,
 * and infos that differ only in other fields land in the same bucket and are told apart by Equals.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm
{
	/// <summary>
	/// A <see cref="IEqualityComparer{T}"/> comparing <see cref="AlarmRuleInfo"/>s.
	/// </summary>
	public class AlarmRuleInfoComparer : IEqualityComparer<AlarmRuleInfo>
	{
		private static bool Equals<TKey, TValue>(IImmutableDictionary<TKey, TValue> x, IImmutableDictionary<TKey, TValue> y, IEqualityComparer<TKey> keyComparer, IEqualityComparer<TValue> valueComparer)
		{
			if (ReferenceEquals(x, y))
			{
				return true;
			}
			if (x == null || y == null)
			{
				return false;
			}

			// Both dictionaries are copied into Dictionary instances built with keyComparer, so
			// keys are matched ordinally whatever comparer each immutable dictionary carries.
			return x.ToDictionary(m => m.Key, m => m.Value, keyComparer).DictionaryEquals(y.ToDictionary(m => m.Key, m => m.Value, keyComparer), valueComparer);
		}

		/// <summary>
		/// Equals.
		/// </summary>
		/// <param name="x">x.</param>
		/// <param name="y">y.</param>
		/// <returns>true/false.</returns>
		public bool Equals(AlarmRuleInfo x, AlarmRuleInfo y)
		{
			if (ReferenceEquals(x, y))
			{
				return true;
			}
			if (x == null || y == null)
			{
				return false;
			}

			return x.Uuid == y.Uuid &&
				   string.Equals(x.Name, y.Name) &&
				   string.Equals(x.Owner, y.Owner) &&
				   x.PartUuid == y.PartUuid &&
				   x.AlarmRuleDefinitionUuid == y.AlarmRuleDefinitionUuid &&
				   x.Status == y.Status &&
				   Equals(x.Language, y.Language) &&
				   Equals(x.PropertyConfiguration, y.PropertyConfiguration, StringComparer.Ordinal, EqualityComparer<object>.Default);
		}

		/// <summary>
		/// GetHashCode.
		/// </summary>
		/// <param name="obj">obj.</param>
		/// <returns>hash code.</returns>
		public int GetHashCode(AlarmRuleInfo obj)
		{
			return obj.Uuid.GetHashCode();
		}
	}
}
