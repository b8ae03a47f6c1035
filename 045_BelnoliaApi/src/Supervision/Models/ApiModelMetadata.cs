/*
 * Defines serializable models for supervision statistics and for opening-hours and planning
 * results, plus an attribute that attaches a divisor to numeric properties. The supervision models
 * cover outbound real-time and history counters, campaigns, contact lists, queues and production.
 * Every type only holds properties and has no logic. Serialized element order comes from
 * DataMember(Order), and display labels come from Description. Several numeric properties carry
 * ConversionHelper with Denominator 100000, which the attribute only stores as metadata. The
 * supervision namespace is opened three times, which C# merges into one, and the last block
 * declares the Realtime models.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using Belnolia.Api.Admin.Models;


namespace Belnolia.Api.Supervision.Models
{
    /// <summary>
    /// Snapshot of outbound counts at one moment, all held as int. Because DataMember keeps the
    /// default EmitDefaultValue, an unset member is still written as 0. Orders 0 to 20 fix the
    /// element order for DataContractSerializer, so a new member should take a higher Order to
    /// leave the existing order unchanged.
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Outbound real time")]
    public class OutboundRealTime
    {
        [DataMember(Order = 0)]
        public int SystemPreprocessing { get; set; }
        [DataMember(Order = 1)]
        public int Closing { get; set; }
        [DataMember(Order = 2)]
        public int Ivr { get; set; }
        [DataMember(Order = 3)]
        public int Waiting { get; set; }
        [DataMember(Order = 4)]
        public int Online { get; set; }
        [DataMember(Order = 5)]
        public int WrapUp { get; set; }
        [DataMember(Order = 6)]
        public int Transfer { get; set; }
        [DataMember(Order = 7)]
        public int Overflowing { get; set; }
        [DataMember(Order = 8)]
        public int Preview { get; set; }
        [DataMember(Order = 9)]
        public int AlertLevel { get; set; }
        /// <summary>
        /// NumericCustom1 to NumericCustom10 are generic integer slots that pass through unchanged.
        /// Nothing here gives them meaning, and the same ten-slot pattern repeats in Campaign and
        /// QueueRealTime.
        /// </summary>
        [DataMember(Order = 10)]
        public int NumericCustom1 { get; set; }
        [DataMember(Order = 11)]
        public int NumericCustom2 { get; set; }
        [DataMember(Order = 12)]
        public int NumericCustom3 { get; set; }
        [DataMember(Order = 13)]
        public int NumericCustom4 { get; set; }
        [DataMember(Order = 14)]
        public int NumericCustom5 { get; set; }
        [DataMember(Order = 15)]
        public int NumericCustom6 { get; set; }
        [DataMember(Order = 16)]
        public int NumericCustom7 { get; set; }
        [DataMember(Order = 17)]
        public int NumericCustom8 { get; set; }
        [DataMember(Order = 18)]
        public int NumericCustom9 { get; set; }
        [DataMember(Order = 19)]
        public int NumericCustom10 { get; set; }
        [DataMember(Order = 20)]
        public int ActiveTargetedCallbacks { get; set; }        
    }
    /// <summary>
    /// Accumulated outbound figures, mostly a count followed by a TimeSpan total for the same
    /// event, such as Dialled with DialledTime. OverflowCount and OverflowContact have no time
    /// partner. DataContractSerializer writes TimeSpan as an xs:duration value, so 90 seconds
    /// becomes PT1M30S.
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Outbound history")]
    public class OutboundHistory
    {
        [DataMember(Order = 0)]
        public int Dialled { get; set; }
        [DataMember(Order = 1)]
        public TimeSpan DialledTime { get; set; }
        [DataMember(Order = 2)]
        public int EndInSystemProcessing { get; set; }
        [DataMember(Order = 3)]
        public TimeSpan EndInSystemProcessingTime { get; set; }
        [DataMember(Order = 4)]
        public int EndInIvr { get; set; }
        [DataMember(Order = 5)]
        public TimeSpan EndInIvrTime { get; set; }
        [DataMember(Order = 6)]
        public int IvrFinish { get; set; }
        [DataMember(Order = 7)]
        public TimeSpan IvrFinishTime { get; set; }
        [DataMember(Order = 8)]
        public int IvrAbandoned { get; set; }
        [DataMember(Order = 9)]
        public TimeSpan IvrAbandonedTime { get; set; }
        [DataMember(Order = 10)]
        public int Abandoned { get; set; }
        [DataMember(Order = 11)]
        public TimeSpan AbandonedTime { get; set; }
        [DataMember(Order = 12)]
        public int OverflowCount { get; set; }
        [DataMember(Order = 13)]
        public int OverflowContact { get; set; }
        [DataMember(Order = 14)]
        public int ToAgent { get; set; }
        [DataMember(Order = 15)]
        public TimeSpan ToAgentTime { get; set; }
        [DataMember(Order = 16)]
        public int Direct { get; set; }
        [DataMember(Order = 17)]
        public TimeSpan DirectTime { get; set; }
        [DataMember(Order = 18)]
        public int Waiting { get; set; }
        [DataMember(Order = 19)]
        public TimeSpan WaitingTime { get; set; }
        [DataMember(Order = 20)]
        public int Transfer { get; set; }
        [DataMember(Order = 21)]
        public TimeSpan TransferTime { get; set; }
    }
    /// <summary>
    /// Remark on an outbound flow: a free-text DialRemark, two float ratios and an AlertLevel.
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Outbound remark")]
    public class OutboundRemark
    {
        [DataMember(Order = 0)]
        public string DialRemark { get; set; }
        /// <summary>
        /// Both float ratios carry Denominator 100000. The attribute only records that number, so
        /// the property holds exactly the float that was assigned.
        /// </summary>
        [DataMember(Order = 1)]
        [ConversionHelper(Denominator = 100000)]
        public float ConnectionProbability { get; set; }
        [DataMember(Order = 2)]
        [ConversionHelper(Denominator = 100000)]
        public float CongestionRatio { get; set; }
        [DataMember(Order = 3)]
        public int AlertLevel { get; set; }
    }
    /// <summary>
    /// Campaign summary. Its orders start at 1, which is harmless: DataContractSerializer sorts
    /// members by Order and then by name, so only the relative order matters.
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Campaign")]
    public class Campaign
    {       
        /// <summary>
        /// StringLength is checked only when DataAnnotations validation runs on the object.
        /// Assigning a longer string to the property directly is neither rejected nor truncated.
        /// </summary>
        [DataMember(Order = 1)]
        [StringLength(250)]
        public string Description { get; set; }
        [DataMember(Order = 2)]
        [StringLength(100)]
        public string GroupKey { get; set; }
        /// <summary>
        /// Inbound and Outbound are plain strings, each with its own separate count. Nothing here
        /// ties a string to its count.
        /// </summary>
        [DataMember(Order = 3)]
        public string Inbound { get; set; }
        [DataMember(Order = 4)]
        public int InboundCount { get; set; }
        [DataMember(Order = 5)]
        public string Outbound { get; set; }
        [DataMember(Order = 6)]
        public int OutboundCount { get; set; }
        [DataMember(Order = 7)]
        public int AlertLevel { get; set; }
        [DataMember(Order = 8)]
        public int NumericCustom1 { get; set; }
        [DataMember(Order = 9)]
        public int NumericCustom2 { get; set; }
        [DataMember(Order = 10)]
        public int NumericCustom3 { get; set; }
        [DataMember(Order = 11)]
        public int NumericCustom4 { get; set; }
        [DataMember(Order = 12)]
        public int NumericCustom5 { get; set; }
        [DataMember(Order = 13)]
        public int NumericCustom6 { get; set; }
        [DataMember(Order = 14)]
        public int NumericCustom7 { get; set; }
        [DataMember(Order = 15)]
        public int NumericCustom8 { get; set; }
        [DataMember(Order = 16)]
        public int NumericCustom9 { get; set; }
        [DataMember(Order = 17)]
        public int NumericCustom10 { get; set; }
    }
    /// <summary>
    /// Counters describing a contact list, held as seven int members that serialize as 0 when
    /// unset.
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Contactlist info")]
    public class ContactListInfo
    {
        [DataMember(Order = 0)]
        public int ContactCount { get; set; }
        [DataMember(Order = 1)]
        public int ContactToDial { get; set; }
        [DataMember(Order = 2)]
        public int ContactNeverDialed { get; set; }
        [DataMember(Order = 3)]
        public int ContactCallbacks { get; set; }
        [DataMember(Order = 4)]
        public int ContactToRedial { get; set; }
        [DataMember(Order = 5)]
        public int ContactToNotRedial { get; set; }
        [DataMember(Order = 6)]
        public int AvgQuotaProgress { get; set; }      
    }
}
namespace Belnolia.Api.Supervision.Models
{
    /// <summary>
    /// Queue descriptor with the same Description and GroupKey shape, length limits and order
    /// numbering as Campaign.
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Queue")]
    public class Queue
    {       
        [DataMember(Order = 1)]
        [StringLength(250)]
        public string Description { get; set; }     
        [DataMember(Order = 2)]
        [StringLength(100)]
        public string GroupKey { get; set; }
    }
    /// <summary>
    /// Live queue state: waiting count, oldest enqueue time, agents in ready, alert level and ten
    /// custom slots.
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Queue real time")]
    public class QueueRealTime
    {      
        [DataMember(Order = 0)]
        public int Waiting { get; set; }
        /// <summary>
        /// The type is nullable, so this value may be absent, and consumers must handle null before
        /// computing a wait from it. The property does not enforce DateTime.Kind, so a Local or
        /// Unspecified value is stored as given.
        /// </summary>
        [DataMember(Order = 1)]
        public DateTime? OldestEnqueuedUTC { get; set; }
        [DataMember(Order = 2)]
        public int AgentInReady { get; set; }
        [DataMember(Order = 3)]
        public int AlertLevel { get; set; }
        [DataMember(Order = 4)]
        public int NumericCustom1 { get; set; }
        [DataMember(Order = 5)]
        public int NumericCustom2 { get; set; }
        [DataMember(Order = 6)]
        public int NumericCustom3 { get; set; }
        [DataMember(Order = 7)]
        public int NumericCustom4 { get; set; }
        [DataMember(Order = 8)]
        public int NumericCustom5 { get; set; }
        [DataMember(Order = 9)]
        public int NumericCustom6 { get; set; }
        [DataMember(Order = 10)]
        public int NumericCustom7 { get; set; }
        [DataMember(Order = 11)]
        public int NumericCustom8 { get; set; }
        [DataMember(Order = 12)]
        public int NumericCustom9 { get; set; }
        [DataMember(Order = 13)]
        public int NumericCustom10 { get; set; }      
    }
    /// <summary>
    /// Accumulated queue figures, given as count and TimeSpan pairs up to Order 11. From Order 12
    /// come the maxima, followed by the handled-in-time and percentage figures.
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Queue history")]
    public class QueueHistory
    {
        [DataMember(Order = 0)]
        public int Received { get; set; }
        [DataMember(Order = 1)]
        public TimeSpan ReceivedTime { get; set; }      
        [DataMember(Order = 2)]
        public int Processed { get; set; }
        [DataMember(Order = 3)]
        public TimeSpan ProcessedTime { get; set; }
        [DataMember(Order = 4)]
        public int ProcessedDirect { get; set; }
        [DataMember(Order = 5)]
        public TimeSpan ProcessedDirectTime { get; set; }
        [DataMember(Order = 6)]
        public int ProcessedWaiting { get; set; }
        [DataMember(Order = 7)]
        public TimeSpan ProcessedWaitingTime { get; set; }
        [DataMember(Order = 8)]
        public int ProcessedOverflow { get; set; }
        [DataMember(Order = 9)]
        public TimeSpan ProcessedOverflowTime { get; set; }
        [DataMember(Order = 10)]
        public int Abandoned { get; set; }
        [DataMember(Order = 11)]
        public TimeSpan AbandonedTime { get; set; }
        [DataMember(Order = 12)]
        public int MaxQueueSize { get; set; }
        [DataMember(Order = 13)]
        public TimeSpan MaxWaitingTime { get; set; }
        [DataMember(Order = 14)]
	    public int ContactsHandledInSLATime { get; set; }
        /// <summary>
        /// Orders 15 to 19 carry Denominator 100000, including the int
        /// ContactsHandledInSLATimePeak. ContactsHandledInSLATime at Order 14 carries none. In
        /// every case the stored numbers are exactly what was assigned.
        /// </summary>
        [DataMember(Order = 15)]
        [ConversionHelper(Denominator = 100000)]
        public float PercentageContactsHandled { get; set; }
        [DataMember(Order = 16)]
        [ConversionHelper(Denominator = 100000)]
        public float PercentageContactsHandledInTime { get; set; }
        [DataMember(Order = 17)]
        [ConversionHelper(Denominator = 100000)]
        public int ContactsHandledInSLATimePeak { get; set; }
        [DataMember(Order = 18)]
        [ConversionHelper(Denominator = 100000)]
        public float PercentageContactsHandledPeak { get; set; }
        [DataMember(Order = 19)]
        [ConversionHelper(Denominator = 100000)]
        public float PercentageContactsHandledInTimePeak { get; set; }
    }
}
namespace Belnolia.Api.Supervision.Models
{
    /// <summary>
    /// Production results with 53 members, ordered 0 to 52. They cover qualified counts and sums,
    /// then TimeSpan totals per phase, then averages and float ratios. Near the end come sys_Reset,
    /// AgentHandledCount and AvgComTime.
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Production")]
    public class Production
    {
        /// <summary>
        /// Every int in this class except sys_Reset carries Denominator 100000. Code that needs the
        /// number reads it by reflection, calling GetCustomAttribute on the PropertyInfo, which
        /// returns null for a property without the attribute.
        /// </summary>
        [DataMember(Order = 0)]
        [ConversionHelper(Denominator = 100000)]
        public int PositiveCount { get; set; }
        [DataMember(Order = 1)]
        [ConversionHelper(Denominator = 100000)]
        public int PositiveSum { get; set; }
        [DataMember(Order = 2)]
        [ConversionHelper(Denominator = 100000)]
        public int NegativeCount { get; set; }
        [DataMember(Order = 3)]
        [ConversionHelper(Denominator = 100000)]
        public int NegativeSum { get; set; }
        [DataMember(Order = 4)]
        [ConversionHelper(Denominator = 100000)]
        public int ArguedCount { get; set; }
        [DataMember(Order = 5)]
        [ConversionHelper(Denominator = 100000)]
        public int TotalQualified { get; set; }
        [DataMember(Order = 6)]
        [ConversionHelper(Denominator = 100000)]
        public int TotalNotQualified { get; set; }
        /// <summary>
        /// Phase time totals come in groups of four: the plain total first, then the Pos, Neg and
        /// Arg variants, in that order for every phase.
        /// </summary>
        [DataMember(Order = 7)]
        public TimeSpan DialingActionTime { get; set; }
        [DataMember(Order = 8)]
        public TimeSpan DialingActionPosTime { get; set; }
        [DataMember(Order = 9)]
        public TimeSpan DialingActionNegTime { get; set; }
        [DataMember(Order = 10)]
        public TimeSpan DialingActionArgTime { get; set; }
        [DataMember(Order = 11)]
        public TimeSpan OnlineActionTime { get; set; }
        [DataMember(Order = 12)]
        public TimeSpan OnlineActionPosTime { get; set; }
        [DataMember(Order = 13)]
        public TimeSpan OnlineActionNegTime { get; set; }
        [DataMember(Order = 14)]
        public TimeSpan OnlineActionArgTime { get; set; }
        [DataMember(Order = 15)]
        public TimeSpan OnHoldActionTime { get; set; }
        [DataMember(Order = 16)]
        public TimeSpan OnHoldActionPosTime { get; set; }
        [DataMember(Order = 17)]
        public TimeSpan OnHoldActionNegTime { get; set; }
        [DataMember(Order = 18)]
        public TimeSpan OnHoldActionArgTime { get; set; }
        [DataMember(Order = 19)]
        public TimeSpan WrapUpActionTime { get; set; }
        [DataMember(Order = 20)]
        public TimeSpan WrapUpActionPosTime { get; set; }
        [DataMember(Order = 21)]
        public TimeSpan WrapUpActionNegTime { get; set; }
        [DataMember(Order = 22)]
        public TimeSpan WrapUpActionArgTime { get; set; }
        [DataMember(Order = 23)]
        [ConversionHelper(Denominator = 100000)]
        public int CompletedContacts { get; set; }
        [DataMember(Order = 24)]
        public TimeSpan CompletedContactsTime { get; set; }
        [DataMember(Order = 25)]
        public TimeSpan CommunicationActionTime { get; set; }
        [DataMember(Order = 26)]
        public TimeSpan CommunicationActionPosTime { get; set; }
        [DataMember(Order = 27)]
        public TimeSpan CommunicationActionNegTime { get; set; }
        [DataMember(Order = 28)]
        public TimeSpan CommunicationActionArgTime { get; set; }
        [DataMember(Order = 29)]
        public TimeSpan WorkActionTime { get; set; }
        [DataMember(Order = 30)]
        public TimeSpan WorkActionPosTime { get; set; }
        [DataMember(Order = 31)]
        public TimeSpan WorkActionNegTime { get; set; }
        [DataMember(Order = 32)]
        public TimeSpan WorkActionArgTime { get; set; }
        [DataMember(Order = 33)]
        public TimeSpan AvgArgComTime { get; set; }
        [DataMember(Order = 34)]
        public TimeSpan AvgArgWorkTime { get; set; }
        [DataMember(Order = 35)]
        public TimeSpan AvgPosComTime { get; set; }
        [DataMember(Order = 36)]
        public TimeSpan AvgPosWorkTime { get; set; }
        [DataMember(Order = 37)]
        public TimeSpan AvgNegComTime { get; set; }
        [DataMember(Order = 38)]
        public TimeSpan AvgNegWorkTime { get; set; }
        /// <summary>
        /// The float members from Order 39 to 49 all carry Denominator 100000. They hold whatever
        /// float was assigned, and nothing here computes or checks them.
        /// </summary>
        [DataMember(Order = 39)]
        [ConversionHelper(Denominator = 100000)]
        public float RatioTotQual_Tot { get; set; }
        [DataMember(Order = 40)]
        [ConversionHelper(Denominator = 100000)]
        public float RatioArg_Tot { get; set; }
        [DataMember(Order = 41)]
        [ConversionHelper(Denominator = 100000)]
        public float RatioArg_TotQual { get; set; }
        [DataMember(Order = 42)]
        [ConversionHelper(Denominator = 100000)]
        public float RatioPos_Tot { get; set; }
        [DataMember(Order = 43)]
        [ConversionHelper(Denominator = 100000)]
        public float RatioPos_TotQual { get; set; }
        [DataMember(Order = 44)]
        [ConversionHelper(Denominator = 100000)]
        public float RatioPos_Arg { get; set; }
        [DataMember(Order = 45)]
        [ConversionHelper(Denominator = 100000)]
        public float RatioNeg_Tot { get; set; }
        [DataMember(Order = 46)]
        [ConversionHelper(Denominator = 100000)]
        public float RatioNeg_TotQual { get; set; }
        [DataMember(Order = 47)]
        [ConversionHelper(Denominator = 100000)]
        public float RationNeg_Arg { get; set; }
        [DataMember(Order = 48)]
        [ConversionHelper(Denominator = 100000)]
        public float AvgPosValue { get; set; }
        [DataMember(Order = 49)]
        [ConversionHelper(Denominator = 100000)]
        public float AvgNegValue { get; set; }
        /// <summary>
        /// DataMember sets no Name, so the lower-case property name is also the serialized element
        /// name.
        /// </summary>
        [DataMember(Order = 50)]
        public int sys_Reset { get; set; }
        [DataMember(Order = 51)]
        [ConversionHelper(Denominator = 100000)]
        public int AgentHandledCount { get; set; }
        [DataMember(Order = 52)]
        public TimeSpan AvgComTime { get; set; }
    }

    /// <summary>
    /// Attribute that attaches a Denominator and a Type named Enum to a member, with no logic of
    /// its own. No AttributeUsage is declared, so the defaults apply: any target, at most once per
    /// member, inherited by overriding members.
    /// </summary>
    public class ConversionHelperAttribute : System.Attribute
    {
        /// <summary>
        /// Starts at 1, so [ConversionHelper] with no named arguments reports Denominator 1.
        /// Writing Denominator = 100000 in the attribute usage assigns through the setter below.
        /// </summary>
        private int m_Denominator = 1;
        /// <summary>
        /// Stays null unless set through the Enum named argument, and none of the usages here set
        /// it.
        /// </summary>
        private System.Type m_Enum;

        public int Denominator
        {
            get { return m_Denominator; }
            set { m_Denominator = value; }
        }

        /// <summary>
        /// Set as a named argument, for example Enum = typeof(SomeEnum). Attribute arguments must
        /// be constants or typeof expressions, so a Type can only be supplied through typeof.
        /// </summary>
        public System.Type Enum
        {
            get { return m_Enum; }
            set { m_Enum = value; }
        }
    }
}
namespace Belnolia.Api.Realtime.Models
{
    /// <summary>
    /// Closing action carried in OpeninHoursStatus.Action: an OverflowAction plus three free-form
    /// parameter strings that are stored without any parsing.
    /// </summary>
    public class ClosedAction
    {
        public ClosedAction() { }

        [DataMember]
        public OverflowAction Action { get; set; }
        [DataMember]
        public string Param { get; set; }
        [DataMember]
        public string PreprocessorParams { get; set; }
        [DataMember]
        public string RerouteParam { get; set; }
    }

    /// <summary>
    /// Result of an opening-hours check: whether the planning is open, which planning was
    /// evaluated, and the ClosedAction to take. Action is a reference and can be null, and the
    /// class does not tie its presence to IsOpen.
    /// </summary>
    [Serializable]
    [DataContract]
    public class OpeninHoursStatus
    {
        public OpeninHoursStatus() { }

        [DataMember]
        [Description("Indicates if the planning is open or closed")]
        public bool IsOpen { get; set; }

        [DataMember]
        [Description("Indicates the planning related to the contact")]
        public PlanningSummary Planning { get; set; }

        [DataMember]
        [Description("Indicates the action to be taken due to closing")]
        public ClosedAction Action { get; set; }
    }

    /// <summary>
    /// A planning together with its closed time spans and special days. The lists are not
    /// initialised, so a new instance has null TimeSpans and SpecialDays until they are assigned or
    /// deserialized.
    /// </summary>
    [Serializable]
    [DataContract]
    public class PlanningDetails
    {
        public PlanningDetails() { }

        [DataMember]
        [Description("Indicates the planning related to the contact")]
        public PlanningSummary Planning { get; set; }

        [DataMember]
        [Description("Indicates the list of closed time spans related to the contact")]
        public List<ShortPlanningTimeSpan> TimeSpans { get; set; }

        [DataMember]
        [Description("Indicates the list of special days related to the contact")]
        public List<ShortPlanningSpecialDay> SpecialDays { get; set; }
    }

    /// <summary>
    /// Reduced planning time span. Orders 0, 14 and 15 leave gaps, which DataContractSerializer
    /// accepts. IsRequired = true makes deserialization throw a SerializationException when one of
    /// these elements is missing.
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents a PlanningTimeSpan in its reduced form")]
    public class ShortPlanningTimeSpan
    {
        [DataMember(Order = 0, IsRequired = true)]
        [Description("The PlanningTimeSpan's identifier")]
        public string Id { get; set; }

        /// <summary>
        /// Offset in minutes from the start of the week, which has 10080 minutes. For example, 1980
        /// is 1440 plus 540, so 09:00 on the second day. The property does not check the range.
        /// </summary>
        [DataMember(Order = 14, IsRequired = true)]
        [Description("PlanningTimeSpan's begin (number of minutes since begining of week)")]
        public int Begin { get; set; }

        [DataMember(Order = 15, IsRequired = true)]
        [Description("Indicates if the time span is closed")]
        public bool Closed { get; set; }
    }

    /// <summary>
    /// Reduced special day: a date pattern of Day, Month and Year with 0 as a wildcard, a Closed
    /// flag, and an open range. All eight members are required when deserializing.
    /// </summary>
    [Serializable]
    [DataContract]
    [Description("Represents a PlanningSpecialDay in its reduced form")]
    public class ShortPlanningSpecialDay
    {
        [DataMember(Order = 0, IsRequired = true)]
        [Description("The PlanningSpecialDay's identifier")]
        public string Id { get; set; }

        [DataMember(Order = 12, IsRequired = true)]
        [Description("PlanningSpecialDay's description")]
        public string Description { get; set; }

        /// <summary>
        /// The wildcards combine. Day 25, Month 12, Year 0 matches 25 December of every year, and
        /// all three at 0 match every day. None of the three ints is range-checked here.
        /// </summary>
        [DataMember(Order = 14, IsRequired = true)]
        [Description("PlanningSpecialDay's day of month (0 means every day)")]
        public int Day { get; set; }

        [DataMember(Order = 15, IsRequired = true)]
        [Description("PlanningSpecialDay's month of year (0 means every month)")]
        public int Month { get; set; }

        [DataMember(Order = 16, IsRequired = true)]
        [Description("PlanningSpecialDay's year (0 means every year)")]
        public int Year { get; set; }

        [DataMember(Order = 17, IsRequired = true)]
        [Description("Indicates if the time span is closed")]
        public bool Closed { get; set; }

        /// <summary>
        /// OpenBegin and OpenEnd use the same minutes-from-week-start scale as
        /// ShortPlanningTimeSpan.Begin; for example, 540 to 1080 is 09:00 to 18:00 on the first
        /// day. Both are required ints, so they are still sent when Closed is true and must be
        /// ignored then.
        /// </summary>
        [DataMember(Order = 18, IsRequired = true)]
        [Description("PlanningSpecialDay's open begin range (number of minutes since begining of week). This is only meaningful when Closed is false.")]
        public int OpenBegin { get; set; }

        [DataMember(Order = 19, IsRequired = true)]
        [Description("PlanningSpecialDay's open end range (number of minutes since begining of week). This is only meaningful when Closed is false.")]
        public int OpenEnd { get; set; }
    }
}
