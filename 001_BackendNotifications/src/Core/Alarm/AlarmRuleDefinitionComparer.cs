/*
 * Compares alarm rule definitions by value. It checks identity fields, the invariant-culture name,
 * description and category, and the string properties. It then compares the available settings
 * collection through private overloads that walk categories, property definitions and their value
 * options. Every overload returns true for the same reference and false when exactly one side is
 * null. The hash leaves out the settings collection, so definitions that differ only in settings
 * still get the same hash, and Equals then tells them apart.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm
{
	public class AlarmRuleDefinitionComparer : IEqualityComparer<IAlarmRuleDefinition>
	{
		/// <summary>
		/// The constructor is private, so callers use the shared Instance.
		/// </summary>
		private AlarmRuleDefinitionComparer()
		{
		}

		private static bool Equals(PropertyDefinitionCollection x, PropertyDefinitionCollection y)
		{
			if (ReferenceEquals(x, y))
			{
				return true;
			}
			if (x == null || y == null)
			{
				return false;
			}

			// SequenceEqual follows the enumeration order of each dictionary's values, so the same
			// categories or entries listed in a different order count as different.
			return x.Categories.Values.SequenceEqual(y.Categories.Values, Equals) &&
				   x.Entries.Values.SequenceEqual(y.Entries.Values, Equals);
		}

		private static bool Equals(Category x, Category y)
		{
			if (ReferenceEquals(x, y))
			{
				return true;
			}
			if (x == null || y == null)
			{
				return false;
			}

			// Names are read in the invariant culture, so localized display names in other
			// cultures have no effect on equality.
			return x.Id == y.Id &&
				   x.Priority == y.Priority &&
				   string.Equals(x.Name(CultureInfo.InvariantCulture), y.Name(CultureInfo.InvariantCulture));
		}

		private static bool Equals(PropertyDefinition x, PropertyDefinition y)
		{
			if (ReferenceEquals(x, y))
			{
				return true;
			}
			if (x == null || y == null)
			{
				return false;
			}

			return x.Id == y.Id &&
				   Equals(x.DefaultValue, y.DefaultValue) &&
				   x.CategoryId == y.CategoryId &&
				   x.Type == y.Type &&
				   string.Equals(x.Name(CultureInfo.InvariantCulture), y.Name(CultureInfo.InvariantCulture)) &&
				   string.Equals(x.Description(CultureInfo.InvariantCulture), y.Description(CultureInfo.InvariantCulture)) &&
				   x.Options.SequenceEqual(y.Options, Equals);
		}

		private static bool Equals(ValueOption x, ValueOption y)
		{
			if (ReferenceEquals(x, y))
			{
				return true;
			}
			if (x == null || y == null)
			{
				return false;
			}

			return x.Value == y.Value &&
				   string.Equals(x.Name(CultureInfo.InvariantCulture), y.Name(CultureInfo.InvariantCulture)) &&
				   string.Equals(x.Description(CultureInfo.InvariantCulture), y.Description(CultureInfo.InvariantCulture));
		}

		public bool Equals(IAlarmRuleDefinition x, IAlarmRuleDefinition y)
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
				   x.RequiredFeatureLevel == y.RequiredFeatureLevel &&
				   x.Type == y.Type &&
				   string.Equals(x.GetName(CultureInfo.InvariantCulture), y.GetName(CultureInfo.InvariantCulture)) &&
				   string.Equals(x.GetDescription(CultureInfo.InvariantCulture), y.GetDescription(CultureInfo.InvariantCulture)) &&
				   string.Equals(x.GetCategory(CultureInfo.InvariantCulture), y.GetCategory(CultureInfo.InvariantCulture)) &&
				   x.Properties.DictionaryEquals(y.Properties.ToDictionary(p => p.Key, p => p.Value), StringComparer.Ordinal) &&
				   Equals(x.AvailableAlarmRuleSettings, y.AvailableAlarmRuleSettings);
		}

		public int GetHashCode(IAlarmRuleDefinition obj)
		{
			// ReSharper disable once NonReadonlyMemberInGetHashCode
			int result = 17;
			// This uses the usual 17/23 multiply-and-add combination, and overflow wraps in an
			// unchecked context.
			result = result * 23 + obj.Uuid.GetHashCode();
			result = result * 23 + obj.RequiredFeatureLevel.GetHashCode();
			result = result * 23 + obj.Type.GetHashCode();
			result = result * 23 + obj.GetName(CultureInfo.InvariantCulture).GetHashCode();
			result = result * 23 + obj.GetDescription(CultureInfo.InvariantCulture).GetHashCode();
			result = result * 23 + obj.GetCategory(CultureInfo.InvariantCulture).GetHashCode();
			int subresult = 0;

			// Each property's hash is added into subresult, so the total does not depend on the
			// order the properties are visited in.
			foreach (var property in obj.Properties.OrderBy(p => p.Key))
			{
				int subsubresult = 17;
				subsubresult = subsubresult * 23 + property.Key?.GetHashCode() ?? 0;
				subsubresult = subsubresult * 23 + property.Value?.GetHashCode() ?? 0;
				subresult += subsubresult;
			}

			// AvailableAlarmRuleSettings is left out of the hash; equal definitions still hash the
			// same.
			result = result * 23 + subresult;
			return result;
		}

		/// <summary>
		/// One shared comparer is enough because the comparer holds no state.
		/// </summary>
		public static AlarmRuleDefinitionComparer Instance { get; } = new AlarmRuleDefinitionComparer();
	}
}
