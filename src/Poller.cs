/*
 * Runs Poll on a System.Timers.Timer with a 666 ms default interval, and also lets callers run it
 * directly through PollNow. A busy flag under a lock keeps Poll from running twice at once. A
 * direct call during a poll throws. A timer tick during a poll disables the timer and queues a
 * follow-up, which re-enables it and polls once the current poll ends if polling is still on.
 */
using System;

namespace Nortaza.Gateway
{
    public abstract class Poller : IPoller
    {
        const double defaultInterval = 666;

        readonly System.Timers.Timer _pollingTimer;
        readonly object _sync = new object();
        Action _afterBusy;
        bool _isBusy;
        bool _isRunning;

        public Poller(double pollingInterval = defaultInterval)
        {
            _pollingTimer = new System.Timers.Timer(pollingInterval);
            _pollingTimer.Elapsed += OnTimerElapsed;
            PollingInterval = pollingInterval;
        }

        protected abstract void Poll();

        #region API

        public bool IsRunning => _isRunning;

        public double PollingInterval
        {
            get => _pollingTimer.Interval;
            set => _pollingTimer.Interval = value;
        }

        public void PollNow()
        {
            lock (_sync)
            {
                // A direct caller gets an exception rather than waiting while a poll is in
                // progress.
                if (_isBusy) throw new InvalidOperationException("The poller is busy.");
                _isBusy = true;
            }
            try
            {
                Poll();
            }
            finally
            {
                lock (_sync) _isBusy = false;
                // The deferred action runs on the thread that finished the poll, after the flag is
                // cleared, so its own PollNow call can start.
                _afterBusy?.Invoke();
            }
        }

        public void StartPolling()
        {
            if (_isRunning) return;
            // Clearing the follow-up means a tick queued before a stop does not cause an extra
            // poll after the restart.
            _afterBusy = null;
            _pollingTimer.Start();
            _isRunning = true;
        }

        public void StopPolling()
        {
            _pollingTimer.Stop();
            _isRunning = false;
        }

        #endregion

        #region Event handlers

        void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // PollNow's finally clears _isBusy under the same lock, so the deferred action is either set before it runs or not needed.
            System.Threading.Monitor.Enter(_sync);
            if (_isBusy)
            {
                _pollingTimer.Enabled = false;
                _afterBusy = () =>
                {
                    _afterBusy = null;
                    if (_isRunning)
                    {
                        _pollingTimer.Enabled = true;
                        PollNow();
                    }
                };
                System.Threading.Monitor.Exit(_sync);
            }
            else
            {
                System.Threading.Monitor.Exit(_sync);
                PollNow();
            }
        }

        #endregion
    }
}
