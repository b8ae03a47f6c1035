namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Handles a channel's traffic line by line instead of as messages (channels.config
    /// channel/@lineprocessortype; the type is created with the ClientChannel as argument). Each
    /// line arrives without its line break.
    /// </summary>
    public interface ILineProcessor
    {
        void ProcessLine(string line);
    }
}
