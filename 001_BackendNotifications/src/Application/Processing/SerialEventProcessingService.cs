/*
 * Runs a business event through the active alarm rules for its part, one rule after another on the
 * calling thread. Rules are read from the repository without any user scope, restricted to active
 * status and the event's part, and paired with their definitions; rules whose Rule is null are
 * dropped. Each rule's run is timed and logged, and an exception from one rule is logged without
 * stopping the rest.
 */
namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Application.Processing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Application.Alarm;
    using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm;
    using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services;
    using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;
    using static Zenlelio.WELVIREL.PiWeb.Backend.Application.Logging.Timing;

    public class SerialEventProcessingService : IEventProcessingService
    {
        #region  fields

        private readonly IAlarmRuleRepository _AlarmRuleRepository;
        private readonly IAlarmRuleDefinitionService _AlarmRuleDefinitionService;
        private readonly IServiceFactory _ServiceFactory;

        private readonly log4net.ILog _Log;

        #endregion

        #region constructor

        public SerialEventProcessingService(IAlarmRuleRepository alarmRuleRepository, IAlarmRuleDefinitionService alarmRuleDefinitionService, IServiceFactory serviceFactory, log4net.ILog log)
        {
            _AlarmRuleRepository = alarmRuleRepository ?? throw new ArgumentNullException(nameof(alarmRuleRepository));
            _AlarmRuleDefinitionService = alarmRuleDefinitionService ?? throw new ArgumentNullException(nameof(alarmRuleDefinitionService));
            _ServiceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
            _Log = log ?? throw new ArgumentNullException(nameof(log));
        }

        #endregion

        #region methods

        private IEnumerable<AlarmRule> GetActiveAlarmRules(Guid? partId)
        {
            return _AlarmRuleRepository
                .GetAlarmRuleInfos()
                .Where(d => d.Status == AlarmRuleStatus.Active && (!partId.HasValue || d.PartUuid == partId.Value))
                .Select(ToAlarmRule)
                .Where(s => s.Rule != null);
        }

        private AlarmRule ToAlarmRule(AlarmRuleInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            var definition = _AlarmRuleDefinitionService.GetAlarmRuleDefinition(info.AlarmRuleDefinitionUuid);
            return new AlarmRule(info, definition);
        }

        public void Process(IBusinessEvent businessEvent)
        {
            if (businessEvent == null)
            {
                // A null event is ignored silently rather than rejected.
                return;
            }

            var partUuid = businessEvent.GetPartUuid();

            // Materialised so the repository is queried once and the total for the log message is
            // known in advance.
            var enabledAlarmRules = GetActiveAlarmRules(partUuid).ToArray();
            // Counts from 1, so the messages read "1 of 3", "2 of 3", "3 of 3".
            var alarmRuleIndex = 1;
            foreach (var alarmRule in enabledAlarmRules)
            {
                // The index advances while the message is built, so numbering stays correct even
                // when a rule throws.
                using (MeasureFunction($"Processing batched event '{businessEvent.Type}' [{businessEvent.Uuid}] with alarm rule " +
                                       $"{alarmRuleIndex++} of {enabledAlarmRules.Length} '{alarmRule.Name}' [{alarmRule.Uuid}].", _Log))
                {
                    try
                    {
                        alarmRule.Process(businessEvent, _ServiceFactory);
                    }
                    catch (Exception exc)
                    {
                        // The exception is swallowed after logging, so the loop goes on to the
                        // next rule and the timing scope still closes.
                        _Log.Error($"Error while processing event '{businessEvent.Type}' [{businessEvent.Uuid}] for alarm rule " + $"'{alarmRule.Name}'.", exc);
                    }
                }
            }
        }

        #endregion
    }
}
