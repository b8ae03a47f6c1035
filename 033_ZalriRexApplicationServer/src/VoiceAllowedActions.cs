using System;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// The voice commands an agent may give on a contact, published on the contact's item
    /// (@@VoiceAllowedActions, the int value) for the agent's desktop.
    /// </summary>
    [Flags]
    public enum VoiceAllowedActions
    {
        None = 0,
        Connection = 0x01,
        Hold = 0x02,
        Retrieve = 0x04,
        Transfer = 0x08,
        Consult = 0x10,
        Join = 0x20,
        DualTransfer = 0x40,
        Release = 0x80,
    }
}
