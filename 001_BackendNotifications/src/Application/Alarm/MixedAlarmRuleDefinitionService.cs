/*
 * Combines a built-in definition source with a scripted one into a single definition service.
 * Reads consult both sources, and where a uuid exists in both, the scripted definition is the one
 * returned. Writes go only to the scripted source, and built-in uuids are guarded. Create is
 * refused up front. Update and delete are tried first, and a not-found failure becomes a
 * ConflictException when the uuid belongs to a built-in rule. The version number comes from the
 * scripted source alone.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Application.Alarm.Exceptions;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Application.Alarm;

/// <inheritdoc cref="IScriptedAlarmRuleDefinitionService" />
public class MixedAlarmRuleDefinitionService : IScriptedAlarmRuleDefinitionService
{
    private readonly IAlarmRuleDefinitionService _BuiltInService;
    private readonly IScriptedAlarmRuleDefinitionService _ScriptedService;

    /// <summary>
    ///     Initializes a new instance of the <see cref="MixedAlarmRuleDefinitionService" /> class.
    /// </summary>
    public MixedAlarmRuleDefinitionService(
        IScriptedAlarmRuleDefinitionService scriptedService,
        IAlarmRuleDefinitionService builtInService
    )
    {
        _ScriptedService = scriptedService ?? throw new ArgumentNullException(nameof(scriptedService));
        _BuiltInService = builtInService ?? throw new ArgumentNullException(nameof(builtInService));
    }

    /// <inheritdoc />
    public bool HasAlarmRuleDefinition(Guid alarmRuleDefinitionUuid)
    {
        // Short-circuits, so the scripted source is only asked when the built-in source does not
        // know the uuid.
        return _BuiltInService.HasAlarmRuleDefinition(alarmRuleDefinitionUuid) ||
               _ScriptedService.HasAlarmRuleDefinition(alarmRuleDefinitionUuid);
    }

    /// <inheritdoc />
    public IEnumerable<IAlarmRuleDefinition> GetAlarmRuleDefinitions()
    {
        // Built-in entries are added first and scripted ones second, so a scripted definition with
        // the same uuid overwrites the built-in one; each uuid appears once in the result.
        var result = new Dictionary<Guid, IAlarmRuleDefinition>();
        foreach (var definition in _BuiltInService.GetAlarmRuleDefinitions())
        {
            result[definition.Uuid] = definition;
        }

        foreach (var definition in _ScriptedService.GetAlarmRuleDefinitions())
        {
            result[definition.Uuid] = definition;
        }

        return result.Values;
    }

    /// <inheritdoc />
    public IAlarmRuleDefinition GetAlarmRuleDefinition(Guid alarmRuleDefinitionUuid)
    {
        // Scripted first, falling back to built-in only on null, which keeps the same precedence
        // as the list above.
        var definition = _ScriptedService.GetAlarmRuleDefinition(alarmRuleDefinitionUuid);
        return definition ?? _BuiltInService.GetAlarmRuleDefinition(alarmRuleDefinitionUuid);
    }

    /// <inheritdoc />
    public long GetCurrentVersion()
    {
        // Only the scripted source's version is reported; built-in definitions take no part in it.
        return _ScriptedService.GetCurrentVersion();
    }

    /// <inheritdoc />
    public void CreateScriptedAlarmRuleDefinition(Guid alarmRuleDefinitionUuid, byte[] data)
    {
        if (data == null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        // Only the built-in source is checked here; a clash with an existing scripted definition
        // is left to the scripted service.
        if (_BuiltInService.HasAlarmRuleDefinition(alarmRuleDefinitionUuid))
        {
            throw new ConflictException($"Guid {alarmRuleDefinitionUuid} is already in use by built in rule");
        }

        _ScriptedService.CreateScriptedAlarmRuleDefinition(alarmRuleDefinitionUuid, data);
    }

    /// <inheritdoc />
    public void UpdateScriptedAlarmRuleDefinition(Guid alarmRuleDefinitionUuid, byte[] data)
    {
        if (data == null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        try
        {
            _ScriptedService.UpdateScriptedAlarmRuleDefinition(alarmRuleDefinitionUuid, data);
        }
        catch (Core.Alarm.Exceptions.NotFoundException)
        {
            // A not-found from the scripted side is re-examined: if the uuid names a built-in rule
            // the caller gets a conflict instead, otherwise the original exception is rethrown
            // unchanged.
            if (_BuiltInService.GetAlarmRuleDefinition(alarmRuleDefinitionUuid) != null)
            {
                throw new ConflictException("Cannot update a built in rule");
            }

            throw;
        }
    }

    /// <inheritdoc />
    public void DeleteScriptedAlarmRuleDefinition(Guid alarmRuleDefinitionUuid)
    {
        try
        {
            _ScriptedService.DeleteScriptedAlarmRuleDefinition(alarmRuleDefinitionUuid);
        }
        catch (Core.Alarm.Exceptions.NotFoundException)
        {
            // Same handling as update: a built-in uuid turns not-found into a conflict, and any
            // other uuid rethrows.
            if (_BuiltInService.GetAlarmRuleDefinition(alarmRuleDefinitionUuid) != null)
            {
                throw new ConflictException("Cannot delete a built in rule");
            }

            throw;
        }
    }
}
