/*
 * Holds a team's live counters: seven agent and queue tallies, an alert level, and ten custom
 * integers, each alert and custom value paired with a peak. The tally setters and the AlertLevel
 * setter raise the Update flag only when the value changes, while the custom setters never raise
 * it and only push their peak upward. Peak properties are read-and-reset, returning the highest
 * value since their last read and then falling back to the current value. Clear zeroes the tallies
 * alone.
 */
using System;
using ZalriRex.Supervision;

namespace ZalriRex.Statistics
{
    /// <summary>
    /// Tagged with a key name and prefix different from those on the two description classes, which
    /// hold an instance of this class through RealTime.
    /// </summary>
    [Serializable]
    [DispatcherSerializable(KeyName = "@@RealTime", Prefix = "RealTime")]
    public class TeamRealTime : SupervisionBaseClass
    {
        /// <summary>
        /// Tally fields start at 0 and are set back to 0 by Clear.
        /// </summary>
        private int _AgentsLogon = 0;
        private int _AgentsInPause = 0;
        private int _AgentsInWaiting = 0;
        private int _AgentsOnline = 0;
        private int _AgentsInWrapup = 0;
        private int _WaitingInQueue = 0;
        private int _AgentInReady = 0;
        /// <summary>
        /// Alert and custom current values; unlike the tallies, Clear leaves these and all peaks
        /// untouched.
        /// </summary>
        private int m_AlertLevel = 0;
        private int m_NumericCustom1 = 0;
        private int m_NumericCustom2 = 0;
        private int m_NumericCustom3 = 0;
        private int m_NumericCustom4 = 0;
        private int m_NumericCustom5 = 0;
        private int m_NumericCustom6 = 0;
        private int m_NumericCustom7 = 0;
        private int m_NumericCustom8 = 0;
        private int m_NumericCustom9 = 0;
        private int m_NumericCustom10 = 0;
        /// <summary>
        /// Each peak holds the largest value written to its pair since the last read of the
        /// matching Peak property; starting at 0, it stays 0 while only negative values are
        /// written.
        /// </summary>
        private int m_PeakAlertLevel = 0;
        private int m_PeakNumericCustom1 = 0;
        private int m_PeakNumericCustom2 = 0;
        private int m_PeakNumericCustom3 = 0;
        private int m_PeakNumericCustom4 = 0;
        private int m_PeakNumericCustom5 = 0;
        private int m_PeakNumericCustom6 = 0;
        private int m_PeakNumericCustom7 = 0;
        private int m_PeakNumericCustom8 = 0;
        private int m_PeakNumericCustom9 = 0;
        private int m_PeakNumericCustom10 = 0;

        public TeamRealTime()
        {
        }

        /// <summary>
        /// Integer comparison means re-sending the same count leaves Update unchanged, so an
        /// unchanged tally does not mark the object dirty; the setter only sets Update to true,
        /// never clears it.
        /// </summary>
        [DispatcherSerializableField]
        public int AgentsLogon
        {
            get { return _AgentsLogon; }
            set { if (_AgentsLogon != value) { Update = true; } _AgentsLogon = value; }
        }

        [DispatcherSerializableField]
        public int AgentsInPause
        {
            get { return _AgentsInPause; }
            set { if (_AgentsInPause != value) { Update = true; } _AgentsInPause = value; }
        }

        [DispatcherSerializableField]
        public int AgentsInWaiting
        {
            get { return _AgentsInWaiting; }
            set { if (_AgentsInWaiting != value) { Update = true; } _AgentsInWaiting = value; }
        }

        [DispatcherSerializableField]
        public int AgentsOnline
        {
            get { return _AgentsOnline; }
            set { if (_AgentsOnline != value) { Update = true; } _AgentsOnline = value; }
        }

        [DispatcherSerializableField]
        public int AgentsInWrapup
        {
            get { return _AgentsInWrapup; }
            set { if (_AgentsInWrapup != value) { Update = true; } _AgentsInWrapup = value; }
        }

