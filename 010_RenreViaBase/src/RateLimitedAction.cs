using System;
using System.Threading;
using System.Threading.Tasks;
using RenreVia.Base.Utilities;

namespace RenreVia.Base
{
    /// <summary>
    /// Runs at most one action at a time, with a pause after each. While one is running, only the
    /// latest new request is kept.
    /// </summary>
    public class RateLimitedAction
    {
        private Action _queued;
        private readonly TimeSpan _afterRunDelay;
        private bool _draining;
        private readonly object _lock = new object();

        /// <summary>
        /// Creates a rate limiter that pauses for the given delay after each action has run.
        /// </summary>
        /// <param name="afterRunDelay">The amount of time to sleep after actions queued are run</param>
        public RateLimitedAction(TimeSpan afterRunDelay)
        {
            _afterRunDelay = afterRunDelay;
        }

        /// <summary>
        /// Wait until outstanding actions are completed, without allowing the next one to start, e.g. so
        /// that the RateLimitedAction can be disposed.
        /// </summary>
        public void Drain()
        {
            lock (_lock)
            {
                _queued = null;
                _draining = true;
            }
            // Spins without the lock, so that Completed can take the lock and clear InProgress.
            SpinWait.SpinUntil(() => !InProgress);
        }

        public void Reset()
        {
            // Clears the draining flag without taking the lock. Requests dropped during the drain
            // are not restored.
            _draining = false;
        }

        /// <summary>
        /// Attempt to perform the action, unless performing it would exceed the rate limit, in which
        /// case the action is queued to run once the current action has completed.  If more actions
        /// are queued, only the most recently queued one is retained.
        /// </summary>
        public void Do(Action action)
        {
            lock (_lock)
            {
                if (_draining)
                {
                    return;
                }

                if (InProgress)
                {
                    Queue(action);
                    return;
                }

                // Execute runs under the lock, so the InProgress check and its setting cannot
                // interleave with Completed.
                Execute(action);
            }
        }

        private void Queue(Action action)
        {
            _queued = action;
        }

        protected virtual void Execute(Action action)
        {
            InProgress = true;
            // Any exception is caught inside DoAction, so this async void body does not throw.
            async void Body()
            {
                await DoAction(action);
            }
            var task = new Task(Body);
            task.Start();
        }

        protected async Task DoAction(Action action)
        {
            try
            {
                action();
                // The post-run delay is skipped during a drain so that Drain returns quickly.
                if(!_draining)
                    await Task.Delay(_afterRunDelay);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Error from rate limited action, ignoring...");
            }
            finally
            {
                Completed();
            }
        }

        private void Completed()
        {
            lock (_lock)
            {
                // The queued action takes over the slot, so InProgress stays true with no gap for
                // a competing Do.
                if (_queued != null)
                {
                    Execute(_queued);
                    _queued = null;
                    return;
                }

                InProgress = false;
            }
        }

        public bool InProgress { get; set; }
    }
}
