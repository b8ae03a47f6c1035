using System;

namespace ZalriRex.Data
{
    [Flags]
	public enum ChatMessageFlags 
    {
        /// <summary>
        /// Bot and Assistant are separate bits and can be combined. None means neither bit is set.
        /// </summary>
        None = 0x00000000,
        Bot = 0x00000010,
        Assistant = 0x00000020,
        CrewChatMessage = 0x00000001,
        ToAgent = 0x00000002,
	}
}

namespace ZalriRex.Data
{
    /// <summary>
    /// Flags of a chat message (ChatMessage.Flags) that the supervisor reads: announcements and hidden
    /// agent notes are not counted as messages to or from the contact.
    /// </summary>
    [Flags]
    public enum MessageEventFlags
    {
        None = 0,
        Announcement = 0x00000004,
        AgentHiddenNote = 0x00000008,
    }
}
