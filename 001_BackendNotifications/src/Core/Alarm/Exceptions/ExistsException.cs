/*
 * Sealed alarm rule definition service exception for an item that already exists, with an optional
 * message.
 */
namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Exceptions
{
	public sealed class ExistsException : AlarmRuleDefinitionServiceException
	{
		public ExistsException()
		{
		}

		public ExistsException( string message )
			: base( message )
		{
		}
	}
}
