using System.ComponentModel;

namespace Belnolia.Api.Realtime.Models
{
#pragma warning disable CS1591

    /// <summary>
    /// State of a contact's voice menu, kept on the dispatcher as the number in CRIVRstate (the CTI
    /// controller sets 1 when the menu starts).
    /// </summary>
    [Description("State of a contact's Ivr")]
    public enum IvrState
    {
        Unkown = 0,
        None = Unkown,
        Started = 1,
        Completed = 2,
    }

    /// <summary>
    /// Action taken when a planning is closed or a contact overflows, kept on the dispatcher as its
    /// number; the values are those of the admin overflow actions (Admin.Models.OverflowAction).
    /// </summary>
    [Description("Actions applied during overflow")]
    public enum PlanningOverflowAction
    {
        None = 0,
        Disconnect = 1,
        Message = 2,
        IVR = 3,
        Rerout = 4,
    }

#pragma warning restore CS1591
}
