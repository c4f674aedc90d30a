namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Settings
{
    /// <summary>
    ///     Represents the type of an alarm rule setting.
    /// </summary>
    public enum PropertyType
    {
        /// <summary>
        ///     Represents a bool setting.
        /// </summary>
        Boolean,

        /// <summary>
        ///     Represents a String setting.
        /// </summary>
        String,

        /// <summary>
        ///     Represents a double setting.
        /// </summary>
        Double,

        /// <summary>
        ///     Represents an integer setting.
        /// </summary>
        Integer,

        /// <summary>
        ///     Represents an enum setting.
        /// </summary>
        Enum,

        /// <summary>
        ///     Represents a measurement filter settings.
        /// </summary>
        MeasurementFilter,

        /// <summary>
        ///     Represents a characteristic filter settings.
        /// </summary>
        CharacteristicFilter,
    }
}
