/*
 * Gives alarm evaluation access to notifications while binding every repository call to one alarm
 * rule. Create, update and delete pass their arguments to the repository together with the rule's
 * owner. Reads are also narrowed to notifications whose alarm rule UUID equals this rule's UUID.
 * The sequences are handed on without being enumerated here, so the repository decides when and
 * how often they are read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services
{
	public sealed class NotificationServiceAdapter : INotificationService
	{
		private readonly INotificationRepository _NotificationRepository;
		
		private readonly IAlarmRule _AlarmRule;

		public NotificationServiceAdapter(
			INotificationRepository notificationRepository,
			IAlarmRule alarmRule )
		{
			_NotificationRepository = notificationRepository ?? throw new ArgumentNullException( nameof( notificationRepository ) );
			_AlarmRule = alarmRule ?? throw new ArgumentNullException( nameof( alarmRule ) );
		}

		[SuppressMessage( "ReSharper", "PossibleMultipleEnumeration" )]
		public void CreateNotifications( IEnumerable<Notification.Notification> notifications )
		{
			_NotificationRepository.CreateNotifications( notifications, _AlarmRule.Owner );
		}

		public IEnumerable<Notification.Notification> ReadNotifications( NotificationService.NotificationFilter.NotificationCondition notificationCondition )
		{
			// The caller's condition is ANDed with the rule restriction, so it cannot widen a read
			// beyond this rule's notifications.
			notificationCondition = NotificationService.NotificationFilter.NotificationCondition.And(
				notificationCondition,
				NotificationService.NotificationFilter.NotificationCondition.AlarmRuleUuid.IsEqualTo( _AlarmRule.Uuid ) );

			// All matching notifications come back as a single page.
			return _NotificationRepository.GetNotifications(
				notificationCondition,
				_AlarmRule.Owner,
				NotificationsPageKey.SinglePageAllNotifications );
		}

		[SuppressMessage( "ReSharper", "PossibleMultipleEnumeration" )]
		public void UpdateNotifications( IEnumerable<Notification.Notification> notifications )
		{
			_NotificationRepository.UpdateNotifications( notifications, _AlarmRule.Owner );
		}

		[SuppressMessage( "ReSharper", "PossibleMultipleEnumeration" )]
		public void DeleteNotifications( IEnumerable<Guid> notificationUuids )
		{
			_NotificationRepository.DeleteNotifications( notificationUuids, _AlarmRule.Owner );
		}
	}
}
