using System;

namespace ZalriRex.Data
{
    //Int32
    [Flags]
    public enum AgentWaitingAction
    {
        /// <summary>
        /// Each channel uses its own bit. All combines Voice, Mail and Chat but leaves out
        /// NotWaiting.
        /// </summary>
        Undefined = 0,
        NotWaiting = 1,
        Voice = 2,
        Mail = 4,
        Chat = 8,
        All = Voice | Mail | Chat,
    }

}
