/*
 * Pairs an attribute filter with an optional uuid restriction for measurement searches; a null
 * filter becomes AttributeFilterConditions.Empty, so Filter is never null.
 */
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings;
using System;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services
{
	/// <summary>
	/// Holds criteria for searching measurements.
	/// </summary>
	public class MeasurementSearchCriteria
	{
		public MeasurementSearchCriteria(AttributeFilterConditions filter, Guid[] uuidRestriction)
		{
			Filter = filter ?? AttributeFilterConditions.Empty;
			// Kept as given, including null.
			UuidRestriction = uuidRestriction;
		}

		public Guid[] UuidRestriction { get; }
		public AttributeFilterConditions Filter { get; }
	}
}
