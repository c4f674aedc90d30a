/*
 * Converts between the ORM alarm rule rows, core AlarmRule objects and AlarmRuleInfo values. It
 * also turns the property configuration into JSON text and back. That configuration is stored as a
 * JSON object that maps each property name to a view model holding a type name and a value.
 * Reading is lenient: empty text, unparseable JSON and unknown type names give an empty dictionary
 * or a Null value, not an exception. Writing stores null for an empty configuration or a
 * serialization failure, so reading the result back gives an empty dictionary again.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.WebServices.Alarm;
using MappingAlarmRule = Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model.Alarms.Mapping.AlarmRule;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.Persistence
{
	public static class AlarmRuleExtensions
	{
		public static AlarmRuleInfo ToAlarmRuleInfo(this MappingAlarmRule mappingAlarmRule)
		{
			if (mappingAlarmRule is null)
				throw new ArgumentNullException(nameof(mappingAlarmRule));

			// Status goes through AlarmRuleStatusExtensions.ToCore, and the language is built from
			// the stored text. The property configuration is parsed leniently, so a damaged column
			// still yields a rule.
			return new AlarmRuleInfoBuilder
				   {
					   Uuid                  = mappingAlarmRule.Uuid,
					   Name                  = mappingAlarmRule.Name,
					   Owner                 = mappingAlarmRule.OwnerName,
					   PartUuid              = mappingAlarmRule.PartUuid,
					   RuleUuid              = mappingAlarmRule.AlarmRuleDefinitionUuid,
					   Status                = mappingAlarmRule.Status.ToCore(),
					   Language              = new(mappingAlarmRule.Language),
					   PropertyConfiguration = DeserializePropertyConfiguration(mappingAlarmRule.PropertyConfiguration)
				   }.ToImmutable();
		}

		public static AlarmRuleInfo ToAlarmRuleInfo(this AlarmRule alarmRule)
		{
			if (alarmRule is null)
				throw new ArgumentNullException(nameof(alarmRule));

			// Takes the definition UUID from the attached rule object, so alarmRule.Rule must be
			// set.
			return new AlarmRuleInfoBuilder
				   {
					   Uuid                  = alarmRule.Uuid,
					   Name                  = alarmRule.Name,
					   Owner                 = alarmRule.Owner,
					   PartUuid              = alarmRule.PartUuid,
					   Status                = alarmRule.Status,
					   Language              = alarmRule.Language,
					   RuleUuid              = alarmRule.Rule.Uuid,
					   PropertyConfiguration = alarmRule.PropertyConfiguration
				   }.ToImmutable();
		}

		public static MappingAlarmRule ToMapping(this AlarmRuleInfo ruleInfo)
		{
			if (ruleInfo is null)
				throw new ArgumentNullException(nameof(ruleInfo));

			// Status is mapped back through AlarmRuleStatusExtensions.ToMapping, and the language
			// is stored by its Name.
			return new MappingAlarmRule
				   {
					   Uuid                     = ruleInfo.Uuid,
					   Name                     = ruleInfo.Name,
					   OwnerName                = ruleInfo.Owner,
					   PartUuid                 = ruleInfo.PartUuid,
					   AlarmRuleDefinitionUuid  = ruleInfo.AlarmRuleDefinitionUuid,
					   Status                   = ruleInfo.Status.ToMapping(),
					   Language                 = ruleInfo.Language.Name,
					   PropertyConfiguration    = SerializePropertyConfiguration(ruleInfo.PropertyConfiguration)
				   };
		}
		private static IImmutableDictionary<string, PropertyValue> DeserializePropertyConfiguration(string? json)
		{
			if (string.IsNullOrEmpty(json))
				return ImmutableDictionary<string, PropertyValue>.Empty;

			try
			{
				// DateParseHandling.None keeps date-like strings as plain strings. Without it,
				// Json.NET would turn them into DateTime values before PropertyValue.Auto sees
				// them.
				var serializerSettings = new JsonSerializerSettings
										 {
											 Formatting          = Formatting.None,
											 DateFormatHandling  = DateFormatHandling.IsoDateFormat,
											 NullValueHandling   = NullValueHandling.Ignore,
											 DateParseHandling   = DateParseHandling.None,
										 };

				return JsonConvert.DeserializeObject<IDictionary<string, AlarmService.PropertyValueViewModel>>(json, serializerSettings)
								  .ToImmutableDictionary(
									  p => p.Key,
									  p => DeserializePropertyValue(p.Value)
								  );
			}
			catch
			{
				return ImmutableDictionary<string, PropertyValue>.Empty;
			}
		}

		private static PropertyValue DeserializePropertyValue(AlarmService.PropertyValueViewModel viewModel)
		{
			// The stored type name must match a ValueType member name. For example "Int32" gives
			// ValueType.Int32, while an unknown name gives PropertyValue.Null.
			if (!Enum.TryParse(viewModel.Type, out PropertyValue.ValueType type))
				return PropertyValue.Null;

			switch (type)
			{
				case PropertyValue.ValueType.Null:
				case PropertyValue.ValueType.Bool:
				case PropertyValue.ValueType.Int32:
				case PropertyValue.ValueType.Double:
				case PropertyValue.ValueType.String:
					// Scalar kinds pass the raw deserialized value to PropertyValue.Auto, which
					// picks the kind from that value.
					return PropertyValue.Auto(viewModel.Value!);

				case PropertyValue.ValueType.AttributeFilterConditions:
					// A condition list that was not stored as a JSON array falls back to an empty
					// condition set.
					if (viewModel.Value is not JArray jArray)
						return AttributeFilterConditions.Empty;

					return new AttributeFilterConditions(jArray.Select(ParseToken));

				default:
					return PropertyValue.Null;
			}
		}

		private static AttributeFilterCondition ParseToken(JToken token)
		{
			var viewModel = token.ToObject<AlarmService.AttributeFilterConditionViewModel>();

			// A condition that has a special operation is built from its key and that operation
			// alone. Otherwise it is built from the key, operation and value.
			return viewModel.SpecialOperation == DataService.Rest.SpecialOperation.None
					   ? new(viewModel.Key, viewModel.Operation, viewModel.Value)
					   : new(viewModel.Key, viewModel.SpecialOperation);
		}

		public static string? SerializePropertyConfiguration(IImmutableDictionary<string, PropertyValue> propertyConfiguration)
		{
			// An empty configuration is stored as null, not "{}". DeserializePropertyConfiguration
			// reads null back as an empty dictionary.
			if (propertyConfiguration.Count is 0)
				return null;

			try
			{
				return JsonConvert.SerializeObject(
					propertyConfiguration.ToDictionary(p => p.Key, p => AlarmRuleDefinitionViewModelHelper.CreateViewModel(p.Value)),
					Formatting.None);
			}
			catch
			{
				return null;
			}
		}
	}
}
