using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Diagnostics;
using ZDK_NET;
using System.ComponentModel;

namespace Belnolia.Client.Softphone
{
    /// <summary>
    /// Collects network quality feedback statistics
    /// </summary>
    public class ZdkNetworkQualityFeedback : INetworkQualityFeedback, INotifyPropertyChanged
    {
        #region private api
        /// <summary>
        /// Fixed for the object's lifetime, since Reset does not renew it. Format "N" gives 32 hex
        /// digits with no hyphens.
        /// </summary>
        private string m_SessionId = Guid.NewGuid().ToString("N");
        private int m_Samples = 0;
        private NetworkQualityLevel m_QualityLevel = NetworkQualityLevel.Unknown;
        // we want to be able to avarage the samples so we need to collect them somewhere
        private Int64 m_TotalInputBitRate = 0;
        /// <summary>
        /// The totals are 64-bit so that summing many int samples cannot overflow before the
        /// division. The quotient is cast back to int.
        /// </summary>
        private Int64 m_TotalOutputBitRate = 0;
        private Int64 m_TotalJitter = 0;
        private Int64 m_TotalLoss = 0;
        private int m_MaxJitter = 0;
        private int m_MaxLoss = 0;
        private bool m_Intermediate = false;
        #endregion

        #region public api
        /// <summary>
        /// A value that indicates whether network quality has been good or bad or unknown over a period of time
        /// </summary>
        public NetworkQualityLevel QualityLevel
        {
            get
            {
                return m_QualityLevel;
            }
            // Setting the level here raises no PropertyChanged. UpdateQualityLevel is the path
            // that notifies bindings.
            internal set
            {
                m_QualityLevel = value;
            }
        }

        /// <summary>
        /// The average input bit rate over a period of time
        /// </summary>
        public int AvgInputBitRate
        {
            get
            {
                // With no samples, either at start or after Reset, this reports 0 instead of
                // dividing by zero. Integer division truncates, so jitter samples 10, 20 and 31
                // total 61 and average 20.
                if (m_Samples > 0)
                    return (int)(m_TotalInputBitRate / m_Samples);
                return 0;
            }
        }
        /// <summary>
        /// The average output bit rate over a period of time
        /// </summary>
        public int AvgOutputBitRate
        {
            get
            {
                if (m_Samples > 0)
                    return (int)(m_TotalOutputBitRate / m_Samples);
                return 0;
            }
        }
        /// <summary>
        /// The average jitter based on the provided values over a period of time 
        /// </summary>
        public int AvgJitter
        {
            get
            {
                if (m_Samples > 0)
                    return (int)(m_TotalJitter / m_Samples);
                return 0;
            }
        }
        /// <summary>
        /// The average packet loss based on the provided values
        /// </summary>
        public int AvgLoss
        {
            get
            {
                if (m_Samples > 0)
                    return (int)(m_TotalLoss / m_Samples);
                return 0;
            }
        }
        /// <summary>
        /// The maximum jitter rate in milliseconds
        /// </summary>
        public int MaxJitter
        {
            get
            {
                return m_MaxJitter;
            }
        }
        /// <summary>
        /// The maximum packet loss
        /// </summary>
        public int MaxLoss
        {
            get
            {
                return m_MaxLoss;
            }
        }
        /// <summary>
        /// Gets a flag indicating whether the network quality is preliminary and it is follwoed by another result
        /// </summary>
        public bool Intermediate
        {
            get
            {
                return m_Intermediate;
            }
            // Raises no PropertyChanged, so bound views do not see changes made here.
            set
            {
                m_Intermediate = value;
            }
        }
        /// <summary>
        /// Session unique identifier
        /// </summary>
        public string SessionId
        {
            get
            {
                return m_SessionId;
            }
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void FirePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Internal api
        /// <summary>
        /// Clears the totals, the sample count and the peaks, but leaves QualityLevel, Intermediate
        /// and SessionId as they are. No notification fires, so views show the old figures until
        /// the next UpdateQualityLevel.
        /// </summary>
        internal void Reset()
        {
            m_Samples = 0;
            m_TotalInputBitRate = 0;
            m_TotalOutputBitRate = 0;
            m_TotalJitter = 0;
            m_TotalLoss = 0;
            m_MaxJitter = 0;
            m_MaxLoss = 0;
        }
        /// <summary>
        /// Adds one sample without notifying. Averages and peaks reach bound views only when
        /// UpdateQualityLevel runs.
        /// </summary>
        internal void UpdateDetails(int inputBitRate, int outputBitRate, int jitter, int loss)
        {
            try
            {
                m_Samples++;
                m_TotalInputBitRate += inputBitRate;
                m_TotalOutputBitRate += outputBitRate;
                m_TotalJitter += jitter;
                m_TotalLoss += loss;
                // Peaks start at 0 and only rise until Reset, so a negative input never becomes
                // the peak.
                if (jitter > m_MaxJitter)
                    m_MaxJitter = jitter;
                if (loss > m_MaxLoss)
                    m_MaxLoss = loss;
            }
            catch(Exception ex)
            {
                Trace.WriteLine(ex.ToString(), "ZdkControl");
            }
        }
        internal void UpdateQualityLevel(NetworkQualityLevel qualityLevel)
        {
            try
            {
                m_QualityLevel = qualityLevel;
                // UpdateDetails changes the totals without notifying, so every Avg and Max
                // property is announced here together with the level. A handler that throws stops
                // the remaining notifications, and the exception is only traced.
                FirePropertyChanged("QualityLevel");
                FirePropertyChanged("AvgInputBitRate");
                FirePropertyChanged("AvgOutputBitRate");
                FirePropertyChanged("AvgJitter");
                FirePropertyChanged("AvgLoss");
                FirePropertyChanged("MaxJitter");
                FirePropertyChanged("MaxLoss");
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString(), "ZdkControl");
            }
        }
        #endregion
    }
}
