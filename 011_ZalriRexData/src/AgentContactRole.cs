/*
 * Numbers an agent's role on a contact; each alias below Preview shares its named role's value, so
 * comparisons cannot tell them apart.
 */
namespace ZalriRex.Data
{
    public enum AgentContactRole
    {
        Undefined = 0,
        Control = 1,
        Consult = 2,
        Monitoring = 3,
        Transfer = 4,
        Preview = 5,

        // The other spellings the state machines (038) use.
        None = Undefined,
        FirstAgent = Control,
        SecondAgent = Consult,
        MONITORING = Monitoring,
        MonitorOnly = Monitoring,
    }

}
