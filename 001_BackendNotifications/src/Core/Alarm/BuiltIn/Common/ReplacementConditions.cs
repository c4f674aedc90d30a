/*
 * Predicates for the isReplacement argument of NotificationChangeSet.ApplyReplacements, each
 * deciding from the measurement Uuids whether a new notification replaces one marked for deletion.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common;

public static class ReplacementConditions
{
	/// <summary>
	/// True only when both notifications reference exactly one measurement and it is the same; [A]
	/// vs [A, B] is false.
	/// </summary>
	public static bool HasSameSingleMeasurementReference(Notification.Notification newNotification,
		Notification.Notification deleteNotification)
	{
		return newNotification.MeasurementUuids.Length == 1
		       && deleteNotification.MeasurementUuids.Length == 1
		       && newNotification.MeasurementUuids[0] == deleteNotification.MeasurementUuids[0];
	}

	public static bool HasOneCommonMeasurementReference(Notification.Notification newNotification,
		Notification.Notification deleteNotification)
	{
		return newNotification.MeasurementUuids.ContainsAny(deleteNotification.MeasurementUuids);
	}

	/// <summary>
	/// Returns as soon as a second equal pair is counted. Example: [A, B, C] vs [B, C] matches B
	/// then C, giving true; [A, B] vs [B, D] reaches only one match, giving false.
	/// </summary>
	public static bool HasTwoCommonMeasurementReferences(Notification.Notification newNotification,
		Notification.Notification deleteNotification)
	{
		var matchingUuids = 0;
		foreach (var newUuid in newNotification.MeasurementUuids)
		{
			foreach (var deleteUuid in deleteNotification.MeasurementUuids)
			{
				if (newUuid != deleteUuid)
				{
					continue;
				}

				matchingUuids++;

				if (matchingUuids != 2)
				{
					continue;
				}

				return true;
			}
		}

		return false;
	}
}
