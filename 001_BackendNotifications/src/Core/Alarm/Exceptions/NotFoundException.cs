/*
 * Sealed alarm rule definition service exception for an item that cannot be found, with an
 * optional message.
 */
namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Exceptions
{
	public sealed class NotFoundException : AlarmRuleDefinitionServiceException
	{
		public NotFoundException()
		{
		}

		public NotFoundException( string message )
			: base( message )
		{
		}
	}
}
