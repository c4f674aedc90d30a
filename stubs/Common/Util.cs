// Stand-in for the platform's Common utilities: SQL Server date range tools, date truncation.
namespace Zenlelio.WELVIREL.PiWeb.Common.Util
{
	/// <summary>The range and precision of SQL Server's datetime type, which the server's dates keep.</summary>
	public static class SqlServerDateTimeTools
	{
		public static readonly System.DateTime MinValue = new System.DateTime(1773, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
		public static readonly System.DateTime MaxValue = new System.DateTime(9999, 12, 31, 23, 59, 59, 997, System.DateTimeKind.Utc);

		public static bool CheckValueRange(System.DateTime value) => value >= MinValue && value <= MaxValue;

		public static System.DateTime NormalizeValue(System.DateTime value)
		{
			if (value < MinValue)
				return MinValue;
			return value > MaxValue ? MaxValue : value;
		}
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Common.Util
{
	public static class TryConvert
	{
		public static bool ToInt16(object value, out short result)
		{
			result = 0;
			try
			{
				if (value == null)
					return false;
				result = System.Convert.ToInt16(value, System.Globalization.CultureInfo.InvariantCulture);
				return true;
			}
			catch (System.Exception exception) when (exception is System.FormatException || exception is System.InvalidCastException || exception is System.OverflowException)
			{
				return false;
			}
		}
	}

	public static class ObjectExtensions
	{
		public static void ThrowIfNull(this object value, string name)
		{
			if (value == null)
				throw new System.ArgumentNullException(name);
		}
	}

	public static class DoubleExtensions
	{
		public static bool IsEqualTo(this double value, double other, double epsilon) => System.Math.Abs(value - other) <= epsilon;
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Common.Strings
{
	public static class StringListTools
	{
		/// <summary>Splits at <paramref name="separator"/>, except inside a part enclosed in <paramref name="quote"/>s; the quotes are removed.</summary>
		public static System.Collections.Generic.List<string> Split(string value, char separator, char quote)
		{
			var parts = new System.Collections.Generic.List<string>();
			var current = new System.Text.StringBuilder();
			var quoted = false;
			foreach (var character in value ?? "")
			{
				if (character == quote)
					quoted = !quoted;
				else if (character == separator && !quoted)
				{
					parts.Add(current.ToString());
					current.Clear();
				}
				else
					current.Append(character);
			}

			parts.Add(current.ToString());
			return parts;
		}
	}

	public static class RegExTools
	{
		/// <summary>The regular expression of a wildcard text: '*' any text, '?' one character.</summary>
		public static string WildcardToRegex(string wildcard)
		{
			return "^" + System.Text.RegularExpressions.Regex.Escape(wildcard ?? "").Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
		}
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Common.DateTime
{
	public static class DateTimeOffsetExtensions
	{
		public static System.DateTimeOffset Truncate(this System.DateTimeOffset value, System.TimeSpan precision)
		{
			if (precision <= System.TimeSpan.Zero)
				return value;
			return value.AddTicks(-(value.Ticks % precision.Ticks));
		}
	}
}
