namespace ZalriRex.Dialer
{
    /// <summary>
    /// How a contact destination reaches the contact (ContactDestination.Role): directly (the
    /// preferred destination) or indirectly (a secondary one), or at the contact's optimal time.
    /// </summary>
    public enum ContactDestinationRole
    {
        None = 0,
        Undefined = None,
        Direct = 1,
        preferred = Direct,
        Indirect = 2,
        secondary = Indirect,
        optimalTime = 3,
    }
}