        [DispatcherSerializableField]
        public int WaitingInQueue
        {
            get { return _WaitingInQueue; }
            set { if (_WaitingInQueue != value) { Update = true; } _WaitingInQueue = value; }
        }

        [DispatcherSerializableField]
        public int AgentInReady
        {
            get { return _AgentInReady; }
            set { if (_AgentInReady != value) { Update = true; } _AgentInReady = value; }
        }

        #region Custom

        /// <summary>
        /// The only member in the Custom region that raises Update, and only on a changed value,
        /// besides lifting its peak. Example: from 0, writes 1, 4, 4, 2 raise Update on three of
        /// them and leave the peak at 4.
        /// </summary>
        [DispatcherSerializableField]
        public int AlertLevel
        {
            get { return m_AlertLevel ; }
            set
            {
                if (m_AlertLevel != value) { Update = true; }
                m_AlertLevel = value;
                if (m_PeakAlertLevel < value) { m_PeakAlertLevel = value; }
            }
        }

        /// <summary>
        /// NumericCustom1 through NumericCustom10 store the value and lift their peak but never
        /// raise Update, so a change limited to these values does not by itself set the flag.
        /// </summary>
        [DispatcherSerializableField]
        public int NumericCustom1
        {
            get { return m_NumericCustom1; }
            set
            {
                m_NumericCustom1 = value;
                if (m_PeakNumericCustom1 < value) { m_PeakNumericCustom1 = value; }
            }
        }
        [DispatcherSerializableField]
        public int NumericCustom2
        {
            get { return m_NumericCustom2; }
            set
            {
                m_NumericCustom2 = value;
                if (m_PeakNumericCustom2 < value) { m_PeakNumericCustom2 = value; }
            }
        }
        [DispatcherSerializableField]
        public int NumericCustom3
        {
            get { return m_NumericCustom3 ; }
            set
            {
                m_NumericCustom3 = value;
                if (m_PeakNumericCustom3 < value) { m_PeakNumericCustom3 = value; }
            }
        }
        [DispatcherSerializableField]
        public int NumericCustom4
        {
            get { return m_NumericCustom4; }
            set
            {
                m_NumericCustom4 = value;
                if (m_PeakNumericCustom4 < value) { m_PeakNumericCustom4 = value; }
            }
        }
        [DispatcherSerializableField]
        public int NumericCustom5
        {
            get { return m_NumericCustom5; }
            set
            {
                m_NumericCustom5 = value;
                if (m_PeakNumericCustom5 < value) { m_PeakNumericCustom5 = value; }
            }
        }
        [DispatcherSerializableField]
        public int NumericCustom6
        {
            get { return m_NumericCustom6; }
            set
            {
                m_NumericCustom6 = value;
                if (m_PeakNumericCustom6 < value) { m_PeakNumericCustom6 = value; }
            }
        }
        [DispatcherSerializableField]
        public int NumericCustom7
        {
            get { return m_NumericCustom7; }
            set
            {
                m_NumericCustom7 = value;
                if (m_PeakNumericCustom7 < value) { m_PeakNumericCustom7 = value; }
            }
        }
        [DispatcherSerializableField]
        public int NumericCustom8
        {
            get { return m_NumericCustom8; }
            set
            {
                m_NumericCustom8 = value;
                if (m_PeakNumericCustom8 < value) { m_PeakNumericCustom8 = value; }
            }
        }
        [DispatcherSerializableField]
        public int NumericCustom9
        {
            get { return m_NumericCustom9; }
            set
            {
                m_NumericCustom9 = value;
                if (m_PeakNumericCustom9 < value) { m_PeakNumericCustom9 = value; }
            }
        }
        [DispatcherSerializableField]
        public int NumericCustom10
        {
            get { return m_NumericCustom10; }
            set
            {
                m_NumericCustom10 = value;
                if (m_PeakNumericCustom10 < value) { m_PeakNumericCustom10 = value; }
            }
        }

