/*
 * Estimates how often Tick is called. Tick counts calls, and once more than a second has passed on
 * the stopwatch it turns the count into a rate, averaged with the previous window's rate. A
 * one-second timer sets the rate to zero when a whole period passes without a Tick. The setter
 * raises OnEventsPerSecondChanged only when the value actually changes, on whichever thread set
 * it.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace ElvoTra.Base
{
    public class EventsPerSecondMeasurement : IDisposable
    {
        private Stopwatch watch = new Stopwatch();
        /// <summary>
        /// Shared between Tick and the timer callback, so it is read and written only under
        /// eventReceivedLock.
        /// </summary>
        private bool eventReceivedWhileLastSecond;
        private int receivedEventInLastSecond;
        private readonly Timer watchdogTimer;
        private double eventsPerSecond;
        private readonly object eventReceivedLock = new object();
        private double lastEPS;

        public EventsPerSecondMeasurement()
        {
            // First callback after one second and then every second, on a thread-pool thread.
            watchdogTimer = new Timer((_) => fpsMeasurementFunction(), null, 1000, 1000);
        }

        public double EventsPerSecond
        {
            get => eventsPerSecond;
            set
            {
                if (eventsPerSecond != value)
                {
                    eventsPerSecond = value;
                    OnEventsPerSecondChanged?.Invoke(this, eventsPerSecond);
                }

            }
        }


        public event EventHandler<double> OnEventsPerSecondChanged;

        private void fpsMeasurementFunction()
        {
            lock (eventReceivedLock)
            {
                if (!eventReceivedWhileLastSecond)
                {
                    EventsPerSecond = 0;
                    // Clearing lastEPS keeps the first rate after a pause from being averaged with
                    // the rate from before it.
                    lastEPS = 0;
                }

                eventReceivedWhileLastSecond = false;
            }
        }

        public void Tick()
        {
            lock (eventReceivedLock)
            {
                eventReceivedWhileLastSecond = true;
            }

            if (watch == null)
            {
                watch = new Stopwatch();
            }
            else if (watch.ElapsedMilliseconds > 1000 && receivedEventInLastSecond > 0)
            {
                watch.Stop();
                // Rate is count divided by elapsed seconds; 25 calls over 1250 ms give 20, and a
                // previous rate of 18 makes the reported value 19.
                var tempEPS = ((1.0f / ((float)watch.ElapsedMilliseconds / 1000.0f)) * (float)receivedEventInLastSecond);
                if (lastEPS != 0)
                    EventsPerSecond = (tempEPS + lastEPS) / 2;
                else
                    EventsPerSecond = tempEPS;

                lastEPS = tempEPS;
                watch.Reset();
                // Set to 1 because the current call already belongs to the new window.
                receivedEventInLastSecond = 1;
            }
            else
                receivedEventInLastSecond++;

            watch.Start();
        }

        public void Dispose() => watchdogTimer.Dispose();
    }
}
