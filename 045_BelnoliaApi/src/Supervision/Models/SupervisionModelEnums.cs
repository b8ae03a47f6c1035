using System;
using System.ComponentModel;

namespace Belnolia.Api.Supervision.Models
{
    /// <summary>
    /// Agent status by index (AgentRealTime.StatusIndex, converted by the wallboard feed with
    /// Enum.ToObject). The values are those of the reporting agent states (ZalriRex.Data.AgentStates);
    /// NotLogged, NotReady, WrapUp and Limbo are the states the feed leaves out of its user states.
    /// </summary>
    [Description("Agent states")]
    public enum AgentState
    {
        Limbo = 0,
        NotLogged = 1,
        Login = 2,
        NotReady = 3,
        Ready = 4,
        Online = 5,
        WrapUp = 6,
        Logout = 7,
        Supervision = 8,
        Preview = 9,
        WaitingForVoice = 10,
        QualityControl = 11,
        Administration = 12,
        Reporting = 13,
        Alerting = 14,
    }

    /// <summary>
    /// Media types by value (Inbound/Outbound MediaTypeId); the values of the admin media types.
    /// </summary>
    [Description("Media types")]
    public enum MediaType
    {
        None = 0,
        Voice = 1,
        Chat = 2,
        Mail = 4,
        Custom1 = 8,
        Custom2 = 16,
    }

    /// <summary>
    /// Dialing modes by value (Outbound.Mode); the feed adds NONE itself for 0.
    /// </summary>
    [Description("Outbound dialing modes")]
    public enum DialingMode
    {
        CallbacksOnly = 1,
        Preview = 2,
        Progressive = 3,
        Power = 4,
        Predictive = 5,
        Fixed = 6,
        RestrictedPower = 7,
        Search = 8,
        Workflow = 9,
    }
}
