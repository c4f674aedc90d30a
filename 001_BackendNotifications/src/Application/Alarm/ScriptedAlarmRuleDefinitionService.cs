/*
 * Stores user-supplied alarm rule definition packages as raw bytes in a repository and turns
 * stored binaries back into ScriptedAlarmRuleDefinition objects. Create and update first parse the
 * bytes with the binary reader and validate the package, so a package that fails to load is not
 * stored. Reads map each stored binary through ToRule, which hands the reader, the runtime
 * resources factory and the runtime pool to every definition it builds. Existence checks,
 * versioning and deletion are passed straight to the repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm;
using Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionPackaging.Application;
using Zenlelio.WELVIREL.PiWeb.Extensions.AlarmRuleDefinitionPackaging.Core;
using Zenlelio.WELVIREL.PiWeb.Extensions.Packaging.Core;
using Zenlelio.WELVIREL.PiWeb.Extensions.RuntimePool.Application;

namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Application.Alarm;

/// <inheritdoc cref="IScriptedAlarmRuleDefinitionService" />
public class ScriptedAlarmRuleDefinitionService : IScriptedAlarmRuleDefinitionService
{
    private readonly IAlarmRuleDefinitionRepository _AlarmRuleDefinitionRepository;
    private readonly IAlarmRuleDefinitionBinaryReader _Reader;
    private readonly AlarmRuleDefinitionRuntimeResourcesFactory _ResourceFactory;
    private readonly RuntimePool _RuntimePool;

    /// <summary>
    ///     Initializes a new instance of the <see cref="ScriptedAlarmRuleDefinitionService" /> class.
    /// </summary>
    public ScriptedAlarmRuleDefinitionService(
        IAlarmRuleDefinitionRepository alarmRuleDefinitionRepository,
        IAlarmRuleDefinitionBinaryReader binaryReader,
        AlarmRuleDefinitionRuntimeResourcesFactory resourceFactory,
        RuntimePool runtimePool
    )
    {
        _Reader = binaryReader ?? throw new ArgumentNullException(nameof(binaryReader));
        _ResourceFactory = resourceFactory ?? throw new ArgumentNullException(nameof(resourceFactory));
        _AlarmRuleDefinitionRepository = alarmRuleDefinitionRepository ??
                                         throw new ArgumentNullException(nameof(alarmRuleDefinitionRepository));
        _RuntimePool = runtimePool ?? throw new ArgumentNullException(nameof(runtimePool));
    }

    /// <summary>
    /// Throws a PackagingException when the package is not valid. Its message joins every load
    /// message with line breaks, so all problems are reported at once.
    /// </summary>
    private static void ValidatePackage(AlarmRuleDefinitionPackage package)
    {
        if (!package.IsValid())
        {
            throw new PackagingException(
                string.Join(
                    Environment.NewLine,
                    package.LoadInfos.LoadMessages.Select(m => m.Message)
                )
            );
        }
    }

    /// <summary>
    /// Returns null for a missing binary, so GetAlarmRuleDefinition reports an unknown uuid as null
    /// rather than throwing; the mixed service's ?? fallback to built-in rules depends on this.
    /// </summary>
    private ScriptedAlarmRuleDefinition ToRule(AlarmRuleDefinitionBinary? alarmRuleDefinitionBinary)
    {
        if (alarmRuleDefinitionBinary == null)
        {
            return null;
        }

        return new ScriptedAlarmRuleDefinition(
            alarmRuleDefinitionBinary.Uuid,
            _Reader,
            _ResourceFactory,
            alarmRuleDefinitionBinary.Content,
            _RuntimePool
        );
    }

    /// <inheritdoc />
    public bool HasAlarmRuleDefinition(Guid alarmRuleDefinitionUuid)
    {
        return _AlarmRuleDefinitionRepository.HasAlarmRuleDefinition(alarmRuleDefinitionUuid);
    }

    /// <inheritdoc />
    public IEnumerable<IAlarmRuleDefinition?> GetAlarmRuleDefinitions()
    {
        // Select is deferred, so each definition is built only when the caller enumerates, and
        // built again on every enumeration.
        return _AlarmRuleDefinitionRepository
            .GetAlarmRuleDefinitionBinaries()
            .Select(ToRule);
    }

    /// <inheritdoc />
    public IAlarmRuleDefinition? GetAlarmRuleDefinition(Guid alarmRuleDefinitionUuid)
    {
        var alarmRuleDefinitionBinary =
            _AlarmRuleDefinitionRepository.GetAlarmRuleDefinitionBinary(alarmRuleDefinitionUuid);
        return ToRule(alarmRuleDefinitionBinary);
    }

    /// <inheritdoc />
    public long GetCurrentVersion()
    {
        return _AlarmRuleDefinitionRepository.GetCurrentVersion();
    }

    /// <inheritdoc />
    public void CreateScriptedAlarmRuleDefinition(Guid alarmRuleDefinitionUuid, byte[] data)
    {
        if (data == null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        // The package is read and validated before the repository call, so an invalid package
        // throws and leaves the repository untouched; what is stored is built from the bytes as
        // passed in, not from the parsed package.
        ValidatePackage(_Reader.ReadPackage(alarmRuleDefinitionUuid, data));
        _AlarmRuleDefinitionRepository.CreateAlarmRuleDefinitionBinary(
            new AlarmRuleDefinitionBinary(alarmRuleDefinitionUuid, data)
        );
    }

    /// <inheritdoc />
    public void UpdateScriptedAlarmRuleDefinition(Guid alarmRuleDefinitionUuid, byte[] data)
    {
        if (data == null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        // Same read-and-validate step as create; whether the uuid already exists is left to the
        // repository update.
        ValidatePackage(_Reader.ReadPackage(alarmRuleDefinitionUuid, data));
        _AlarmRuleDefinitionRepository.UpdateAlarmRuleDefinitionBinary(
            new AlarmRuleDefinitionBinary(alarmRuleDefinitionUuid, data)
        );
    }

    /// <inheritdoc />
    public void DeleteScriptedAlarmRuleDefinition(Guid alarmRuleDefinitionUuid)
    {
        // No validation or lookup is done here; a missing uuid is handled by the repository.
        _AlarmRuleDefinitionRepository.DeleteAlarmRuleDefinitionBinary(alarmRuleDefinitionUuid);
    }
}
