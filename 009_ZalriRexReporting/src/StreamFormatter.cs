namespace ZalriRex.Tools.Remoting
{
    /// <summary>
    /// The stream formatter the event import keeps (EventImport.m_Formatter); nothing of it is called.
    /// </summary>
    internal class StreamFormatter
    {
    }
}
