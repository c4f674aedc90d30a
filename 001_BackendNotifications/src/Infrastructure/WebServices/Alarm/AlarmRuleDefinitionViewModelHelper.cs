/*
 * Maps alarm rule definitions and their setting definitions into localized view models for the web
 * service, and converts property values and attribute filter conditions in both directions between
 * domain objects and view models. The rule-definition mapper hands its settings to the public
 * collection mapper. That mapper fans out to private overloads for categories, entries and value
 * options, which all resolve display text through the same culture. Each entry's default value
 * passes through CreateViewModel, so filter-condition values leave as lists of condition view
 * models. CreateValue turns such a list, arriving as a JSON array, back into conditions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.WebServices.Alarm
{
    public static class AlarmRuleDefinitionViewModelHelper
    {
        #region Get methods

        /// <summary>
        /// A null definition yields null rather than an exception. The culture is also passed to
        /// the settings overload, whose own check throws ArgumentNullException for a null culture
        /// once evaluation reaches that member.
        /// </summary>
        public static AlarmService.AlarmRuleDefinitionGetViewModel CreateGetViewModel(this IAlarmRuleDefinition alarmRuleDefinition, CultureInfo culture)
        {
            if (alarmRuleDefinition == null)
            {
                return null;
            }

            return new AlarmService.AlarmRuleDefinitionGetViewModel
            {
                Uuid = alarmRuleDefinition.Uuid,
                Name = alarmRuleDefinition.GetName(culture),
                RequiredFeatureLevel = alarmRuleDefinition.RequiredFeatureLevel,
                Description = alarmRuleDefinition.GetDescription(culture),
                Category = alarmRuleDefinition.GetCategory(culture),
                Properties = alarmRuleDefinition.Properties.Select(x => new AlarmService.AlarmRuleDefinitionPropertyGetViewModel {Key = x.Key, Value = x.Value}).ToArray(),
                Type = alarmRuleDefinition.Type.ToString(),
                BinaryHash = alarmRuleDefinition.BinaryHash.ToString(),
                PropertyDefinitionCollection = CreateGetViewModel(alarmRuleDefinition.AvailableAlarmRuleSettings, culture)
            };
        }

        /// <summary>
        /// The culture is checked before the settings, so a null culture throws even when there are
        /// no settings to map. Null settings give a null collection view model. Categories and
        /// entries appear in the order their dictionaries enumerate Values.
        /// </summary>
        public static AlarmService.PropertyDefinitionCollectionGetViewModel CreateGetViewModel(this PropertyDefinitionCollection settingsPropertyDefinitions, CultureInfo culture)
        {
            if (culture == null)
            {
                throw new ArgumentNullException(nameof(culture));
            }

            if (settingsPropertyDefinitions == null)
            {
                return null;
            }

            return new AlarmService.PropertyDefinitionCollectionGetViewModel
            {
                Categories = settingsPropertyDefinitions.Categories.Values.Select(c => CreateGetViewModel(c, culture)).ToArray(),
                Entries = settingsPropertyDefinitions.Entries.Values.Select(e => CreateGetViewModel(e, culture)).ToArray()
            };
        }

        /// <summary>
        /// Has no null check, so every category in the collection must be non-null.
        /// </summary>
        private static AlarmService.CategoryGetViewModel CreateGetViewModel(Category category, CultureInfo culture)
        {
            return new AlarmService.CategoryGetViewModel
            {
                Id = category.Id,
                Name = category.Name(culture),
                Priority = category.Priority
            };
        }

        private static AlarmService.PropertyDefinitionGetViewModel CreateGetViewModel(PropertyDefinition entry, CultureInfo culture)
        {
            return new AlarmService.PropertyDefinitionGetViewModel
            {
                Id = entry.Id,
                DefaultValue = CreateViewModel(entry.DefaultValue),
                Name = entry.Name(culture),
                Description = entry.Description(culture),
                CategoryId = entry.CategoryId,
                Type = entry.Type.ToString(),
                Priority = entry.Priority,
                VisibilityExpression = entry.VisibilityExpression,
                Options = entry.Options.Select(o => CreateGetViewModel(o, culture)).ToArray(),
                AdditionalContraints = entry.AdditionalContraints.ToDictionary(p => p.Key, p => p.Value)
            };
        }

        private static AlarmService.ValueOptionGetViewModel CreateGetViewModel(ValueOption option, CultureInfo culture)
        {
            return new AlarmService.ValueOptionGetViewModel
            {
                Name = option.Name(culture),
                Description = option.Description(culture),
                Value = option.Value
            };
        }

        #endregion

        #region PropertyValue methods

        /// <summary>
        /// Returns PropertyValue.Null for a null view model or for a Type string that Enum.TryParse
        /// rejects. This overload is case-sensitive and also accepts numeric text. The parsed type
        /// only selects the filter-condition branch; every other type is left to
        /// PropertyValue.Auto, which sees just the raw value.
        /// </summary>
        public static PropertyValue CreateValue(this AlarmService.PropertyValueViewModel viewModel)
        {
            if (viewModel == null || !Enum.TryParse(viewModel.Type, out PropertyValue.ValueType type))
            {
                return PropertyValue.Null;
            }

            if (type == PropertyValue.ValueType.AttributeFilterConditions)
            {
                // Anything that is not a JArray, including null, becomes an empty condition set
                // instead of an error.
                if (!(viewModel.Value is JArray conditionArray))
                {
                    return AttributeFilterConditions.Empty;
                }

                // DateParseHandling.None keeps date-like strings as plain strings, so condition
                // values keep their exact text. NullValueHandling.Ignore leaves properties that
                // arrive as JSON null at their defaults.
                var serializerSettings = new JsonSerializerSettings
                {
                    Formatting = Formatting.None,
                    DateFormatHandling = DateFormatHandling.IsoDateFormat,
                    NullValueHandling = NullValueHandling.Ignore,
                    DateParseHandling = DateParseHandling.None
                };

                var serializer = JsonSerializer.Create(serializerSettings);

                return new AttributeFilterConditions(
                    conditionArray.Select(t =>
                    {
                        // Each array element must be a JSON object; an element that converts to
                        // null would fail on the SpecialOperation read below.
                        var conditionViewModel = t.ToObject<AlarmService.AttributeFilterConditionViewModel>(serializer);
                        // Follows the same rule as CreateCondition. With no special operation,
                        // key, operation and value are used. Otherwise only key and special
                        // operation are used, and Operation and Value are dropped.
                        if (conditionViewModel.SpecialOperation == DataService.Rest.SpecialOperation.None)
                        {
                            return new AttributeFilterCondition(conditionViewModel.Key, conditionViewModel.Operation, conditionViewModel.Value);
                        }

                        return new AttributeFilterCondition(conditionViewModel.Key, conditionViewModel.SpecialOperation);
                    })
                );
            }

            return PropertyValue.Auto(viewModel.Value);
        }

        /// <summary>
        /// Type is written as the enum name, which CreateValue parses back. For filter conditions
        /// the raw value is replaced by a list of condition view models, so CreateValue can later
        /// read it back as a JArray.
        /// </summary>
        public static AlarmService.PropertyValueViewModel CreateViewModel(this PropertyValue value)
        {
            var viewModel = new AlarmService.PropertyValueViewModel
            {
                Type = value.Type.ToString(),
                Value = value.Value
            };

            if (value.Type == PropertyValue.ValueType.AttributeFilterConditions)
            {
                viewModel.Value = value.GetValue<IEnumerable<AttributeFilterCondition>>().Select(CreateViewModel).ToList();
            }

            return viewModel;
        }

        #endregion

        #region AttributeFilterCondition methods

        /// <summary>
        /// Copies all four fields, even those the condition's constructor choice ignores.
        /// </summary>
        public static AlarmService.AttributeFilterConditionViewModel CreateViewModel(this AttributeFilterCondition condition)
        {
            return new AlarmService.AttributeFilterConditionViewModel
            {
                Key = condition.Key,
                SpecialOperation = condition.SpecialOperation,
                Operation = condition.Operation,
                Value = condition.Value
            };
        }

        /// <summary>
        /// Null in gives null out. The special-operation check picks the constructor exactly as in
        /// CreateValue, so the two must change together.
        /// </summary>
        public static AttributeFilterCondition CreateCondition(this AlarmService.AttributeFilterConditionViewModel viewModel)
        {
            if (viewModel == null)
            {
                return null;
            }

            if (viewModel.SpecialOperation == DataService.Rest.SpecialOperation.None)
            {
                return new AttributeFilterCondition(viewModel.Key, viewModel.Operation, viewModel.Value);
            }

            return new AttributeFilterCondition(viewModel.Key, viewModel.SpecialOperation);
        }

        #endregion
    }
}
