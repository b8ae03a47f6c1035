namespace Belnolia.Client
{
    /// <summary>
    /// The agent commands the client sends to the client application, by name.
    /// </summary>
    public enum CommandCodes
    {
        VoiceNewCall,
        ExtendWrapup
    }
}
