using System;
using System.Collections.Generic;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// A supervisor waiting (DTMF "wait next") to listen to the next conversation: the user data to put
    /// on the conversation it will be connected to, and since when it waits.
    /// </summary>
    internal class AgentMonitoringHelper
    {
        public SortedList<ConversationExtraData, object> UserData;
        public DateTime Since = DateTime.UtcNow;

        public AgentMonitoringHelper(SortedList<ConversationExtraData, object> userData)
        {
            UserData = userData;
        }
    }
}
