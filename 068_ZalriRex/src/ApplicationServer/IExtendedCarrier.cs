namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// During creation of a carrier, it can be 'extended' by additional interfaces.
    /// As this interface is generic, it is possible to create carrier specific extension.
    /// </summary>
    public interface IExtendedCarrier<T>
    {
        /// <summary>
        /// The type parameter lets each carrier define its own settings type. The result is a
        /// settings string, which the detection methods below take back as their input.
        /// </summary>
        string AddCarrierSettings(T settings);
        /// <summary>
        /// Uses the carrier settings and the disconnect reason to decide whether an answering
        /// machine took the call.
        /// </summary>
        bool AnsweringMachineDetected(string settings, int disconnectReason);
        bool AnsweringMachineDetectionEnabled (string settings);
    }
}
