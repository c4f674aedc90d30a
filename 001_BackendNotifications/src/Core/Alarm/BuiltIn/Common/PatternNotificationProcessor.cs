/*
 * Tracks notifications for one characteristic across ProcessMeasurement calls. It scans patterns
 * around a measurement, builds notifications for patterns not seen before, and compares them with
 * stored notifications for the measurements the scan covered. Unmatched new notifications are
 * queued for creation; unmatched stored ones become unsettled. Before each unsettled notification
 * is moved to deletion, its measurements that are not yet settled are scanned too, which may queue
 * further creates and unsettled notifications. GetChangeSet packs the accumulated creates and
 * deletes, with no modifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Domain.Data.Measurements;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.MeasurementNotificationService;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common.PatternScanner;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification.Comparer;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common;

internal class PatternNotificationProcessor<T> where T : IMeasurementPattern
{
	private readonly IMeasurementNotificationService _NotificationService;

	/// <summary>
	/// Measurements whose scan outcome is final; EvaluateMeasurement returns at once for these.
	/// </summary>
	private readonly ISet<Guid> _SettledMeasurements = new HashSet<Guid>();
	/// <summary>
	/// Skipped by ResolveUnsettledNotifications, but a direct ProcessMeasurement call still scans
	/// them.
	/// </summary>
	private readonly ISet<Guid> _PartiallySettledMeasurements = new HashSet<Guid>();
	/// <summary>
	/// These three dictionaries are keyed by notification Uuid, so queuing the same notification
	/// twice keeps a single entry.
	/// </summary>
	private readonly Dictionary<Guid, Notification.Notification> _CreateNotifications = new();
	private readonly Dictionary<Guid, Notification.Notification> _DeleteNotifications = new();
	private readonly Dictionary<Guid, Notification.Notification> _UnsettledNotifications = new();
	/// <summary>
	/// Patterns already turned into notifications, compared via IsSamePattern so overlapping scans
	/// don't build duplicates.
	/// </summary>
	private readonly List<T> _HandledPatterns = new();
	/// <summary>
	/// Uuids of stored notifications already read; each stored notification takes part in
	/// comparison only the first time it is read. This also stops ResolveUnsettledNotifications
	/// from queuing it again.
	/// </summary>
	private readonly HashSet<Guid> _HandledExistingNotifications = new();
	private readonly Guid _CharacteristicUuid;
	private readonly IPatternScanner<T> _PatternScanner;
	private readonly IPatternNotificationBuilder<T> _PatternNotificationBuilder;

	public PatternNotificationProcessor(IMeasurementNotificationService notificationService,
		Guid characteristicUuid,
		IPatternScanner<T> patternScanner,
		IPatternNotificationBuilder<T> patternNotificationBuilder)
	{
		_NotificationService = notificationService ?? throw new ArgumentNullException(nameof(notificationService));
		_CharacteristicUuid = characteristicUuid;
		_PatternScanner = patternScanner ?? throw new ArgumentNullException(nameof(patternScanner));
		_PatternNotificationBuilder = patternNotificationBuilder ?? throw new ArgumentNullException(nameof(patternNotificationBuilder));
	}

	/// <summary>
	/// Reflects everything accumulated so far; the processor keeps its state, so later calls add to
	/// the same sets.
	/// </summary>
	public NotificationChangeSet GetChangeSet()
	{
		return new NotificationChangeSet(_CreateNotifications.Values, Enumerable.Empty<Notification.Notification>(),
			_DeleteNotifications.Values);
	}

	public void ProcessMeasurement(Guid measurementUuid)
	{
		EvaluateMeasurement(measurementUuid, true);
		ResolveUnsettledNotifications();
	}

	/// <summary>
	/// includePartiallySettledMeasurements widens which measurements' stored notifications are
	/// read: the direct call passes true, resolution of unsettled notifications passes false.
	/// </summary>
	private void EvaluateMeasurement(Guid measurementUuid, bool includePartiallySettledMeasurements)
	{
		if (_SettledMeasurements.Contains(measurementUuid))
		{
			return;
		}

		var result = _PatternScanner.ScanPattern(measurementUuid);

		_PartiallySettledMeasurements.UnionWith(result.PartiallySettledMeasurementUuids);
		_SettledMeasurements.UnionWith(result.SettledMeasurementUuids);

		var patterns = result.Patterns;
		var createNotifications = new List<Notification.Notification>();

		foreach (var pattern in patterns)
		{
			if (PatternHandledPreviously(pattern))
			{
				continue;
			}

			var notification = _PatternNotificationBuilder.Create(pattern, _CharacteristicUuid);
			if (notification != null)
			{
				createNotifications.Add(notification);
			}
				
			// Recorded as handled even when the builder returned null, so that pattern is not
			// built again.
			_HandledPatterns.Add(pattern);
		}

		var measurementUuidsInResult = includePartiallySettledMeasurements
			? result.SettledMeasurementUuids.Union(result.PartiallySettledMeasurementUuids)
			: result.SettledMeasurementUuids;

		UpdateUnsettledAndCreateNotifications(createNotifications, measurementUuidsInResult);
	}

	private bool PatternHandledPreviously(IMeasurementPattern pattern)
	{
		foreach (var previousPattern in _HandledPatterns)
		{
			if (IsSamePattern(pattern, previousPattern))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Order matters: patterns over measurements [A, B] and [B, A] count as different, while [A, B]
	/// and [A, B] match even if other pattern data differs.
	/// </summary>
	private static bool IsSamePattern(IMeasurementPattern pattern, IMeasurementPattern previousPattern)
	{
		if (pattern.PatternMeasurements.Count != previousPattern.PatternMeasurements.Count)
		{
			return false;
		}

		for (var i = 0; i < pattern.PatternMeasurements.Count; i++)
		{
			if (pattern.PatternMeasurements[i].Uuid != previousPattern.PatternMeasurements[i].Uuid)
			{
				return false;
			}
		}

		return true;
	}

	private void UpdateUnsettledAndCreateNotifications(IEnumerable<Notification.Notification> newNotifications,
		IEnumerable<Guid> measurementUuidsInNotifications)
	{
		var notifications = _NotificationService.ReadNotifications(measurementUuidsInNotifications, _CharacteristicUuid);

		var createNotifications = new List<Notification.Notification>();
		// The side-effecting Add in the filter keeps only stored notifications not read in any
		// earlier call.
		var existingNotifications = new HashSet<Notification.Notification>(notifications.Where(n => _HandledExistingNotifications.Add(n.Uuid)));

		foreach (var newNotification in newNotifications)
		{
			Notification.Notification? matchingNotification = null;
			// Only the first content-equal stored notification is consumed and removed, so one
			// stored notification can match at most one new notification.
			foreach (var existingNotification in existingNotifications)
			{
				if (NotificationContentEqualityComparer.Default.Equals(existingNotification, newNotification))
				{
					matchingNotification = existingNotification;
					break;
				}
			}

			if (matchingNotification == null)
			{
				createNotifications.Add(newNotification);
			}
			else
			{
				existingNotifications.Remove(matchingNotification);
			}
		}

		// Stored notifications that no new notification matched become unsettled rather than
		// deleted outright.
		foreach (var deleteNotification in existingNotifications)
		{
			_UnsettledNotifications[deleteNotification.Uuid] = deleteNotification;
		}

		foreach (var createNotification in createNotifications)
		{
			_CreateNotifications[createNotification.Uuid] = createNotification;
		}
	}

	/// <summary>
	/// The loop runs until the queue is empty, because EvaluateMeasurement can add more unsettled
	/// notifications while one is being resolved. Each notification taken here always ends in the
	/// delete set.
	/// </summary>
	private void ResolveUnsettledNotifications()
	{
		while (_UnsettledNotifications.Count > 0)
		{
			var notification = _UnsettledNotifications.Values.First();
			foreach (var measurementUuid in notification.MeasurementUuids)
			{
				if (_SettledMeasurements.Contains(measurementUuid) || _PartiallySettledMeasurements.Contains(measurementUuid))
				{
					continue;
				}

				EvaluateMeasurement(measurementUuid, false);
			}

			_UnsettledNotifications.Remove(notification.Uuid);
			_DeleteNotifications[notification.Uuid] = notification;
		}
	}
}
