using System;
using Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionPackaging.Core;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Application.Alarm;

/// <summary>
///     Defines the interface for reading <see cref="AlarmRuleDefinitionPackage" />
/// </summary>
public interface IAlarmRuleDefinitionBinaryReader
{
    /// <summary>
    ///     Reads the <see cref="AlarmRuleDefinitionPackage" />
    /// </summary>
    AlarmRuleDefinitionPackage ReadPackage(Guid uuid, byte[] data);
}
