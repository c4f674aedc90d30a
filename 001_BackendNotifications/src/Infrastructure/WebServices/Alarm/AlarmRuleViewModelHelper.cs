/*
 * Translates between the AlarmService web view models and the immutable AlarmRuleInfo core object,
 * with one pair of methods for each of the get, post and put shapes. Incoming models are filled
 * into an AlarmRuleInfoBuilder and frozen with ToImmutable, and outgoing ones copy the fields
 * back. Status travels as the enum member's name text and Language as a culture name. The property
 * configuration is converted value by value through AlarmRuleDefinitionViewModelHelper. Every
 * public method returns null for null input rather than throwing.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Immutable;

using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.WebServices.Alarm
{
    public static class AlarmRuleViewModelHelper
    {
        /// <summary>
        /// Model.Language is passed straight to the CultureInfo constructor, which throws on null,
        /// so get models must carry a culture name. Only the get shape carries Owner.
        /// </summary>
        public static AlarmRuleInfo ToAlarmRuleInfo(this AlarmService.AlarmRuleGetViewModel model)
        {
            if (model == null)
            {
                return null;
            }

            return new AlarmRuleInfoBuilder
            {
                Uuid = model.Uuid,
                Name = model.Name,
                Owner = model.Owner,
                PartUuid = model.PartUuid,
                RuleUuid = model.RuleUuid,
                Status = model.Status.ToAlarmRuleStatus(),
                Language = new CultureInfo(model.Language),
                PropertyConfiguration = model.PropertyConfiguration.ToConfiguration()
            }.ToImmutable();
        }

        /// <summary>
        /// RuleUuid is filled from AlarmRuleDefinitionUuid, and the incoming builders read RuleUuid
        /// again, so the pair round-trips. Language.Name is read without a null check, so info
        /// needs a Language here.
        /// </summary>
        public static AlarmService.AlarmRuleGetViewModel CreateGetViewModel(this AlarmRuleInfo info) 
        {
            if (info == null)
            {
                return null;
            }

            return new AlarmService.AlarmRuleGetViewModel
            {
                Uuid = info.Uuid,
                Name = info.Name,
                Owner = info.Owner,
                PartUuid = info.PartUuid,
                RuleUuid = info.AlarmRuleDefinitionUuid,
                Status = info.Status.ToString(),
                Language = info.Language.Name,
                PropertyConfiguration = info.PropertyConfiguration.ToViewModel()
            };
        }

        /// <summary>
        /// Language falls back in steps: the model's own culture name, else the culture argument,
        /// else the invariant culture. For example, a body without a language and a culture
        /// argument of de-DE gives de-DE, and with both missing the result is the invariant
        /// culture.
        /// </summary>
        public static AlarmRuleInfo ToAlarmRuleInfo(this AlarmService.AlarmRulePostViewModel model, CultureInfo culture)
        {
            if (model == null)
            {
                return null;
            }

            culture = culture ?? CultureInfo.InvariantCulture;
            return new AlarmRuleInfoBuilder
            {
                Uuid = model.Uuid,
                Name = model.Name,
                PartUuid = model.PartUuid,
                RuleUuid = model.RuleUuid,
                Status = model.Status.ToAlarmRuleStatus(),
                Language = model.Language == null ? culture : new CultureInfo(model.Language),
                PropertyConfiguration = model.PropertyConfiguration.ToConfiguration()
            }.ToImmutable();
        }

        public static AlarmService.AlarmRulePostViewModel CreatePostViewModel(this AlarmRuleInfo info)
        {
            if (info == null)
            {
                return null;
            }

            return new AlarmService.AlarmRulePostViewModel()
            {
                Uuid = info.Uuid,
                Name = info.Name,
                PartUuid = info.PartUuid,
                RuleUuid = info.AlarmRuleDefinitionUuid,
                Status = info.Status.ToString(),
                Language = info.Language?.Name,
                PropertyConfiguration = info.PropertyConfiguration.ToViewModel()
            };
        }

        /// <summary>
        /// The put model has no Uuid, so the identity comes from the uuid argument. An absent
        /// Language stays null here instead of falling back to a culture as the post conversion
        /// does.
        /// </summary>
        public static AlarmRuleInfo ToAlarmRuleInfo(this AlarmService.AlarmRulePutViewModel model, Guid uuid)
        {
            if (model == null)
            {
                return null;
            }

            return new AlarmRuleInfoBuilder
            {
                Uuid = uuid,
                Name = model.Name,
                PartUuid  = model.PartUuid,
                RuleUuid = model.RuleUuid,
                Status = model.Status.ToAlarmRuleStatus(),
                Language = model.Language != null ? new CultureInfo(model.Language) : null,
                PropertyConfiguration = model.PropertyConfiguration.ToConfiguration()
            }.ToImmutable();
        }

        /// <summary>
        /// Uuid is left out because the put view model has no such field; the matching
        /// ToAlarmRuleInfo takes it as an argument instead.
        /// </summary>
        public static AlarmService.AlarmRulePutViewModel CreatePutViewModel(this AlarmRuleInfo info)
        {
            if (info == null)
            {
                return null;
            }

            return new AlarmService.AlarmRulePutViewModel
            {
                Name = info.Name,
                PartUuid = info.PartUuid,
                RuleUuid = info.AlarmRuleDefinitionUuid,
                Status = info.Status.ToString(),
                Language = info.Language?.Name,
                PropertyConfiguration = info.PropertyConfiguration.ToViewModel()
            };
        }

        /// <summary>
        /// Paired with Status.ToString() in the outgoing methods, so status values cross the
        /// boundary as enum member names.
        /// </summary>
        private static AlarmRuleStatus ToAlarmRuleStatus(this string status)
        {
            return Common.Enum.EnumParser<AlarmRuleStatus>.Parse(status);
        }

        /// <summary>
        /// A null configuration becomes an empty dictionary, so an AlarmRuleInfo built here always
        /// holds a non-null configuration. Keys are copied unchanged and each value goes through
        /// CreateValue.
        /// </summary>
        private static IImmutableDictionary<string, PropertyValue> ToConfiguration(this IDictionary<string, AlarmService.PropertyValueViewModel> configuration)
        {
            var transformed = configuration?.ToImmutableDictionary(p => p.Key, p => AlarmRuleDefinitionViewModelHelper.CreateValue(p.Value));
            return transformed ?? ImmutableDictionary<string, PropertyValue>.Empty;
        }

        /// <summary>
        /// There is no null check, so this relies on a non-null configuration, which holds for
        /// infos built through ToConfiguration.
        /// </summary>
        private static IDictionary<string, AlarmService.PropertyValueViewModel> ToViewModel(this IImmutableDictionary<string, PropertyValue> configuration)
        {
            return configuration.ToDictionary(p => p.Key, p => AlarmRuleDefinitionViewModelHelper.CreateViewModel(p.Value));
        }
    }
}
