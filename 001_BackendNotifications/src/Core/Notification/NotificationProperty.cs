/*
 * Holds one key/value pair attached to a notification and fixes its data type from the runtime
 * type of the value at construction. The typed getters check that data type before casting and
 * throw PropertyDataTypeException on a mismatch. A value can therefore only be read back as the
 * kind it was built from.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.NotificationService;
using Zenlelio.WELVIREL.PiWeb.Common.DateTime;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification
{
	public class NotificationProperty
	{
		public NotificationProperty(string key, object value)
		{
			Key = key;
			Value = value;

			// Only string, int, double, DateTimeOffset, DateTime and bool are accepted. Null,
			// long, float or any other type reaches the default branch and throws.
			switch (value)
			{
				case string _:
					DataType = NotificationPropertyDataType.String;
					break;
				case int _:
					DataType = NotificationPropertyDataType.Integer;
					break;
				case double _:
					DataType = NotificationPropertyDataType.Numeric;
					break;
				case DateTimeOffset dateTimeOffset:
					DataType = NotificationPropertyDataType.DateTime;
					Value = dateTimeOffset.Truncate(NotificationFacts.DateTimePrecision);
					break;
				// A DateTime is turned into a DateTimeOffset first, so GetDatetimeValue's cast
				// works for both inputs. A Local or Unspecified DateTime takes the local offset.
				case DateTime dateTime:
					DataType = NotificationPropertyDataType.DateTime;
					Value = new DateTimeOffset(dateTime).Truncate(NotificationFacts.DateTimePrecision);
					break;
				case bool _:
					DataType = NotificationPropertyDataType.Boolean;
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(value), "The type of value is not supported.");
			}
		}

		public string Key { get; }

		public NotificationPropertyDataType DataType { get; }

		public object Value { get; }

		public string GetStringValue()
		{
			if (DataType == NotificationPropertyDataType.String)
			{
				return Value.ToString();
			}

			throw new PropertyDataTypeException($"Value has a different data type: {DataType}");
		}

		public bool GetBoolValue()
		{
			if (DataType == NotificationPropertyDataType.Boolean)
			{
				return (bool)Value;
			}

			throw new PropertyDataTypeException($"Value has a different data type: {DataType}");
		}

		public int GetIntValue()
		{
			if (DataType == NotificationPropertyDataType.Integer)
			{
				return (int)Value;
			}

			throw new PropertyDataTypeException($"Value has a different data type: {DataType}");
		}

		public double GetDoubleValue()
		{
			if (DataType == NotificationPropertyDataType.Numeric)
			{
				return (double)Value;
			}

			throw new PropertyDataTypeException($"Value has a different data type: {DataType}");
		}

		public DateTimeOffset GetDatetimeValue()
		{
			if (DataType == NotificationPropertyDataType.DateTime)
			{
				return (DateTimeOffset)Value;
			}

			throw new PropertyDataTypeException($"Value has a different data type: {DataType}");
		}

		public Guid GetGuidValue()
		{
			// Needs a String property whose text parses as a Guid. Any other type throws
			// PropertyDataTypeException, and unparsable text makes the Guid constructor throw.
			return new Guid(GetStringValue());
		}

		public object GetValue()
		{
			return Value;
		}

		public override string ToString()
		{
			return $"{Key}: '{Value}' [{DataType}]";
		}
	}
}
