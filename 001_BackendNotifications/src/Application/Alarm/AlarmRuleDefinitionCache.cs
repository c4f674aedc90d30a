/*
 * Holds the latest loaded alarm rule definitions as a completed or pending task, and reloads them
 * from a service only when that service reports a version newer than the cached one. GetState
 * compares the two versions. It then uses a compare-and-swap so that one caller performs the load,
 * while concurrent callers block on that same pending task. Invalidate resets the cache to a
 * version -1 state, so the next GetState reloads whenever the service version is 0 or higher.
 */
namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Application.Alarm
{
    using System.Collections.Immutable;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    public class AlarmRuleDefinitionCache
    {
        #region fields

        /// <summary>
        /// Shared completed task at version -1; GetState compares task references against this
        /// instance to recognise an invalidated cache.
        /// </summary>
        private static readonly Task<AlarmRuleDefinitionCacheState> InvalidCacheTask = Task.FromResult(AlarmRuleDefinitionCacheState.InvalidCacheState);

        private Task<AlarmRuleDefinitionCacheState> _CurrentCacheTask = InvalidCacheTask;

        #endregion

        #region methods

        public void Invalidate()
        {
            _CurrentCacheTask = InvalidCacheTask;
        }

        public void Update(IAlarmRuleDefinitionService service)
        {
            GetState(service);
        }

        public AlarmRuleDefinitionCacheState GetState(IAlarmRuleDefinitionService service)
        {
            var newestDbVersion = service.GetCurrentVersion();
            var currentCacheTask = _CurrentCacheTask;

            // Blocks until any pending load finishes; if that load faulted, its exception is
            // rethrown here.
            var currentState = _CurrentCacheTask.GetAwaiter().GetResult();
            if (currentState.Version >= newestDbVersion)
            {
                return currentState;
            }

            var tcs = new TaskCompletionSource<AlarmRuleDefinitionCacheState>();
            // Installs the pending task only if no other caller replaced the task since it was
            // read. For example, two callers both see cached version 3 against service version 5,
            // and only one of them wins this swap.
            var previousTask = Interlocked.CompareExchange(ref _CurrentCacheTask, tcs.Task, currentCacheTask);
            if (previousTask != currentCacheTask)
            {
                // The loser retries from scratch if the winner's load failed and reset the cache,
                // otherwise waits for the winner's result.
                return previousTask == InvalidCacheTask ? GetState(service) : previousTask.GetAwaiter().GetResult();
            }

            try
            {
                // The version is read again so the stored version matches the data loaded now, not
                // the earlier check.
                var version = service.GetCurrentVersion();
                var definitions = service.GetAlarmRuleDefinitions().ToDictionary(alarmRuleDefinition => alarmRuleDefinition.Uuid);

                var result = new AlarmRuleDefinitionCacheState(version, definitions.ToImmutableDictionary());

                tcs.SetResult(result);
                return result;
            }
            catch (System.Exception exception)
            {
                // Faulting the task wakes waiters with the error, and the reset lets the next call
                // retry the load.
                tcs.SetException(exception);
                Invalidate();
                throw;
            }
        }

        #endregion
    }
}
