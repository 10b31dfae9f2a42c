/*
 * Starts an ApiCaller on the thread pool for each CallerWaiting and spaces retries with
 * exponential backoff. EnqueueCaller wires each call to the parent view, held weakly; Stop drops
 * that reference, so later enqueues return without making a call. Retry waits the current delay,
 * doubles it up to a cap, counts the attempt and enqueues again. LastCallSuccess and RetryReset
 * return the delay and count to their initial values.
 */
using System;
using System.Threading.Tasks;

namespace TaltaTra.Logic.Service
{
    class ApiCallerQueueManager
    {
        private const int RetryWaitingTimeInitial = 500;
        private const int RetryWaitingTimeMax = 5000;
        private const int SleepDelayWaitIdle = 1000;
        private const int SleepDelayWaitAction = 200;
        private ApiCaller apiCaller;
        private WeakReference<IApiCallerDone> parentView;
        private volatile bool running;
        /// <summary>
        /// Successive retries wait 500, 1000, 2000, 4000, then 5000 ms for every later attempt
        /// until a reset.
        /// </summary>
        private volatile int retryWaitingTimeCurrent = RetryWaitingTimeInitial;
        private volatile int retryCount;

        internal int RetryCount
        {
            get {return retryCount;}
        }

        internal ApiCallerQueueManager(IApiCallerDone parentView)
        {
            this.parentView = new WeakReference<IApiCallerDone>(parentView);
        }

        internal void Stop()
        {
            // remove ref to the caller
            parentView = null;

            running = false;
        }

        internal Task EnqueueCaller(CallerWaiting call)
        {
            return Task.Run(() =>
                {
                    IApiCallerDone caller = null;
                    // After Stop there is no caller left to answer.
                    var view = parentView;
                    if (view == null)
                    {
                        return;
                    }
                    view.TryGetTarget(out caller);
                    // Each enqueue replaces this field, so only the latest caller is kept. If the
                    // view was collected, caller is null and the ApiCaller never reports.
                    apiCaller = new ApiCaller(caller, call);
                    if (call.Download)
                    {
                        apiCaller.Download();
                    }
                    else
                    {
                        apiCaller.Upload();
                    }
                }
            );
        }

        internal void Pause()
        {
        }

        internal void Resume()
        {
            if (!running)
                running = true;
        }

        internal void LastCallSuccess()
        {
            retryWaitingTimeCurrent = RetryWaitingTimeInitial;
            retryCount = 0;
        }

        internal void RetryReset()
        {
            retryWaitingTimeCurrent = RetryWaitingTimeInitial;
            retryCount = 0;
        }

        internal void Retry(CallerWaiting call)
        {
            Task.Run(async () =>
                {
                    await Task.Delay(retryWaitingTimeCurrent);
                    // Starting from 4000 ms this gives min(8000, 5000) = 5000, so the wait never
                    // exceeds the cap.
                    retryWaitingTimeCurrent = Math.Min(2 * retryWaitingTimeCurrent, RetryWaitingTimeMax);
                    retryCount++;
                    // The returned task is not awaited; the call starts independently of this
                    // retry task.
                    EnqueueCaller(call);
                }
            );
        }
    }
}
