/*
 * Adapts one measured value of a characteristic to the measurement value interface, exposing it as
 * an attribute under the measured value key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionRuntime.Api.V2.Integration.InspectionData;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.InspectionData
{
	public class MeasurementValue : IMeasurementValue
	{
		public MeasurementValue( Guid characteristicUuid, double? value )
		{
			CharacteristicUuid = characteristicUuid;
			// A null value gives an empty attribute sequence rather than an attribute holding
			// null.
			Attributes = value.HasValue
				? new HashSet<IAttribute>
				{
					new Attribute( Domain.Data.WellKnownKeys.MeasuredValue, value.Value ),
				}
				: Enumerable.Empty<IAttribute>();
		}

		public Guid CharacteristicUuid { get; }
		public IEnumerable<IAttribute> Attributes { get; }
	}
}
