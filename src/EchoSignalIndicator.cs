/*
 * Runs a 10 ms timer whose ticks only advance a counter: start keeps the form and enables the
 * timer, and stop disables it.
 */
using System;
using System.Timers;

namespace GALTAVEX
{
    public class EchoSignalIndicator
    {
        private ETT985Form form;
        private System.Timers.Timer aTimer;
        private int nCount;

        public void start(ETT985Form form)
        {
            this.form = form;
            aTimer = new System.Timers.Timer();
            aTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            // Set the Interval to 10 milliseconds.
            aTimer.Interval = 1000 * 0.010;

            aTimer.Enabled = true;
        }
        public void stop()
        {
            aTimer.Enabled = false;
        }

        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            nCount++;
            if (nCount <= 20) return;

            // Counts up to 100 pass through and the 101st tick resets the counter to 0, so a cycle
            // lasts 101 ticks, about 1.01 s.
            if (nCount > 100) nCount = 0;
        }
    }
}
