namespace ZalriRex
{
    /// <summary>
    /// What an address book entry leading to a closed activity does (Setting and AddressBookEntry
    /// ActivityClosedBehavior). Default (Unknown) takes the general setting's value; the agent
    /// application spells the two behaviours two ways, sharing their values.
    /// </summary>
    public enum AddressBookActivityClosedBehavior
    {
        Default = 0,
        Unknown = Default,
        Allow = 1,
        CreateNewAnyway = Allow,
        AllowWithSchedulingForContact = 2,
        UseFinalQualification = AllowWithSchedulingForContact,
    }
}
