/*
 * Records waiting actions as history entries, ignoring repeats and folding any action of one
 * second or less into the next. When that folding makes the current action equal the last closed
 * one, the further time is added to that entry instead of a new one.
 */
using System;
using System.Xml.Serialization;
using ZalriRex.Data;

namespace ZalriRex.Statistics
{
    [Serializable]
    public class ListAgentWaiting : ListItems<AgentWaitingAction>
    {
        #region ListItems
        private TimeSpan m_MinDuration = new TimeSpan(0, 0, 1);

        public ListAgentWaiting()
        {
        }
        public override bool ValueChange(AgentWaitingAction newValue, DateTime changeTime, TimeSpan timeZone, string data)
        {
            if (m_Current == null)
            {
                m_Current = new ItemDescription<AgentWaitingAction>(newValue, changeTime, new System.TimeSpan(), timeZone, data);
                TimeLineDuration = new Duration(changeTime);
                return false;
            }
            if (m_Current.Value.Equals(newValue))
            {
                return false;
            }
            if ((changeTime - m_Current.StartTime) <= m_MinDuration)
            {
                // The old start time is kept and the timeline is left untouched, so the replaced
                // action's time goes to whichever entry closes next.
                m_Current = new ItemDescription<AgentWaitingAction>(newValue, m_Current.StartTime, new System.TimeSpan(), timeZone, data);
                return false;
            }

            if (m_Previous != null)
            {
                if (m_Previous.Value == m_Current.Value)
                {
                    // For example, A is closed, then B lasts under a second and is replaced by A.
                    // When that A ends, its rounded time extends the earlier A and nothing new
                    // enters History.
                    m_Previous.Duration = m_Previous.Duration + TimeLineDuration.Add(changeTime);
                    m_Current = new ItemDescription<AgentWaitingAction>(newValue, changeTime, new System.TimeSpan(), timeZone, data);
                    return false;
                }
            }
            if (m_Previous != null)
            {
                // An entry is marked saveable only once it stops being the previous one, because
                // until then the branch above may still extend its Duration.
                m_Previous.SaveAllowed = true;
            }

            m_Previous = m_Current;
            m_Current = new ItemDescription<AgentWaitingAction>(newValue, changeTime, new System.TimeSpan(), timeZone, data);
            m_Previous.Duration = TimeLineDuration.Add(changeTime);
            History.Add(m_Previous);
            return true;
        }
        #endregion
    }
}
