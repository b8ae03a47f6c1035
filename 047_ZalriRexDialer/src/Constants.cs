namespace ZalriRex.Dialer
{
    public static class Constants
    {
        /// <summary>Separates the skills of an activity from those of a contact.</summary>
        public const string Vertical = "|";
    }
}
