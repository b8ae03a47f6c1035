namespace ZalriRex.Admin
{
    /// <summary>Format téléphonique neutre : phones exacts</summary>
    public class NeutralFormatEngine : INumberFormatEngine
    {
        /// <summary>singleton</summary>
        public static NeutralFormatEngine Engine { get { return m_Engine; } }
        #region INumberFormatEngine Members
        /// <summary>drapeau vrai : on peut convertir dans n'importe quel format</summary>
        public bool CanConvertTo(INumberFormatEngine format) { return true; }
        /// <summary>drapeau vrai : on peut convertir depuis n'importe quel format</summary>
        public bool CanConvertFrom(INumberFormatEngine format) { return true; }
        /// <summary>conversion default</summary>
        public string ConvertTo(string phone, INumberFormatEngine format) { return phone; }
        /// <summary>conversion default</summary>
        public string ConvertFrom(string phone, INumberFormatEngine format) { return phone; }
        /// <summary>universal/neutral</summary>
        public string Description { get { return "Neutral"; } }
        #endregion
        /// <summary>
        /// Single shared instance; the engine holds no state, so the converters elsewhere can
        /// compare against it by type and pass it as the pivot format.
        /// </summary>
        static private NeutralFormatEngine m_Engine = new NeutralFormatEngine();

    }
}
