/*
 * An immutable snapshot that pairs a version number with alarm rule definitions keyed by Uuid, as
 * built and returned by AlarmRuleDefinitionCache.
 */
namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Application.Alarm
{
    using System;
    using System.Collections.Immutable;
    using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm;

    /// <summary>
    /// An immutable state of an <see cref="AlarmRuleDefinitionCache"/>.
    /// </summary>
    public class AlarmRuleDefinitionCacheState
    {
        #region constructor

        public AlarmRuleDefinitionCacheState(long version, ImmutableDictionary<Guid, IAlarmRuleDefinition> alarmRuleDefinitions)
        {
            Version = version;
            AlarmRuleDefinitions = alarmRuleDefinitions ?? throw new ArgumentNullException(nameof(alarmRuleDefinitions));
        }

        /// <summary>
        /// Holds version -1 and no definitions, so the version check in
        /// AlarmRuleDefinitionCache.GetState treats it as stale against any service version of 0 or
        /// more.
        /// </summary>
        public static readonly AlarmRuleDefinitionCacheState InvalidCacheState = new AlarmRuleDefinitionCacheState(-1, ImmutableDictionary<Guid, IAlarmRuleDefinition>.Empty);

        #endregion

        #region properties

        public long Version { get; }

        public ImmutableDictionary<Guid, IAlarmRuleDefinition> AlarmRuleDefinitions { get; }

        #endregion
    }
}
