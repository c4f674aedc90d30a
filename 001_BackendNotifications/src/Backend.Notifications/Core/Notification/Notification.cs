namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Notification
{
    public enum NotificationType
    {
        Email,
        Taskbar,
        Push
    }

    public enum NotificationDataType
    {
        String,
        Integer,
        Double,
        DateTime,
        Bool
    }
}
