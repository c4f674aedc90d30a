/*
 * Builds the list of notification properties that identify an alarm rule. The list holds the
 * rule's language name and its rule definition UUID, followed by whichever of three filter
 * settings the rule's property configuration holds. CreateDefaultNotificationProperties fixes the
 * order and hands each optional filter to IncludeRuleProperty.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn
{
	internal static class AlarmRuleExtensions
	{
		public static List<NotificationProperty> CreateDefaultNotificationProperties( this IAlarmRule alarmRule )
		{
			var properties = new List<NotificationProperty>
			{
				new NotificationProperty( "PiWeb.General.Language", alarmRule.Language.Name ),
			};
			properties.Add( new NotificationProperty( "PiWeb.General.AlarmRuleDefinitionUuid", alarmRule.Rule.Uuid.ToString() ) );
			IncludeRuleProperty( properties, alarmRule, "PiWeb.Config.Filter.CharacteristicName" );
			IncludeRuleProperty( properties, alarmRule, "PiWeb.Config.Filter.Characteristic" );
			IncludeRuleProperty( properties, alarmRule, "PiWeb.Config.Filter.Measurement" );
			return properties;
		}

		/// <summary>
		/// Adds the setting under its own name, serialized with ToSerializableString. A setting
		/// absent from the configuration is skipped rather than added empty, so the list ends up
		/// with two to five entries.
		/// </summary>
		private static void IncludeRuleProperty( ICollection<NotificationProperty> properties, IAlarmRule alarmRule, string rulePropertyName )
		{
			if ( !alarmRule.PropertyConfiguration.TryGetValue( rulePropertyName, out PropertyValue propertyValue ) )
				return;

			properties.Add( new NotificationProperty( rulePropertyName, propertyValue.ToSerializableString() ) );
		}
	}
}
