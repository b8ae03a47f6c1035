/*
 * Holds one campaign's supervision record: identity strings, inbound and outbound string lists, an
 * alert level, ten custom integers, and a peak for each of those integers. The identity and list
 * setters raise the Update flag, while the numeric setters only push their paired peak upward.
 * Each Peak property is read-and-reset: it returns the highest value written since its previous
 * read and then drops back to the current value. The order in which a reader fetches current and
 * peak values therefore changes what it sees.
 */
using System;
using System.Collections.Generic;
using ZalriRex.Supervision;

namespace ZalriRex.Statistics
{
    /// <summary>
    /// The class carries a dispatcher attribute with a key name and prefix, and most members carry
    /// DispatcherSerializableField; Production carries none.
    /// </summary>
    [Serializable]
    [DispatcherSerializable(KeyName = "@@Parameters", Prefix = "Parameters")]
    public class CampaignDescription : SupervisionBaseClass
    {
        /// <summary>
        /// Identity strings start as null, so the first non-null assignment counts as a change and
        /// raises Update.
        /// </summary>
        private string _Id = null;
        private string _Description = null;
        private string _Group = null;
        /// <summary>
        /// Both lists start empty, so InboundCount and OutboundCount read 0 on a fresh instance
        /// instead of throwing.
        /// </summary>
        private List<string> _Inbound = new List<string>();
        private List<string> _Outbound = new List<string>();
        /// <summary>
        /// Created eagerly, so Production is non-null unless a caller assigns null through its
        /// setter.
        /// </summary>
        private Production _Production = new Production();
        /// <summary>
        /// Current values start at 0, and each has a matching m_Peak field below that its setter
        /// keeps at least as high.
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
        private string m_SupGroupKey = "";
        /// <summary>
        /// Peaks also start at 0, so if only negative values are written the peak stays 0 until the
        /// first read of the Peak property copies the negative current value into it.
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

        public CampaignDescription()
        {
        }

        /// <summary>
        /// Plain accessor with no change tracking: replacing the Production object does not raise
        /// Update.
        /// </summary>
        public Production Production
        {
            get { return _Production; }
            set { _Production = value; }
        }

        /// <summary>
        /// String != compares contents, so assigning an equal string leaves Update alone, while a
        /// different value, or null to or from text, sets it; the setter only ever sets the flag to
        /// true, never clears it.
        /// </summary>
        [DispatcherSerializableField]
        public String Id
        {
            get { return _Id; }
            set { if (_Id != value) { Update = true; } _Id = value; }
        }

        [DispatcherSerializableField]
        public String Description
        {
            get { return _Description; }
            set { if (_Description != value) { Update = true; } _Description = value; }
        }

        [DispatcherSerializableField]
        public String Group
        {
            get { return _Group; }
            set { if (_Group != value) { Update = true; } _Group = value; }
        }

        /// <summary>
        /// Assigning a list raises Update every time, even when the same instance is assigned
        /// again, while in-place edits made through the getter, such as Add or Remove, do not touch
        /// Update.
        /// </summary>
        [DispatcherSerializableField]
        public List<string> Inbound
        {
            get { return _Inbound; }
            set { Update = true; _Inbound = value; }
        }

        /// <summary>
        /// Computed from the list on each read with no backing field; if Inbound was set to null,
        /// this getter throws NullReferenceException.
        /// </summary>
        [DispatcherSerializableField]
        public int InboundCount { get { return _Inbound.Count; } }

        [DispatcherSerializableField]
        public List<string> Outbound
        {
            get { return _Outbound; }
            set { Update = true; _Outbound = value; }
        }

        [DispatcherSerializableField]
        public int OutboundCount { get { return _Outbound.Count; } }

        /// <summary>
        /// Unlike the identity setters, this one does not raise Update; it stores the value and
        /// lifts m_PeakAlertLevel when the new value is higher, so writes of 3, 7, 2 leave
        /// AlertLevel at 2 and the peak at 7.
        /// </summary>
        [DispatcherSerializableField]
        public int AlertLevel
        {
            get { return m_AlertLevel; }
            set
            {
                m_AlertLevel = value;
                if (m_PeakAlertLevel < value) { m_PeakAlertLevel = value; }
            }
        }
        /// <summary>
        /// NumericCustom1 through NumericCustom10 all follow AlertLevel's pattern: store the value,
        /// raise the paired peak if exceeded, and leave Update untouched.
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
            get { return m_NumericCustom3; }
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
        /// Backed by m_SupGroupKey, which starts non-null, unlike the identity strings; a changed
        /// value raises Update the same way.
        /// </summary>
        [DispatcherSerializableField]
        public string SupGroup
        {
            get { return m_SupGroupKey; }
            set
            {
                if (m_SupGroupKey != value) { Update = true; }
                m_SupGroupKey = value;
            }
        }

        /// <summary>
        /// Read-and-reset: the getter returns the stored peak and then sets it to the current
        /// AlertLevel, so after writes 3, 7, 2 the first read gives 7 and a second read with no
        /// writes between gives 2. Any read, including one from logging or a debugger, consumes the
        /// peak.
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
        /// Same read-and-reset rule as PeakAlertLevel, paired with NumericCustom1; each of the ten
        /// peaks resets on its own, so reading one leaves the others intact.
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
        /// current value even when nothing new is written.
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
    }
}
