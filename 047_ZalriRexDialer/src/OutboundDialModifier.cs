namespace ZalriRex.Dialer
{
    /// <summary>
    /// Dialing-mode overrides a rule gives a callback (the DialingModeOverride of a contact, a
    /// DialingMode value).
    /// </summary>
    public static class OutboundDialModifier
    {
        /// <summary>Dialed for its agent as a preview (manual) call.</summary>
        public const int UseManual = (int)ZalriRex.Admin.DialingMode.Preview;
    }
}