        /// <summary>
        /// Read-and-reset: returns m_PeakAlertLevel and then sets it to the current AlertLevel, so
        /// after writes 1, 4, 2 the first read gives 4 and the next gives 2. Reading does not raise
        /// Update, and any read, such as from logging or a debugger, consumes the peak.
        /// </summary>
        [DispatcherSerializableField(PeakValue = true)]
        public int PeakAlertLevel
        {
            get
            {
                int value = m_PeakAlertLevel;
                m_PeakAlertLevel = m_AlertLevel;
                return value;
            }
        }

        /// <summary>
        /// Same read-and-reset rule for NumericCustom1; each peak is independent, so reading one
        /// leaves the others intact.
        /// </summary>
        [DispatcherSerializableField(PeakValue = true)]
        public int PeakNumericCustom1
        {
            get
            {
                int value = m_PeakNumericCustom1;
                m_PeakNumericCustom1 = m_NumericCustom1;
                return value;
            }
        }

        [DispatcherSerializableField(PeakValue = true)]
        public int PeakNumericCustom2
        {
            get
            {
                int value = m_PeakNumericCustom2;
                m_PeakNumericCustom2 = m_NumericCustom2;
                return value;
            }
        }

        [DispatcherSerializableField(PeakValue = true)]
        public int PeakNumericCustom3
        {
            get
            {
                int value = m_PeakNumericCustom3;
                m_PeakNumericCustom3 = m_NumericCustom3;
                return value;
            }
        }

        [DispatcherSerializableField(PeakValue = true)]
        public int PeakNumericCustom4
        {
            get
            {
                int value = m_PeakNumericCustom4;
                m_PeakNumericCustom4 = m_NumericCustom4;
                return value;
            }
        }

        [DispatcherSerializableField(PeakValue = true)]
        public int PeakNumericCustom5
        {
            get
            {
                int value = m_PeakNumericCustom5;
                m_PeakNumericCustom5 = m_NumericCustom5;
                return value;
            }
        }

        [DispatcherSerializableField(PeakValue = true)]
        public int PeakNumericCustom6
        {
            get
            {
                int value = m_PeakNumericCustom6;
                m_PeakNumericCustom6 = m_NumericCustom6;
                return value;
            }
        }

        [DispatcherSerializableField(PeakValue = true)]
        public int PeakNumericCustom7
        {
            get
            {
                int value = m_PeakNumericCustom7;
                m_PeakNumericCustom7 = m_NumericCustom7;
                return value;
            }
        }

        [DispatcherSerializableField(PeakValue = true)]
        public int PeakNumericCustom8
        {
            get
            {
                int value = m_PeakNumericCustom8;
                m_PeakNumericCustom8 = m_NumericCustom8;
                return value;
            }
        }

        [DispatcherSerializableField(PeakValue = true)]
        public int PeakNumericCustom9
        {
            get
            {
                int value = m_PeakNumericCustom9;
                m_PeakNumericCustom9 = m_NumericCustom9;
                return value;
            }
        }

        /// <summary>
        /// After this read the peak equals NumericCustom10, so a later read reports at least the
        /// current value even if nothing is written in between.
        /// </summary>
        [DispatcherSerializableField(PeakValue = true)]
        public int PeakNumericCustom10
        {
            get
            {
                int value = m_PeakNumericCustom10;
                m_PeakNumericCustom10 = m_NumericCustom10;
                return value;
            }
        }

        #endregion

        /// <summary>
        /// Writes the seven tally fields directly instead of through their setters, so clearing
        /// does not raise Update even when the counts were non-zero. AlertLevel, the custom values
        /// and every peak keep their values.
        /// </summary>
        public void Clear()
        {
            _AgentsLogon = 0;
            _AgentsInPause = 0;
            _AgentsInWaiting = 0;
            _AgentsOnline = 0;
            _AgentsInWrapup = 0;
            _WaitingInQueue = 0;
            _AgentInReady = 0;
        }
    }
}
