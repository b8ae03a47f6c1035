using System;
using System.ComponentModel;

namespace Belnolia.Api.Admin.Models
{
    /// <summary>
    /// Represents a planning special day summary
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    [Description("Represents a PlanningSpecialDay summary")]
    public class PlanningSpecialDaySummary : Summary
    {

    }

}
