namespace ZalriRex
{
    /// <summary>
    /// The kind of object a supervisor selects (ClientApp's SupervisionSelect, parsed from its name) and
    /// for which extension functions offer supervision actions (IExtensionFunction3.PopulateSupActions).
    /// </summary>
    public enum SupervisionCategory
    {
        None = 0,
        Root,
        Agent,
        Campaign,
        Outbound,
    }
}
