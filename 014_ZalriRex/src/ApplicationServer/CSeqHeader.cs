/*
 * Holds a sequence number and a method name, read from text shaped like "102 INVITE" or taken from
 * a method enum, and writes them back as number, one space, verb. Parse failures are logged
 * through SipHeaders.Monitoring, and the fields keep whatever they held when the failure occurred.
 */
using System;

namespace ZalriRex.ApplicationServer
{
    public class CSeqHeader
    {
        public static string HeaderName = "CSeq";

        string m_VerbValue;
        int    m_SequenceValue;
        
        public CSeqHeader()
        {
            m_VerbValue     = String.Empty;
            m_SequenceValue = 0;
        }
       
        public CSeqHeader(int sequence, SipRequest.Method method)
        {
            //
            // Send method enum to string
            //
            m_VerbValue     = method.ToString();
            m_SequenceValue = sequence;
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one does not initialise the fields first. If
        /// parsing fails, the verb stays null and the sequence stays 0. For "102" alone, the
        /// sequence becomes 102 and the verb stays null.
        /// </summary>
        public CSeqHeader(IHttpHeader header)
        {
            try
            {
                string value = header.Value;
                m_SequenceValue = Int32.Parse(value.Split(' ')[0]);
                m_VerbValue = value.Split(' ')[1];
            }
            catch (Exception e)
            {
                SipHeaders.Monitoring.Log(e);
            }
        }

        public CSeqHeader(string rawString)
        {
            try
            {
                m_SequenceValue = Int32.Parse(rawString.Split(' ')[0]);
                m_VerbValue = rawString.Split(' ')[1];
            }
            catch (Exception e)
            {
                SipHeaders.Monitoring.Log(e);
            }
        }

        public int Sequence
        {
            get { return m_SequenceValue; }
            set { m_SequenceValue = value; }
        }

        public string Verb
        {
            get { return m_VerbValue; }
            set { m_VerbValue = value; }
        }

        /// <summary>
        /// Changes this instance in place and returns the number after the increment, so 5 becomes
        /// 6 and 6 is returned.
        /// </summary>
        public int Increment()
        {
            m_SequenceValue++;
            return m_SequenceValue;
        }

        /// <summary>
        /// A null verb concatenates as empty, so a header with sequence 5 and no verb gives "5 ".
        /// </summary>
        public override string ToString()
        {
            return m_SequenceValue + " " + m_VerbValue;
        }
    }
}
