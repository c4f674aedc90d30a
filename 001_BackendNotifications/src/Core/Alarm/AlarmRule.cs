/*
 * Holds one alarm rule's identity, owner, target part, status, language and property settings, and
 * passes business events on to its rule definition. Process first asks the definition whether it
 * can handle the event. Only when it can does Process create the owner-scoped settings,
 * configuration, inspection plan and measurement services, plus a notification service bound to
 * this rule, and pass them with the event and the rule itself to the definition. Property settings
 * are read by key through the typed lookup helpers.
 */
using System;
using System.Collections.Immutable;
using System.Globalization;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm
{
    public class AlarmRule : IAlarmRule
    {
        public AlarmRule(
           string owner,
           string name,
           Guid uuid,
           Guid partUuid,
           IAlarmRuleDefinition rule,
           AlarmRuleStatus status,
           CultureInfo language,
           IImmutableDictionary<string, PropertyValue> propertyConfiguration)
        {
            Uuid = uuid;
            // Name and owner must contain a non-whitespace character, and the exception message is
            // the parameter name. The rule definition and the language are stored without a null
            // check.
            Name = !string.IsNullOrWhiteSpace(name) ? name : throw new ArgumentException(nameof(name));
            Owner = !string.IsNullOrWhiteSpace(owner) ? owner : throw new ArgumentException(nameof(owner));
            PartUuid = partUuid;
            Rule = rule;
            Status = status;
            Language = language;
            PropertyConfiguration = propertyConfiguration ?? throw new ArgumentNullException(nameof(propertyConfiguration));
        }

        /// <summary>
        /// Copies each field from the stored rule info without the blank-name and blank-owner
        /// checks that the other constructor applies.
        /// </summary>
        public AlarmRule(AlarmRuleInfo alarmRuleInfo, IAlarmRuleDefinition alarmRuleDefinition)
        {
            if (alarmRuleInfo == null)
            {
                throw new ArgumentNullException(nameof(alarmRuleInfo));
            }

            Owner = alarmRuleInfo.Owner;
            Name = alarmRuleInfo.Name;
            Uuid = alarmRuleInfo.Uuid;
            PartUuid = alarmRuleInfo.PartUuid;
            Rule = alarmRuleDefinition;
            Status = alarmRuleInfo.Status;
            Language = alarmRuleInfo.Language;
            PropertyConfiguration = alarmRuleInfo.PropertyConfiguration;
        }

        public Guid Uuid { get; }

        public string Name { get; }

        public string Owner { get; }

        public Guid PartUuid { get; }

        public IAlarmRuleDefinition Rule { get; }

        public AlarmRuleStatus Status { get; }

        public CultureInfo Language { get; }

        public IImmutableDictionary<string, PropertyValue> PropertyConfiguration { get; }

        public void Process(IBusinessEvent sourceBusinessEvent, IServiceFactory serviceFactory)
        {
            if (sourceBusinessEvent == null) { throw new ArgumentNullException(nameof(sourceBusinessEvent)); }
            if (serviceFactory == null) { throw new ArgumentNullException(nameof(serviceFactory)); }

            // Rule is dereferenced without a null check, so a rule needs a definition before it
            // processes events. When the definition declines the event, no services are created.
            if (!Rule.CanProcess(sourceBusinessEvent))
            {
                return;
            }

            var settingsService = serviceFactory.CreateSettingsService(Owner);
            var configurationService = serviceFactory.CreateConfigurationService(Owner);
            var inspectionPlanService = serviceFactory.CreateInspectionPlanService(Owner);
            var measurementService = serviceFactory.CreateMeasurementService(Owner);
            // The notification service is scoped to this rule, while the other four services are
            // scoped to its owner.
            var notificationService = serviceFactory.CreateNotificationService(this);

            Rule.Process(sourceBusinessEvent, this, configurationService, settingsService, inspectionPlanService, measurementService, notificationService);
        }

        public T GetPropertyConfigurationValue<T>(string key, T defaultValue = default)
        {
            // Any failed lookup, whether the key is missing or the value cannot be converted,
            // yields defaultValue; for example, GetPropertyConfigurationValue("x", 5) returns 5
            // when "x" is not configured.
            return TryGetPropertyConfigurationValue(key, out T value) ? value : defaultValue;
        }

        public bool TryGetPropertyConfigurationValue<T>(string key, out T value)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            // The out parameter is set first, so a missing key returns false with value at
            // default(T). A found key leaves the conversion to PropertyValue.TryGetValue.
            value = default(T);
            if (!PropertyConfiguration.TryGetValue(key, out var propertyValue))
            {
                return false;
            }

            return propertyValue.TryGetValue(out value);
        }
    }
}
