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
        Login = 16,
        WaitingQueue = 32,
        WaitingApp = 64,

        // The other spellings the state machines (038) use: AUTREMEDIA (other media) is the agent
        // waiting on none of voice, mail and chat.
        NONE = Undefined,
        AUTREMEDIA = NotWaiting,
        VOICE = Voice,
        WaitingVoice = Voice,
        EMAIL = Mail,
        WaitingEMail = Mail,
        SOCIALNETWORK = Chat,
        WaitingChat = Chat,
    }

}
