/*
 * Holds the enums for per-notification states and property data types, a one-millisecond precision
 * constant for stored timestamps, and an exception type that carries only a message.
 */
using System;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.NotificationService
{
	/// <summary>
	/// Unread is 0, so a default ReadState is Unread; the other state enums likewise default to
	/// their first member.
	/// </summary>
	public enum ReadState
	{
		Unread,
		Read
	}

	public enum MarkState
	{
		Unmarked,
		Marked
	}

	public enum ChangeState
	{
		NotChanged,
		Changed
	}

	public enum NotificationPropertyDataType
	{
		String,
		Integer,
		Numeric,
		DateTime,
		Boolean,
		Guid
	}

	public static class NotificationFacts
	{
		/// <summary>
		/// Timestamps of notification properties are stored with this precision.
		/// </summary>
		public static readonly TimeSpan DateTimePrecision = TimeSpan.FromMilliseconds( 1 );
	}

	public class PropertyDataTypeException : Exception
	{
		public PropertyDataTypeException( string message )
			: base( message )
		{
		}
	}
}
