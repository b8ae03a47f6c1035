namespace ZalriRex.Recording.Config
{
    /// <summary>
    /// Transfer media types.
    /// </summary>
    public enum TransferMediaTypes
    {
        /// <summary>
        /// Call center voice calls.
        /// </summary>
        VoiceCallCenter = 0,
        /// <summary>
        /// ScopeServer voice.
        /// </summary>
        VoiceScopeServer = 1,
        /// <summary>
        /// Call center chat.
        /// </summary>
        ChatCallCenter = 2
    }
}
