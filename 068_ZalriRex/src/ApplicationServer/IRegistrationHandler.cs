namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// The registrar of a CTI core: its registrations by index or address of record, and an HTML
    /// table of them for tracing.
    /// </summary>
    public interface IRegistrationHandler
    {
        IRegistration this[int index] { get; }
        IRegistration this[string key] { get; }
        int Count { get; }
        string TraceInfo { get; }
    }

    /// <summary>
    /// One registered address of record and its bound contact addresses.
    /// </summary>
    public interface IRegistration
    {
        string AddressOfRecord { get; }
        string this[int index] { get; }
        int Count { get; }
    }
}
