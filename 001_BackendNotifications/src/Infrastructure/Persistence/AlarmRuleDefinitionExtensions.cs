/*
 * Converts alarm rule definitions between the ORM mapping entity and the core
 * AlarmRuleDefinitionBinary in both directions, copying the uuid and the raw package bytes. Both
 * conversions throw ArgumentNullException on null input instead of returning null.
 */
using System;

using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm;
using Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.Alarms.Mapping;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.Persistence
{
    public static class AlarmRuleDefinitionExtensions
    {
        public static AlarmRuleDefinitionBinary ToBinary(this AlarmRuleDefinition mappingAlarmRuleDefinition)
        {
            if (mappingAlarmRuleDefinition == null)
            {
                throw new ArgumentNullException(nameof(mappingAlarmRuleDefinition));
            }

            // The mapping entity's Package becomes the binary's Content, and ToMapping below
            // reverses exactly this pairing.
            return new AlarmRuleDefinitionBinary(mappingAlarmRuleDefinition.Uuid, mappingAlarmRuleDefinition.Package);
        }

        public static AlarmRuleDefinition ToMapping(this AlarmRuleDefinitionBinary binary)
        {
            if (binary == null)
            {
                throw new ArgumentNullException(nameof(binary));
            }

            return new AlarmRuleDefinition
            {
                Uuid = binary.Uuid,
                Package = binary.Content
            };
        }
    }
}
