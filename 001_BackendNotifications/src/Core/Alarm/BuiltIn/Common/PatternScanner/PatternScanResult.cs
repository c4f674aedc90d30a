/*
 * Carries one scan's outcome: the patterns found, the measurements it settled and those it only
 * partially settled, with null arguments rejected.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.PatternScanner
{
	public class PatternScanResult<T> where T : IMeasurementPattern
	{
		private readonly List<T> _Patterns;

		public PatternScanResult(
			List<T> patterns,
			IEnumerable<Guid> settledMeasurements,
			IEnumerable<Guid> partiallySettledMeasurements)
		{
			_Patterns = patterns ?? throw new ArgumentNullException(nameof(patterns));
			// The sequences are stored as passed, so a lazy sequence is re-evaluated each time a
			// caller enumerates it.
			SettledMeasurementUuids = settledMeasurements ?? throw new ArgumentNullException(nameof(settledMeasurements));
			PartiallySettledMeasurementUuids = partiallySettledMeasurements ?? throw new ArgumentNullException(nameof(partiallySettledMeasurements));
		}

		public IEnumerable<T> Patterns => _Patterns;

		public IEnumerable<Guid> SettledMeasurementUuids { get; }

		public IEnumerable<Guid> PartiallySettledMeasurementUuids { get; }
	}
}
