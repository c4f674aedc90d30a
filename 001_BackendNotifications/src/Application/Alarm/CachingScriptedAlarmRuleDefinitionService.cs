/*
 * Wraps a scripted alarm rule definition service so that reads come from a shared
 * AlarmRuleDefinitionCache, while writes pass through to the wrapped service and then invalidate
 * that cache. On each read, GetState asks the wrapped service for its current version and reloads
 * the definitions only when that version is newer than the cached one, or after an invalidation.
 */
namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Application.Alarm
{
    using System;
    using System.Collections.Generic;
    using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm;

    /// <summary>
    /// A service able to manage <see cref="IAlarmRuleDefinition"/> of the notifications backend that caches the internal state.
    /// </summary>
    public class CachingScriptedAlarmRuleDefinitionService : IScriptedAlarmRuleDefinitionService
    {
        #region fields

        private readonly IScriptedAlarmRuleDefinitionService _ScriptedAlarmRuleDefinitionService;
        private readonly AlarmRuleDefinitionCache _Cache;

        #endregion

        #region constructor

        public CachingScriptedAlarmRuleDefinitionService(IScriptedAlarmRuleDefinitionService scriptedAlarmRuleDefinitionService, AlarmRuleDefinitionCache cache)
        {
            _ScriptedAlarmRuleDefinitionService = scriptedAlarmRuleDefinitionService ?? throw new ArgumentNullException(nameof(scriptedAlarmRuleDefinitionService));
            _Cache = cache;
        }

        #endregion

        #region methods

        public bool HasAlarmRuleDefinition(Guid alarmRuleDefinitionUuid)
        {
            // Every read goes through GetState, which queries the wrapped service's version and
            // may block on a load in progress.
            return _Cache.GetState(_ScriptedAlarmRuleDefinitionService).AlarmRuleDefinitions.ContainsKey(alarmRuleDefinitionUuid);
        }

        public IEnumerable<IAlarmRuleDefinition> GetAlarmRuleDefinitions()
        {
            // These are values of an immutable snapshot, so the returned sequence does not change
            // if the cache later moves to a new state.
            return _Cache.GetState(_ScriptedAlarmRuleDefinitionService).AlarmRuleDefinitions.Values;
        }

        public IAlarmRuleDefinition GetAlarmRuleDefinition(Guid alarmRuleDefinitionUuid)
        {
            // TryGetValue leaves the default value on a miss, so an unknown Uuid yields null.
            _Cache.GetState(_ScriptedAlarmRuleDefinitionService).AlarmRuleDefinitions.TryGetValue(alarmRuleDefinitionUuid, out var definition);
            return definition;
        }

        public long GetCurrentVersion()
        {
            // Goes straight to the wrapped service and leaves the cache untouched.
            return _ScriptedAlarmRuleDefinitionService.GetCurrentVersion();
        }

        public void CreateScriptedAlarmRuleDefinition(Guid alarmRuleDefinitionUuid, byte[] data)
        {
            _ScriptedAlarmRuleDefinitionService.CreateScriptedAlarmRuleDefinition(alarmRuleDefinitionUuid, data);
            // Invalidation runs only after the write succeeds. It forces the next read to reload,
            // even if the wrapped service's version has not grown.
            _Cache.Invalidate();
        }

        public void UpdateScriptedAlarmRuleDefinition(Guid alarmRuleDefinitionUuid, byte[] data)
        {
            _ScriptedAlarmRuleDefinitionService.UpdateScriptedAlarmRuleDefinition(alarmRuleDefinitionUuid, data);
            // Same order as create: write first, then invalidate, so a failed update leaves the
            // cache as it was.
            _Cache.Invalidate();
        }

        public void DeleteScriptedAlarmRuleDefinition(Guid alarmRuleDefinitionUuid)
        {
            _ScriptedAlarmRuleDefinitionService.DeleteScriptedAlarmRuleDefinition(alarmRuleDefinitionUuid);
            // Same order as create: delete first, then invalidate, so a failed delete leaves the
            // cache as it was.
            _Cache.Invalidate();
        }

        #endregion
    }
}
