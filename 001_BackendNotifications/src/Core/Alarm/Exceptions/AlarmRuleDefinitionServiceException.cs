/*
 * An exception type with the three usual constructors, each passing its message and inner
 * exception unchanged to Exception.
 */
using System;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Exceptions
{
	public class AlarmRuleDefinitionServiceException : Exception
	{
		public AlarmRuleDefinitionServiceException()
		{
		}

		public AlarmRuleDefinitionServiceException( string message )
			: base( message )
		{
		}

		public AlarmRuleDefinitionServiceException( string message, Exception innerException )
			: base( message, innerException )
		{
		}
	}
}
