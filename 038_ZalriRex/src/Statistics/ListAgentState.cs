/*
 * Records an agent's state changes as closed history entries and merges or drops changes that
 * follow a state lasting one second or less. The first call only opens a current state and starts
 * the timeline. Later calls ignore the change, rewrite the current state, or close it with a
 * rounded duration and return true.
 */
using System;
using System.Xml.Serialization;
using ZalriRex.Data;

namespace ZalriRex.Statistics
{
    [Serializable]
    public class ListAgentState : ListItems<AgentStates>
    {

        #region ListItems
        private TimeSpan m_MinDuration = new TimeSpan(0, 0, 1);

        public ListAgentState()
        {
        }
        public override bool ValueChange(AgentStates newValue, DateTime changeTime, TimeSpan timeZone, string data)
        {
            if (m_Current == null)
            {
                m_Current = new ItemDescription<AgentStates>(newValue, changeTime, new System.TimeSpan(), timeZone, data);
                TimeLineDuration = new Duration(changeTime);
                return false;
            }
            // A repeated ReadyForRouteOrBreak counts as new only when its data text differs; any
            // other repeated state is ignored whatever its data.
            if (newValue == AgentStates.ReadyForRouteOrBreak)
            {
                if (m_Current.Value.Equals(newValue))
                {
                    if (data == m_Current.Data)
                    {
                        return false;
                    }
                }
            }
            else
            {
                if (m_Current.Value.Equals(newValue))
                {
                    return false;
                }
            }
            if (m_Current.Value.Equals(newValue) && newValue != AgentStates.ReadyForRouteOrBreak)
            {
                if (data == m_Current.Data)
                {
                    return false;
                }
            }
            // A state lasting one second or less, other than the two call login and logout states,
            // never becomes its own entry, and the method returns false without touching History.
            if (m_Current.Value != AgentStates.InCallLogin && m_Current.Value != AgentStates.InCallLogout
                && (changeTime - m_Current.StartTime) <= m_MinDuration)
            {
                switch (newValue)
                {
                    case AgentStates.InCallLogin:
                    case AgentStates.InRoute:
                    case AgentStates.InCallLogout:
                        // These states start fresh at changeTime. The timeline moves past the
                        // short state's time, but that time is credited to no entry.
                        m_Current = new ItemDescription<AgentStates>(newValue, changeTime, new System.TimeSpan(), timeZone, data);
                        TimeLineDuration.Add(changeTime);
                        return false;
                    default:
                        // Other states replace the short one but keep its start time, so the next
                        // short-duration check measures from it. The timeline is not advanced, so
                        // the short state's time goes to the next closed entry.
                        m_Current = new ItemDescription<AgentStates>(newValue, m_Current.StartTime, new System.TimeSpan(), timeZone, data);
                        return false;
                }
            }
            m_Previous = m_Current;
            m_Current = new ItemDescription<AgentStates>(newValue, changeTime, new System.TimeSpan(), timeZone, data);
            // The duration is the rounded time added since the timeline's last accepted point, not
            // changeTime minus StartTime.
            m_Previous.Duration = TimeLineDuration.Add(changeTime);
            History.Add(m_Previous);
            return true;
        }
        #endregion
    }
}
