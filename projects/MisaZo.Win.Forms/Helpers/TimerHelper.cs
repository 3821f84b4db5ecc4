/*
 * Runs an action once on the UI message loop after a delay, using a Windows Forms Timer that
 * unhooks and disposes itself before the action runs.
 */
using System;
using System.Windows.Forms;

namespace MisaZo.Win.Forms.Helpers
{
    public static class TimerHelper
    {
        public static void DelayExecute(TimeSpan delay, Action action)
        {
            var timer = new Timer
            {
                Enabled = true,
                Interval = Math.Max(1, (int) delay.TotalMilliseconds)
            };
            EventHandler timer_Tick = null;
            timer.Tick += timer_Tick = (s, e) =>
            {
                // Tearing down first means an exception thrown by the action still leaves the
                // timer stopped and disposed.
                timer.Tick -= timer_Tick;
                timer.Enabled = false;
                timer.Dispose();
                action();
            };
        }
    }
}
