/*
 * Tracks elapsed time across increasing timestamps and reports it in steps rounded to a fixed
 * span, one second unless set otherwise. Each Add moves the current point forward, grows the exact
 * running total and returns how much the rounded total grew. The returned steps therefore sum to
 * the rounded total, and rounding error never builds up.
 */
using System;

namespace ZalriRex.Statistics
{
    [Serializable]
    public class Duration
    {
        private DateTime m_StartTime;
        private DateTime m_CurrentDateTime;
        private TimeSpan m_TotalDuration;
        private TimeSpan m_RealTotalDuration;
        private TimeSpan m_RoundingTimeSpan = new TimeSpan(0, 0, 1);

        public Duration(DateTime startTime)
        {
            // Both constructors seed the current point with this fixed reference and then Add the
            // start time, so the totals include the span from that reference to the start.
            m_StartTime = new DateTime(2000, 1, 1);
            m_CurrentDateTime = new DateTime(2000, 1, 1);
            this.Add(startTime);
        }
        public Duration(DateTime startTime, TimeSpan rouding)
        {
            m_StartTime = new DateTime(2000, 1, 1);
            m_CurrentDateTime = new DateTime(2000, 1, 1);
            // This is set before the first Add so that the initial total is already rounded to
            // this span.
            m_RoundingTimeSpan = rouding;
            TimeSpan difference = this.Add(startTime);

        }

        public TimeSpan RoundingTimeSpan
        {
            get { return m_RoundingTimeSpan; }
            set { m_RoundingTimeSpan = value; }
        }

        public DateTime StartTime
        {
            get { return m_StartTime; }
            set { m_StartTime = value; }
        }

        public DateTime CurrentDateTime
        {
            get { return m_CurrentDateTime; }
            set { m_CurrentDateTime = value; }
        }
        public TimeSpan TotalDuration
        {
            get { return m_TotalDuration; }
            set { m_TotalDuration = value; }
        }
        public TimeSpan RealTotalDuration
        {
            get { return m_RealTotalDuration; }
            set { m_RealTotalDuration = value; }
        }

        /// <summary>
        /// Round time to nearest rounding time span
        /// </summary>
        /// <param name="datetime">coming date time</param>
        /// <returns>difference between current added datetime and coming datetime</returns>
        public TimeSpan Add(DateTime datetime)
        {
            // An earlier timestamp changes nothing, and zero is returned.
            if (datetime < m_CurrentDateTime)
            {
                return new TimeSpan();
            }
            TimeSpan dirrerence = datetime.Subtract(m_CurrentDateTime);
            m_RealTotalDuration = m_RealTotalDuration + dirrerence;
            m_CurrentDateTime = datetime;
            if (m_RealTotalDuration > m_TotalDuration)
            {
                // Rounds the exact total half up to a multiple of the span. With a 1000 ms span,
                // 2600 ms gives (2600+500)/1000 = 3, so 3000 ms, and if the rounded total was 2000
                // ms then 1000 ms is returned.
                TimeSpan roundedDifference = TimeSpan.FromMilliseconds(((long)((m_RealTotalDuration.TotalMilliseconds + (m_RoundingTimeSpan.TotalMilliseconds / 2)) / m_RoundingTimeSpan.TotalMilliseconds)) * (long)m_RoundingTimeSpan.TotalMilliseconds);
                TimeSpan extraDifference = roundedDifference.Subtract(m_TotalDuration);
                m_TotalDuration = roundedDifference;
                return extraDifference;
            }
            // Reached when an earlier rounding ran ahead, such as an exact 2900 ms against a
            // rounded 3000 ms; that time is already counted.
            return new TimeSpan();
        }
    }
}
