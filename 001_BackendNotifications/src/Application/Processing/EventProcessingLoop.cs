/*
 * Drains stored business events in batches on a background thread. Every interval the thread calls
 * ProcessEvents until a call returns zero, and it stops once Dispose sets the stop event.
 * ProcessEvents first revalidates the caches, then processes up to 100 events from the repository
 * and deletes each one whether its processing succeeded or threw, so a failing event is logged
 * once and not retried. The lock keeps a direct call to ProcessEvents from overlapping a pass of
 * the background thread.
 */
namespace Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Application.Processing
{
    using System;
    using System.Linq;
    using System.Threading;
    using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.Alarm.Services;
    using Zenlelio.WELVIREL.PiWeb.Backend.Notifications.Core.BusinessEvent;

    /// <summary>
    ///     Runs the stored business events through the event processing service in the background, oldest first,
    ///     and deletes each event once it is processed, or once its processing failed.
    /// </summary>
    public sealed class EventProcessingLoop : IDisposable
    {
        #region fields

        /// <summary>
        /// Upper bound passed to GetEvents per call; because Run repeats the call, a backlog of 250
        /// events is drained as passes of 100, 100, 50 and a final one that finds none.
        /// </summary>
        private const int BatchSize = 100;

        private readonly IBusinessEventRepository _BusinessEventRepository;
        private readonly IEventProcessingService _EventProcessingService;
        private readonly ICacheController _CacheController;
        private readonly TimeSpan _Interval;
        private readonly log4net.ILog _Log;
        private readonly object _Lock = new object();
        /// <summary>
        /// Set only by Dispose; it both paces the loop (WaitOne times out after the interval and
        /// returns false) and ends it (WaitOne returns true once it is set).
        /// </summary>
        private readonly ManualResetEvent _Stopped = new ManualResetEvent(false);
        private Thread _Thread;

        #endregion

        #region constructor

        public EventProcessingLoop(IBusinessEventRepository businessEventRepository, IEventProcessingService eventProcessingService, ICacheController cacheController, TimeSpan interval, log4net.ILog log)
        {
            _BusinessEventRepository = businessEventRepository ?? throw new ArgumentNullException(nameof(businessEventRepository));
            _EventProcessingService = eventProcessingService ?? throw new ArgumentNullException(nameof(eventProcessingService));
            _CacheController = cacheController ?? throw new ArgumentNullException(nameof(cacheController));
            _Interval = interval;
            _Log = log ?? throw new ArgumentNullException(nameof(log));
        }

        #endregion

        #region methods

        public void Start()
        {
            _Thread = new Thread(Run) { IsBackground = true, Name = nameof(EventProcessingLoop) };
            _Thread.Start();
        }

        private void Run()
        {
            // The first pass runs only after one full interval; after Dispose sets the event, the
            // loop ends at its next wait, once the current drain has finished.
            while (!_Stopped.WaitOne(_Interval))
            {
                try
                {
                    // Repeats until a batch comes back empty, so a backlog larger than BatchSize
                    // is drained within one wake-up.
                    while (ProcessEvents() > 0)
                    {
                    }
                }
                catch (Exception exception)
                {
                    // An exception from revalidation, GetEvents or DeleteEvent ends this drain
                    // only; the thread survives and tries again after the next interval.
                    _Log.Error("Error while processing the stored events.", exception);
                }
            }
        }

        /// <summary>
        ///     Processes one batch of stored events after revalidating the caches; returns the number of events processed.
        /// </summary>
        public int ProcessEvents()
        {
            lock (_Lock)
            {
                // Runs once per batch, before any event of that batch is processed.
                _CacheController.RevalidateCaches();

                // Null entries are dropped here, so they are neither processed, deleted nor
                // counted in the return value.
                var businessEvents = _BusinessEventRepository.GetEvents(BatchSize).Where(e => e != null).ToList();
                foreach (var businessEvent in businessEvents)
                {
                    try
                    {
                        _EventProcessingService.Process(businessEvent);
                    }
                    catch (Exception exception)
                    {
                        _Log.Error($"Error while processing the event '{businessEvent.Type}' [{businessEvent.Uuid}]; it is dropped.", exception);
                    }

                    // Runs after both success and failure, so a failed event is removed rather
                    // than retried.
                    _BusinessEventRepository.DeleteEvent(businessEvent);
                }

                // A count of zero is what tells Run that the store is drained.
                return businessEvents.Count;
            }
        }

        public void Dispose()
        {
            _Stopped.Set();
            // Blocks until the thread finishes its current pass; without a prior Start, _Thread is
            // null and only the event is set.
            _Thread?.Join();
        }

        #endregion
    }
}
