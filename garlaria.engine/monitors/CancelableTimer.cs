/*
 * Wraps a System.Timers.Timer that is built and started in one static call and torn down by Stop.
 * CreateAndStart sets the tick callback, then Start creates a cancellation source and the timer.
 * Stop disposes the timer and cancels the source, and the source's cancelled state makes later
 * Stop calls do nothing.
 */
using System;
using System.Threading;
using System.Timers;

namespace garlaria.engine.monitors
{
    public class CancelableTimer
    {
        private System.Timers.Timer timer;
        private CancellationToken token;
        private CancellationTokenSource source;

        /// <summary>
        /// Interval is in milliseconds and reads or writes the live timer, so it needs a started
        /// timer; after Stop the timer field is null.
        /// </summary>
        public double Interval
        {
            get { return timer.Interval; }
            set { timer.Interval = value; }
        }

        public Action OnTimerTick { get; set; }
        
        #region Public Methods

        private CancelableTimer()
        {
        }

        public static CancelableTimer CreateAndStart(TimeSpan interval, Action onTimerTick, bool runOnce = false)
        {
            var cancellableTimer = new CancelableTimer() {OnTimerTick = onTimerTick};
            cancellableTimer.Start(interval.TotalMilliseconds, runOnce);
            return cancellableTimer;
        }
        
        public static CancelableTimer CreateAndStart(double interval, Action onTimerTick, bool runOnce = false)
        {
            var cancellableTimer = new CancelableTimer() {OnTimerTick = onTimerTick};
            cancellableTimer.Start(interval, runOnce);
            return cancellableTimer;
        }
        
        /// <summary>
        /// Start is private, so each instance gets its timer only through a CreateAndStart
        /// overload.
        /// </summary>
        private void Start(double interval, bool runOnce = false)
        {
            source = new CancellationTokenSource();
            token = source.Token;
            TimerStart(interval, runOnce);
        }

        public virtual void Stop()
        {
            if (source == null)
            {
                return;
            }

            if (token.CanBeCanceled && !source.IsCancellationRequested)
            {
                TimerStop();
                source.Cancel();
            }
        }

        #endregion
        
        private void TimerStart(double interval, bool runOnce = false)
        {
            // With runOnce true, AutoReset is false and Elapsed fires a single time; otherwise it
            // repeats every interval.
            timer = new System.Timers.Timer(interval) {AutoReset = !runOnce};
            // The lambda reads OnTimerTick at each tick, so assigning the property later changes
            // the callback that runs.
            timer.Elapsed += (sender, args) => OnTimerTick();
            timer.Start();
        }
        
        private void TimerStop()
        {
            timer?.Stop();
            timer?.Dispose();
            timer = null;
        }
    }
}
