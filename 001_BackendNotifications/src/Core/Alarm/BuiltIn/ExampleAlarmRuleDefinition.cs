/*
 * Defines a demonstration alarm rule whose settings cover each property type the configuration
 * model offers: integer, boolean, enum, string, double, and the characteristic and measurement
 * filters. The constructor builds the setting definitions once. Process then reads the rule's
 * configured value for every definition and looks up the rule's part to get a readable path. It
 * stores one low-priority notification that lists all entered values, with FormatValue turning
 * each value, including filter conditions, into text. CanProcess accepts every business event, so
 * the rule runs for any event it is handed.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

#endregion

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn
{
    /// <summary>
    ///     Represents an example alarm rule-definition which allows configuring all possible types of alarm rule configuration-properties
    /// </summary>
    [Browsable(true)]
    [Guid("62D9CE51-0265-4BB6-9A1C-7EEF3CDF6AD5")]
    public class ExampleAlarmRuleDefinition : BuiltInAlarmRuleDefinitionBase
    {
        /// <summary>
        /// Builds the immutable setting catalogue once per instance. Categories and properties both
        /// end up in dictionaries keyed by Id, so each Id has to be unique within its collection.
        /// </summary>
        public ExampleAlarmRuleDefinition()
        {
            // The double setting's format "0.00### \mm" shows at least two and at most five
            // decimals followed by a literal "mm". So the default 12.345 renders as "12.345 mm",
            // and 12.3 would render as "12.30 mm".
            this.AvailableAlarmRuleSettings = new PropertyDefinitionCollectionBuilder
            {
                Categories = new[]
                {
                    new CategoryBuilder
                    {
                        // The Id "filter" is the value that the three filter properties reference
                        // through CategoryId, which groups them under this one localized category.
                        Id = "filter", Name = culture => ResourceHelper.Get<ExampleAlarmRuleDefinition>( "Filter", culture ), Priority = 1
                    }.ToImmutable()
                }.ToImmutableDictionary( c => c.Id ),
                Properties = new PropertyDefinition[]
                {
                    new PropertyDefinitionBuilder
                    {
                        // The constraints bound the value to 0 through 100. In the format the
                        // backslash escapes the percent sign, so under .NET custom numeric
                        // formatting the default 50 shows as "50 %" instead of being scaled to
                        // 5000.
                        Id = "integer", DefaultValue = 50, Priority = 1, Name = culture => ResourceHelper.Get<ExampleAlarmRuleDefinition>( "Prop.Integer", culture ),
                        Description = culture => ResourceHelper.Get<ExampleAlarmRuleDefinition>( "Integer", culture ), Type = PropertyType.Integer,
                        AdditionalConstraints = ImmutableDictionary<string, string>.Empty.Add( "minimum", "0" ).Add( "maximum", "100" ).Add( "format", @"0 \%" )
                    }.ToImmutable(),
                    new PropertyDefinitionBuilder
                    {
                        Id = "bool", DefaultValue = true, Priority = 2, Name = culture => ResourceHelper.Get<ExampleAlarmRuleDefinition>( "Prop.Toggle", culture ),
                        Description = culture => ResourceHelper.Get<ExampleAlarmRuleDefinition>( "Toggle", culture ), Type = PropertyType.Boolean
                    }.ToImmutable(),
                    new PropertyDefinitionBuilder
                    {
                        Id = "choice", DefaultValue = "option2", Priority = 3, Name = culture => ResourceHelper.Get<ExampleAlarmRuleDefinition>( "Prop.Choice", culture ),
                        Description = culture => ResourceHelper.Get<ExampleAlarmRuleDefinition>( "Choice", culture ), Type = PropertyType.Enum, Options = new[]
                        {
                            new ValueOptionBuilder {Value = "option1", Name = culture => ResourceHelper.Get<ExampleAlarmRuleDefinition>( "Prop.Option1", culture ), Description = culture => ResourceHelper.Get<ExampleAlarmRuleDefinition>( "Option1", culture )}.ToImmutable(),
                            new ValueOptionBuilder {Value = "option2", Name = culture => ResourceHelper.Get<ExampleAlarmRuleDefinition>( "Prop.Option2", culture ), Description = culture => ResourceHelper.Get<ExampleAlarmRuleDefinition>( "Option2", culture )}.ToImmutable(),
                            new ValueOptionBuilder {Value = "option3", Name = culture => ResourceHelper.Get<ExampleAlarmRuleDefinition>( "Prop.Option3", culture ), Description = culture => ResourceHelper.Get<ExampleAlarmRuleDefinition>( "Option3", culture )}.ToImmutable()
                        }.ToImmutableList()
                    }.ToImmutable(),
                    new PropertyDefinitionBuilder
                    {
                        Id = "text", DefaultValue = "<Enter your name>", Priority = 4, Name = culture => ResourceHelper.Get<ExampleAlarmRuleDefinition>( "Prop.Text", culture ),
                        Description = culture => ResourceHelper.Get<ExampleAlarmRuleDefinition>( "Text", culture ), Type = PropertyType.String
                    }.ToImmutable(),
                    new PropertyDefinitionBuilder
                    {
                        Id = "double", DefaultValue = 12.345, Priority = 5, Name = culture => ResourceHelper.Get<ExampleAlarmRuleDefinition>( "Prop.Double", culture ),
                        Description = culture => ResourceHelper.Get<ExampleAlarmRuleDefinition>( "Double", culture ), Type = PropertyType.Double,
                        AdditionalConstraints = ImmutableDictionary<string, string>.Empty.Add( "format", "0.00### \\mm" )
                    }.ToImmutable(),

                    // Stuff to be categorized
                    new PropertyDefinitionBuilder
                    {
                        Id = "nameFilter", Priority = 0, Name = culture => ResourceHelper.Get<ExampleAlarmRuleDefinition>( "Prop.NameFilter", culture ),
                        Description = culture => ResourceHelper.Get<ExampleAlarmRuleDefinition>( "NameFilter", culture ), Type = PropertyType.String, CategoryId = "filter"
                    }.ToImmutable(),
                    new PropertyDefinitionBuilder
                    {
                        Id = "characteristicFilter", Priority = 1,
                        Name = culture => ResourceHelper.Get<ExampleAlarmRuleDefinition>( "Prop.CharacteristicFilter", culture ),
                        Description = culture => ResourceHelper.Get<ExampleAlarmRuleDefinition>( "CharacteristicFilter", culture ),
                        Type = PropertyType.CharacteristicFilter, CategoryId = "filter"
                    }.ToImmutable(),
                    new PropertyDefinitionBuilder
                    {
                        Id = "measurementFilter", Priority = 2,
                        Name = culture => ResourceHelper.Get<ExampleAlarmRuleDefinition>( "Prop.MeasurementFilter", culture ),
                        Description = culture => ResourceHelper.Get<ExampleAlarmRuleDefinition>( "MeasurementFilter", culture ),
                        Type = PropertyType.MeasurementFilter, CategoryId = "filter"
                    }.ToImmutable()
                }.ToImmutableDictionary( e => e.Id )
            }.ToImmutable();
        }

        /// <summary>
        /// No fixed properties are published for this definition; every access returns the empty
        /// dictionary.
        /// </summary>
        public override ImmutableDictionary<string, string> Properties => ImmutableDictionary<string, string>.Empty;

        /// <summary>
        /// Assigned only in the constructor, so the definitions Process iterates stay the same for
        /// the instance's lifetime.
        /// </summary>
        public override PropertyDefinitionCollection AvailableAlarmRuleSettings { get; }

        public override bool CanProcess( IBusinessEvent businessEvent )
        {
            // No filtering by event type or content: every business event is accepted.
            return true;
        }

        /// <summary>
        /// Runs in a fixed order: collect the configured values, resolve the part, build the
        /// notification, then hand it to the notification service.
        /// </summary>
        public override void Process( IBusinessEvent businessEvent,
            IAlarmRule alarmRule,
            IConfigurationService configurationService,
            Backend.Application.AppServices.DataService.ISettingsService settingsService,
            IInspectionPlanService inspectionPlanService,
            IMeasurementService measurementService,
            INotificationService notificationService )
        {
            // Keys are the invariant-culture names rather than Ids, so the listing reads the same
            // whatever the rule's language. Two definitions sharing an invariant name would make
            // ToDictionary throw. Each value falls back to the definition's default when the rule
            // has none configured.
            Dictionary<string, object> configurationDictionary = AvailableAlarmRuleSettings.Entries.Values.ToDictionary(
                e => e.Name( CultureInfo.InvariantCulture ), e => alarmRule.GetPropertyConfigurationValue<object>( e.Id, e.DefaultValue.Value ) );

            // Only the rule's own part is requested. FirstOrDefault yields null when it is not
            // found, and the title then shows the raw part UUID instead of the path.
            var inspectionPlanPart = inspectionPlanService.GetParts( new[] { alarmRule.PartUuid } ).FirstOrDefault();

            // Tags the notification with the name of the language the alarm rule is set to.
            var notificationProperties = new[] {new NotificationProperty( "PiWeb.General.Language", alarmRule.Language.Name )};

            // Read once so that Created and SyncTimestamp receive exactly the same instant.
            var now = DateTimeOffset.UtcNow;
            // The title names the event type and the part. The body prints the event, a blank
            // line, then one "name: value" line per setting, joined with Environment.NewLine.
            var notification = new Notification.Notification(
                $"Demo: This notification was created, since {businessEvent.Type} happened on part {inspectionPlanPart?.Path.ToString() ?? alarmRule.PartUuid.ToString()}",
                $"Event: {businessEvent}{Environment.NewLine}{Environment.NewLine}" + "Entered values were: " + Environment.NewLine + Environment.NewLine +
                string.Join( Environment.NewLine, configurationDictionary.Select( v => v.Key + ": " + FormatValue( v.Value ) ) ), notificationProperties )
            {
                // Fixed metadata marks each notification from this rule as low priority with type
                // and source "Example", and links it back to the rule through its UUID.
                AlarmRuleUuid = alarmRule.Uuid, Type = "Example", Source = "Example", Priority = AlarmService.Priority.Low, Created = now, SyncTimestamp = now
            };

            // The service takes a batch, so the single notification is wrapped in a one-element
            // array.
            notificationService.CreateNotifications( new[] { notification } );
        }

        private static string FormatValue( object value )
        {
            // An absent value prints as the literal word "null" rather than as an empty line
            // entry.
            if( value == null )
            {
                return "null";
            }

            // Each key, operation and value triple becomes a generic attribute condition, all
            // combined under one AND and rendered by the generic builder. An empty set
            // short-circuits to "<empty>" so no empty AND is built.
            if( value is AttributeFilterConditions filterConditions )
            {
                if( filterConditions.Count == 0 )
                {
                    return "<empty>";
                }

                return FilterConditions.GenericFilterConditionBuilder.GenericConditionToString( new GenericSearchAnd(
                    filterConditions.Select( c => new GenericSearchAttributeCondition {Attribute = c.Key, Operation = c.Operation, Value = c.Value} ).ToArray() ) );
            }

            // Other values use their own ToString. For numbers this follows the current culture,
            // so 12.345 may print with a comma as decimal separator.
            return value.ToString();
        }
    }
}
