/*
 * Scopes alarm rule reads and writes to the caller taken from the security context: every
 * repository call carries the name returned by GetCurrentUser. For administrators that name is the
 * fixed string "Administrator"; for everyone else it is the context's user name. Stored
 * AlarmRuleInfo records become AlarmRule objects by attaching the definition that the scripted
 * definition service returns for the record's definition Uuid. Updates and deletes first load the
 * existing record for the current user, so ownership comes from what is stored.
 */
namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Application.Alarm
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Zenlelio.WELVIREL.PiWeb.Backend.Application.Security;
    using Zenlelio.WELVIREL.PiWeb.Backend.Orm.Model;
    using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm;
    using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;
    using Zenlelio.WELVIREL.PiWeb.Common.Localization;

    public class CurrentUserAlarmRuleService : IAlarmRuleService
    {
        #region Fields

        private readonly IAlarmRuleRepository _AlarmRuleRepository;
        private readonly IScriptedAlarmRuleDefinitionService _AlarmRuleDefinitionService;
        private readonly ISecurityContext _SecurityContext;

        #endregion

        #region constructor

        public CurrentUserAlarmRuleService(ISecurityContext securityContext, IAlarmRuleRepository alarmRuleRepository, IScriptedAlarmRuleDefinitionService alarmRuleDefinitionService)
        {
            _SecurityContext = securityContext ?? throw new ArgumentNullException(nameof(securityContext));
            _AlarmRuleRepository = alarmRuleRepository ?? throw new ArgumentNullException(nameof(alarmRuleRepository));
            _AlarmRuleDefinitionService = alarmRuleDefinitionService ?? throw new ArgumentNullException(nameof(alarmRuleDefinitionService));
        }

        #endregion

        #region methods

        private AlarmRule ToAlarmRule(AlarmRuleInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            // The shown definition services return null for an unknown Uuid, and that null is
            // handed to AlarmRule as it is.
            var definition = _AlarmRuleDefinitionService.GetAlarmRuleDefinition(info.AlarmRuleDefinitionUuid);
            return new AlarmRule(info, definition);
        }

        private string GetCurrentUser()
        {
            // Administrator state takes precedence over any user name, and repository calls then
            // receive the literal "Administrator".
            if (_SecurityContext.SecurityState == SecurityState.Administrator)
            {
                return "Administrator";
            }

            var userName = _SecurityContext.UserName;
            // Both a null and an empty user name are rejected with UnauthorizedAccessException.
            if (string.IsNullOrEmpty(userName))
            {
                throw new UnauthorizedAccessException(ResourceHelper.Format<SecurityContext>("InvalidUserNamePassword"));
            }

            return userName;
        }


        public IEnumerable<AlarmRule> GetActiveAlarmRules(Guid? partId, BusinessEventType type)
        {
            // Loads all of the current user's rules, then filters them in memory. It keeps active
            // rules with a non-null Rule, and only those on partId when one is given.
            return GetAlarmRules().Where(sub => sub.Status == AlarmRuleStatus.Active && sub.Rule != null && (!partId.HasValue || sub.PartUuid == partId.Value));
        }

        /// <see cref="IAlarmRuleService.GetAlarmRuleInfos"/>
        public IEnumerable<AlarmRuleInfo> GetAlarmRuleInfos()
        {
            // The user is resolved on every call, so an unauthenticated caller fails here before
            // the repository is queried.
            return _AlarmRuleRepository.FindAlarmRuleInfosByUserName(GetCurrentUser());
        }

        /// <see cref="IAlarmRuleService.GetAlarmRuleInfo"/>
        public AlarmRuleInfo GetAlarmRuleInfo(Guid alarmRuleUuid)
        {
            return _AlarmRuleRepository.GetAlarmRuleInfo(alarmRuleUuid, GetCurrentUser());
        }

        /// <see cref="IAlarmRuleService.FindAlarmRuleInfosByPart"/>
        public IEnumerable<AlarmRuleInfo> FindAlarmRuleInfosByPart(Guid partUuid)
        {
            return _AlarmRuleRepository.FindAlarmRuleInfosByPart(partUuid, GetCurrentUser());
        }

        /// <see cref="IAlarmRuleService.GetAlarmRules"/>
        public IEnumerable<AlarmRule> GetAlarmRules()
        {
            // The Select is deferred, so definition lookups happen during enumeration rather than
            // when this method returns.
            return GetAlarmRuleInfos().Select(ToAlarmRule);
        }

        /// <see cref="IAlarmRuleService.GetAlarmRule"/>
        public AlarmRule GetAlarmRule(Guid alarmRuleUuid)
        {
            var alarmRuleInfo = GetAlarmRuleInfo(alarmRuleUuid);
            return ToAlarmRule(alarmRuleInfo);
        }

        /// <see cref="IAlarmRuleService.FindAlarmRulesByPart"/>
        public IEnumerable<AlarmRule> FindAlarmRulesByPart(Guid partUuid)
        {
            return FindAlarmRuleInfosByPart(partUuid).Select(ToAlarmRule);
        }

        /// <see cref="IAlarmRuleService.CreateAlarmRule"/>
        public void CreateAlarmRule(AlarmRuleInfo alarmRuleInfo)
        {
            if (alarmRuleInfo == null)
            {
                throw new ArgumentNullException(nameof(alarmRuleInfo));
            }

            // The owner is taken from the current user rather than from the caller-supplied info.
            var newAlarmRuleInfo = alarmRuleInfo.WithOwner(GetCurrentUser());
            _AlarmRuleRepository.CreateAlarmRule(newAlarmRuleInfo);
        }

        /// <see cref="IAlarmRuleService.UpdateAlarmRule"/>
        public void UpdateAlarmRule(AlarmRuleInfo alarmRuleInfo)
        {
            if (alarmRuleInfo == null)
            {
                throw new ArgumentNullException(nameof(alarmRuleInfo));
            }

            // The existing record is looked up for the current user, and its stored owner is kept,
            // so an update cannot change the owner.
            var existingInfo = GetAlarmRuleInfo(alarmRuleInfo.Uuid);
            var newAlarmRuleInfo = alarmRuleInfo.WithOwner(existingInfo.Owner);
            _AlarmRuleRepository.UpdateAlarmRule(newAlarmRuleInfo);
        }

        /// <see cref="IAlarmRuleService.DeleteAlarmRule"/>
        public void DeleteAlarmRule(Guid alarmRuleUuid)
        {
            // The rule is loaded for the current user first, and the delete then uses the Uuid
            // from that loaded record.
            var alarmRuleInfo = GetAlarmRuleInfo(alarmRuleUuid);
            _AlarmRuleRepository.DeleteAlarmRule(alarmRuleInfo.Uuid, GetCurrentUser());
        }

        #endregion
    }
}
