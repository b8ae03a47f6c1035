namespace ZalriRex.Dialer
{
    /// <summary>
    /// What a contact destination is (ContactDestination.Type): an address kind (home, work) or,
    /// in the dialer's older spelling, a medium kind (phone, e-mail, IP address).
    /// </summary>
    public enum ContactDestinationType
    {
        None = 0,
        Undefined = None,
        Home = 1,
        Work = 2,
        phone = 3,
        email = 4,
        ipAddress = 5,
    }
}
