using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Exceptions;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Application.Alarm.Exceptions;

/// <summary>
///     Represents a conflict error
/// </summary>
public sealed class ConflictException : AlarmRuleDefinitionServiceException
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="ConflictException" /> class.
    /// </summary>
    public ConflictException()
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="ConflictException" /> class with a specified error message.
    /// </summary>
    public ConflictException(string message) : base(message)
    {
    }
}
