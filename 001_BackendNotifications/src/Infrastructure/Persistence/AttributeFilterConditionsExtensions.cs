/*
 * Converts attribute filter conditions to and from a stored JSON string, passing each condition
 * through the alarm view-model helper in both directions; null, empty and non-empty conditions
 * keep distinct forms across a round trip.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.WebServices.Alarm;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Infrastructure.Persistence
{
	public static class AttributeFilterConditionsExtensions
	{
		public static string ToJson(this AttributeFilterConditions conditions)
		{
			if (conditions == null)
				return null;

			// An empty set is stored as "" rather than "[]", and ToAttributeFilterConditions reads
			// that back as AttributeFilterConditions.Empty.
			if (conditions.IsEmpty())
				return "";

			return JsonConvert.SerializeObject(conditions.Select(c => AlarmRuleDefinitionViewModelHelper.CreateViewModel(c)));
		}

		public static AttributeFilterConditions ToAttributeFilterConditions(this string json)
		{
			if (json == null)
				return null;

			if (json == "")
				return AttributeFilterConditions.Empty;

			var viewModels = JsonConvert.DeserializeObject<IEnumerable<AlarmService.AttributeFilterConditionViewModel>>(json);
			// The JSON text "null" deserializes to null and is also read as empty.
			if (viewModels == null)
				return AttributeFilterConditions.Empty;

			var conditions = viewModels.Select(c => AlarmRuleDefinitionViewModelHelper.CreateCondition(c));
			return new AttributeFilterConditions(conditions);
		}
	}
}
