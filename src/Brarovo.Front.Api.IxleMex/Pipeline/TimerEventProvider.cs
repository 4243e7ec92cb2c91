/*
 * Wraps System.Threading.Timer to call doWork repeatedly, at a period given in seconds and stored
 * in milliseconds. Start creates the timer only once, and ChangePeriod, Pause and Resume retime
 * it. Stop disposes the timer and clears it so a later Start can create a new one. The value
 * doWork returns is discarded.
 */
using System;
using System.Threading;

namespace Brarovo.Front.Api.IxleMex.Pipeline
{
    public class TimerEventProvider : IDisposable
    {
        private int period;

        private Timer timer;
        
        private readonly Func<int> doWork;

        /// <summary>
        /// Period in whole seconds; any period under 1000 ms reads as 0.
        /// </summary>
        public int CurrentPeriod => ToSeconds(period);

        public TimerEventProvider(int initialPeriodInSec, Func<int> doWork)
        {
            this.period = ToMilliseconds(initialPeriodInSec);
            this.doWork = doWork ?? throw new ArgumentNullException(nameof(doWork));
        }

        public void Start()
        {
            if (timer == null)
                timer = new Timer(TimeCallback, null, period, period);
        }

        public void ChangePeriod(int periodInSec)
        {
            this.period = ToMilliseconds(periodInSec);

            // Before Start only the stored period changes. After Start this also restarts a paused
            // timer, with the first call one full new period from now.
            this.timer?.Change(period, period);
        }

        public void Pause()
        {
            timer?.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void Resume()
        {
            // Uses the stored period, so a period set by ChangePeriod carries over.
            timer?.Change(period, period);
        }

        public void Stop()
        {
            Dispose();
            this.timer = null;
            Console.WriteLine("Timer stopped.");
        }

        public void Dispose()
        {
            timer?.Dispose();
        }

        private void TimeCallback(object state)
        {
            try
            {
                this.doWork.Invoke();
            }
            catch (Exception)
            {
                throw;
            }
        }

        private int ToMilliseconds(int seconds)
        {
            return seconds * 1000;
        }

        private int ToSeconds(int milliseconds)
        {
            if (milliseconds < 1000)
                return 0;

            return milliseconds / 1000;
        }
    }
}
