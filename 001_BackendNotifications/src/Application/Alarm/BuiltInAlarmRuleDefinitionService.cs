namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Application.Alarm
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm;
    using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.BuiltIn;
    using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Exceptions;

    /// <summary>
    /// Service for <see cref="IAlarmRuleDefinition"/>
    /// </summary>
    public class BuiltInAlarmRuleDefinitionService : IAlarmRuleDefinitionService
    {
        #region fields

        /// <summary>
        /// Built-In Alarm Rule Definitions
        /// </summary>
        private readonly Dictionary<Guid, IAlarmRuleDefinition> _BuiltInAlarmRuleDefinitions;

        #endregion

        #region constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public BuiltInAlarmRuleDefinitionService(bool includeDemoAlarmRuleDefinition = false)
        {
            try
            {
                // Only concrete subclasses of BuiltInAlarmRuleDefinitionBase marked
                // Browsable(true) are picked up. ExampleAlarmRuleDefinition is left out unless
                // includeDemoAlarmRuleDefinition is set.
                var builtInAlarmRuleDefinitionTypes = Assembly.GetExecutingAssembly().GetTypes()
                    .Where(type => !type.IsAbstract && type.IsSubclassOf(typeof(BuiltInAlarmRuleDefinitionBase)) && HasBrowsableAttribute(type)
                                   && (includeDemoAlarmRuleDefinition || type != typeof(ExampleAlarmRuleDefinition)));

                // Activator.CreateInstance needs a public parameterless constructor. ToDictionary
                // throws if two definitions share a Uuid.
                _BuiltInAlarmRuleDefinitions = builtInAlarmRuleDefinitionTypes
                    .Select(x => (IAlarmRuleDefinition)Activator.CreateInstance(x))
                    .ToDictionary(t => t.Uuid);
            }
            catch (Exception exception)
            {
                // Any failure during discovery, construction or a duplicate Uuid surfaces as this
                // exception, with the cause kept as the inner exception.
                throw new AlarmRuleDefinitionServiceException("An error occurred.", exception);
            }
        }

        #endregion

        #region methods

        private static bool HasBrowsableAttribute(Type type)
        {
            // Inherited attributes count, so a Browsable attribute on a base class also applies to
            // its subclasses.
            var attributes = (BrowsableAttribute[])type.GetCustomAttributes(typeof(BrowsableAttribute), true);

            // Types without the attribute are excluded, and only the first attribute found
            // decides.
            return attributes.Any() && attributes.First().Browsable;
        }

        public bool HasAlarmRuleDefinition(Guid alarmRuleDefinitionUuid)
        {
            return _BuiltInAlarmRuleDefinitions.ContainsKey(alarmRuleDefinitionUuid);
        }

        /// <summary>
        /// Returns a list of all available alarm rule definitions.
        /// </summary>
        /// <returns>all available alarm rule definitions.</returns>
        public IEnumerable<IAlarmRuleDefinition> GetAlarmRuleDefinitions()
        {
            return _BuiltInAlarmRuleDefinitions.Values;
        }

        /// <summary>
        /// Returns the alarm rule definition with the given <paramref name="alarmRuleDefinitionUuid"/> if any.
        /// </summary>
        /// <param name="alarmRuleDefinitionUuid">The alarm rule definition's uuid.</param>
        /// <returns>The alarm rule definition or null if there was no alarm rule definition with the given <paramref name="alarmRuleDefinitionUuid"/>.</returns>
        public IAlarmRuleDefinition GetAlarmRuleDefinition(Guid alarmRuleDefinitionUuid)
        {
            // An unknown uuid leaves definition at its default, so null is returned.
            _BuiltInAlarmRuleDefinitions.TryGetValue(alarmRuleDefinitionUuid, out var definition);
            return definition;
        }

        #endregion

        #region Caching

        /// <summary>
        /// Always 0, because the set is fixed once the constructor has run.
        /// </summary>
        public long GetCurrentVersion()
        {
            // Built-in definitions will never change
            return 0;
        }

        #endregion
    }
}
