/*
 * Finds measurement patterns around one measurement by walking outward in time, first to the left,
 * then to the right. Each visited measurement goes to a scan strategy that decides when a
 * direction stops and finally builds the result. Measurements are fetched in batches from the
 * adjacent-measurements service, with the batch size growing as more reads are made. Each
 * ScanPattern call creates a new strategy and shares it across both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Data;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.AdjacentMeasurementsService;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.PatternScanner;
using Zenlelio.WELVIREL.PiWeb.Common.Domain.Immutable.Core.Measurements;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.PatternScanner
{
	internal class BidirectionalPatternScanner<T> : IPatternScanner<T> where T : IMeasurementPattern
	{
		private static readonly log4net.ILog Log =
			log4net.LogManager.GetLogger(typeof(BidirectionalPatternScanner<T>));

		private readonly IScanStrategyFactory<T> _ScanStrategyFactory;
		private readonly IAdjacentMeasurementsService _AdjacentMeasurementsService;

		public BidirectionalPatternScanner(IScanStrategyFactory<T> scanStrategyFactory,
			IAdjacentMeasurementsService adjacentMeasurementsService)
		{
			_ScanStrategyFactory = scanStrategyFactory ?? throw new ArgumentNullException(nameof(scanStrategyFactory));
			_AdjacentMeasurementsService = adjacentMeasurementsService ??
			                               throw new ArgumentNullException(nameof(adjacentMeasurementsService));

		}

		/// <summary>
		/// A direction ends when the strategy rejects a measurement, a measurement has no time, a
		/// batch comes back empty, or the service reports exhaustion after its batch is processed.
		/// </summary>
		private void ScanInDirection(ScanDirection direction, DataMeasurement measurement, IScanStrategy<T> strategy)
		{
			var iterationMeasurement = measurement;
			// The start measurement is evaluated here in each direction, so the shared strategy
			// sees it twice.
			if (!strategy.EvaluateMeasurement(iterationMeasurement, direction))
			{
				return;
			}

			var iterationDirection = direction == ScanDirection.Left
				? SearchDirection.Preceding
				: SearchDirection.Subsequent;

			DateTime? previousReferenceTime = null;
			bool isExhausted = false;
			int readCount = 0;
			while (!isExhausted)
			{
				if (iterationMeasurement.Time == null)
				{
					return;
				}

				// Guards against an endless loop if a batch did not move the reference time
				// forward.
				if (previousReferenceTime == iterationMeasurement.Time.Value)
				{
					throw new InvalidOperationException("Not allowed to loop over the same reference time.");
				}

				var currentScanStepping = GetScanStepping(readCount);
				Log.Debug($"Get adjacent measurements with scan stepping '{currentScanStepping}'.");
				var adjacentMeasurements = _AdjacentMeasurementsService.GetAdjacentMeasurements(
					iterationMeasurement.Time.Value, iterationDirection, currentScanStepping, out isExhausted);
				readCount++;
				previousReferenceTime = iterationMeasurement.Time.Value;

				if (adjacentMeasurements.Count == 0)
				{
					return;
				}

				var currentMeasurementUuid = iterationMeasurement.Uuid;

				// A query from the current time may return the current measurement itself, so it
				// is excluded.
				foreach (var iteratedMeasurement in adjacentMeasurements.Where(m => m.Uuid != currentMeasurementUuid))
				{
					// The last evaluated measurement becomes the reference point for the next
					// read.
					iterationMeasurement = iteratedMeasurement;
					if (!strategy.EvaluateMeasurement(iterationMeasurement, direction))
					{
						return;
					}
				}
			}
		}

		/// <summary>
		/// Example: reads 0 to 2 give 2^3 = 8, reads 3 to 5 give 16, reads 6 to 8 give 32.
		/// </summary>
		private static int GetScanStepping(int readCount)
		{
			var steps = 3.0 + Math.Floor(readCount / 3.0);
			return (int)Math.Pow(2, steps);
		}

		public PatternScanResult<T> ScanPattern(Guid measurementUuid)
		{
			if (!_AdjacentMeasurementsService.TryGetMeasurement(measurementUuid, out var measurement))
			{
				// A measurement that cannot be loaded is reported as settled with no patterns, so
				// callers don't scan it again.
				return new PatternScanResult<T>(new List<T>(),
					new List<Guid> { measurementUuid }, new List<Guid>());
			}

			var strategy = _ScanStrategyFactory.Create();

			ScanInDirection(ScanDirection.Left, measurement, strategy);
			ScanInDirection(ScanDirection.Right, measurement, strategy);

			return strategy.CreateResult();
		}
	}
}
