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
