using System;
using System.Timers;

namespace ZalriRex.Tools.Diagnostics {
    /// <summary>
    /// Polls the power status on a timer and hands each new SystemPowerStatus to every subscriber
    /// of ProvideFeedback. Polling starts only once Enabled is set.
    /// </summary>
    public class PowerStatusMonitoring {
        public delegate void PowerStatusFeedback(SystemPowerStatus Status);
        public static event PowerStatusFeedback ProvideFeedback;

        protected static System.Timers.Timer m_Timer;

        static PowerStatusMonitoring() {
            m_Timer = new System.Timers.Timer();
            m_Timer.Enabled = false;
            m_Timer.AutoReset = true;
            // Default poll every 10 seconds, which can be changed through Interval.
            m_Timer.Interval = 10000;
            m_Timer.Elapsed += new ElapsedEventHandler(TimerElapsed);
        }

        /// <summary>
        /// The lock on m_Timer keeps timer callbacks apart from each other and from the immediate
        /// feedback in the Enabled setter, so subscribers never run concurrently.
        /// </summary>
        protected static void TimerElapsed(Object Sender, ElapsedEventArgs Args) {
            // This one is not critical enough to warrant not polling the device,
            // so if something goes wrong here, it is simply ignored.
            try {
                lock (m_Timer) {
                    if (ProvideFeedback != null)
                        ProvideFeedback(new SystemPowerStatus());
                }
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Changes the enabled state of the monitoring timer.
        /// </summary>
        /// <remarks>
        /// When the Enabled state changes from False to True, an initial feedback
        /// is provided immediately, because the internal timer has not yet elapsed.
        /// </remarks>
        public static bool Enabled {
            get { return m_Timer.Enabled; }
            set {
                lock (m_Timer) {
                    // Setting the value it already has does nothing, so enabling twice does not
                    // give a second immediate feedback.
                    if (m_Timer.Enabled != value) {
                        if (value) {
                            m_Timer.Start();
                            try {
                                if (ProvideFeedback != null)
                                    ProvideFeedback(new SystemPowerStatus());
                            }
                            catch (Exception) {
                            }
                        }
                        else {
                            m_Timer.Stop();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Changes the monitoring polling interval.
        /// </summary>
        public static int Interval {
            // The timer keeps the interval as a double in milliseconds, and this getter casts it
            // to int. The setter accepts only positive values, and the timer throws on zero or a
            // negative.
            get { return (int)m_Timer.Interval; }
            set { m_Timer.Interval = value; }
        }
    }
}
