/*
 * Declares the numbering plan entry summary, which adds no members to its Summary base.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Belnolia.Api.Admin.Models
{
    [DataContract]
    [Serializable]
    [Description("Represents a nubering plan entry summary")]
    public class NumberingPlanEntrySummary : Summary
    {
    }
}
