namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn.Common;

/// <summary>
/// Worked numbers: 2100 / 4 = 525, leaving a reserve of 25 parameters. A value above 525 exceeds
/// the SQL Server limit.
/// </summary>
public static class Constants
{
    /// <summary>
    ///     The MSSQL query processor has a default limit of 2'100 parameters.
    /// </summary>
    /// <remarks>
    ///     Set the limit to 500 to avoid that MeasurementUuid filter get split into two queries (one sql command takes one
    ///     parameter).
    ///     When the measurement filter index is retrieved in two parts, it leads to invalid numbered results.
    ///     MaxCharacteristicFiltersPerSqlStatement = (2100 / 4) - SomeParameterReserve = 500
    /// </remarks>
    public const int MaxCharacteristicFiltersPerSqlStatement = 500;
}
