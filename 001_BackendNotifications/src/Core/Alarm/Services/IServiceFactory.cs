/*
 * Creates the data services an alarm rule uses. Four of them are built for a user name, while the
 * notification service is built for a given alarm rule.
 */
using Zenlelio.WELVIREL.PiWeb.Backend.Application.AppServices.DataService;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services;

public interface IServiceFactory
{
    IConfigurationService CreateConfigurationService(string username);
    ISettingsService CreateSettingsService(string username);
    IInspectionPlanService CreateInspectionPlanService(string username);
    IMeasurementService CreateMeasurementService(string username);
    INotificationService CreateNotificationService(IAlarmRule alarmRule);
}
