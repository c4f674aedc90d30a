/*
 * Extension helpers that read one characteristic's measured value from a measurement and compare
 * measurement times after converting both to UTC.
 */
using System;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common
{
	/// <summary>
	/// Some simple utilities for working with data measurements.
	/// </summary>
	public static class DataMeasurementUtils
	{
		#region members

		#endregion

		#region static methods

		/// <summary>
		/// Takes the first characteristic whose Uuid matches. It returns false with measuredValue 0
		/// when none matches or the value is empty, so a 0 out value only counts when the result is
		/// true.
		/// </summary>
		public static bool TryGetMeasuredValue(this DataMeasurement measurement, Guid characteristicUuid, out double measuredValue)
		{
			var characteristic = measurement.Characteristics.FirstOrDefault(c => c.Uuid == characteristicUuid);
			if (characteristic == null)
			{
				measuredValue = 0;
				return false;
			}
			if (!characteristic.Value.MeasuredValue.HasValue)
			{
				measuredValue = 0;
				return false;
			}
			measuredValue = characteristic.Value.MeasuredValue.Value;
			return true;
		}

		public static bool HaveEqualTime(this DataMeasurement left, DataMeasurement right)
		{
			if (left == null)
			{
				throw new ArgumentNullException("left");
			}
			if (right == null)
			{
				throw new ArgumentNullException("right");
			}

			// Comparing in UTC lets times of different DateTime kinds that name the same instant
			// compare equal. Two missing times count as equal.
			DateTime? leftTime = left.Time?.ToUniversalTime();
			DateTime? rightTime = right.Time?.ToUniversalTime();
			if (leftTime.HasValue != rightTime.HasValue)
			{
				return false; // nulls are not considered equal
			}
			if (!leftTime.HasValue)
			{
				return true;
			}
			return leftTime.GetValueOrDefault() == rightTime.GetValueOrDefault();
		}

		public static bool HasLaterTime(this DataMeasurement left, DataMeasurement right)
		{
			if (left == null)
			{
				throw new ArgumentNullException("left");
			}
			if (right == null)
			{
				throw new ArgumentNullException("right");
			}

			DateTime? leftTime = left.Time?.ToUniversalTime();
			DateTime? rightTime = right.Time?.ToUniversalTime();
			// The comparison is strict: left 10:01 against right 10:00 gives true, while equal
			// times or a missing time on either side give false.
			if (!leftTime.HasValue || !rightTime.HasValue)
			{
				return false; // nulls are not considered to be later
			}
			return leftTime.GetValueOrDefault() > rightTime.GetValueOrDefault();
		}

		#endregion
	}
}
