/*
 * Turns an event object into a URL-style query string. EncodeParameter reads the runtime type's
 * public properties by reflection and skips five envelope names: EventId, plus the timestamp,
 * offset, site and server that Events adds. It renders each remaining value as text and swaps each
 * property name for the number of the same-named EventClassData member. It then joins the pairs
 * with "&". A new property on a derived class is picked up without other code changes. The
 * monitoring sink is looked up once at construction and may be null, so both logging paths check
 * it first.
 */
using System;
using System.Data.SqlTypes;
using System.Reflection;
using System.Web;
using ZalriRex;
using ZalriRex.ApplicationServer.Diagnostics;

namespace ZalriRex.Data
{
    /// <summary>
    /// Root of the event hierarchy, holding the identifier and the encoder. It is marked
    /// serializable so derived events can pass through a formatter.
    /// </summary>
    [Serializable]
    public abstract class BaseEvent
    {
        /// <summary>
        /// Not part of the encoded string, because EncodeParameter skips the EventId property by
        /// name.
        /// </summary>
        long m_EventId;
        [NonSerialized]
        IMonitoring m_Monitoring;

        public BaseEvent()
        {
            // The as-cast leaves the field null when the AppDomain slot is unset or holds another
            // type, which turns logging off instead of throwing.
            m_Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;
        }

        public long EventId
        {
            get { return m_EventId; } set { m_EventId = value; }
        }

        #region EncodeParameter

        /// <summary>
        /// Returns "" on any exception outside the name lookup. An event whose properties are all
        /// skipped also yields "".
        /// </summary>
        public string EncodeParameter()
        {
            try
            {
                string code = "";
                // Covers public properties of the runtime type, including inherited ones such as
                // ContactId from ContactEvents.
                PropertyInfo[] properties = GetType().GetProperties();

                for (int p = 0; p < properties.Length; p++)
                {
                    // The names are matched exactly, so a derived property using one of these
                    // names would also be left out.
                    if (properties[p].Name != "UTCDateTime" && properties[p].Name != "TimezoneOffset" && properties[p].Name != "SiteId"
                        && properties[p].Name != "ServerId" && properties[p].Name != "EventId")
                    {
                        // The listed enum types are written as their integer value; for example, a
                        // member numbered 2 becomes "2". Any other type, including bool, int and
                        // unlisted enums, goes through ToString, so true becomes "True".
                        string value = null;
                        // A null value, such as an unset string, still produces a pair with an
                        // empty value, like "key=".
                        if (properties[p].GetValue(this, null) == null)
                            value = "";
                        else if (properties[p].PropertyType == typeof(ZalriRex.MediaType))
                            value = ((int)(ZalriRex.MediaType)properties[p].GetValue(this, null)).ToString();
                        else if (properties[p].PropertyType == typeof(ZalriRex.Data.AmdResult))
                            value = ((int)(ZalriRex.Data.AmdResult)properties[p].GetValue(this, null)).ToString();
                        else if (properties[p].PropertyType == typeof(ZalriRex.Data.ContactExternalTypes))
                            value = ((int)(ZalriRex.Data.ContactExternalTypes)properties[p].GetValue(this, null)).ToString();
                        else if (properties[p].PropertyType == typeof(ZalriRex.Data.DisconnectParty))
                            value = ((int)(ZalriRex.Data.DisconnectParty)properties[p].GetValue(this, null)).ToString();
                        else if (properties[p].PropertyType == typeof(ZalriRex.Data.MappedReason))
                            value = ((int)(ZalriRex.Data.MappedReason)properties[p].GetValue(this, null)).ToString();
                        else if (properties[p].PropertyType == typeof(ZalriRex.Data.OriginatorType))
                            value = ((int)(ZalriRex.Data.OriginatorType)properties[p].GetValue(this, null)).ToString();
                        else if (properties[p].PropertyType == typeof(ZalriRex.OverflowCondition))
                            value = ((int)(ZalriRex.OverflowCondition)properties[p].GetValue(this, null)).ToString();
                        else if (properties[p].PropertyType == typeof(ZalriRex.Data.Reaction))
                            value = ((int)(ZalriRex.Data.Reaction)properties[p].GetValue(this, null)).ToString();
                        else if (properties[p].PropertyType == typeof(ZalriRex.Data.ContactHeldReason))
                            value = ((int)(ZalriRex.Data.ContactHeldReason)properties[p].GetValue(this, null)).ToString();
                        else if (properties[p].PropertyType == typeof(ZalriRex.Data.QueueType))
                            value = ((int)(ZalriRex.Data.QueueType)properties[p].GetValue(this, null)).ToString();
                        else if (properties[p].PropertyType == typeof(ZalriRex.Data.UserRoles))
                            value = ((int)(ZalriRex.Data.UserRoles)properties[p].GetValue(this, null)).ToString();
                        else if (properties[p].PropertyType == typeof(ZalriRex.Data.RelationTypes))
                            value = ((int)(ZalriRex.Data.RelationTypes)properties[p].GetValue(this, null)).ToString();
                        else if (properties[p].PropertyType == typeof(ZalriRex.Data.OutboundMode))
                            value = ((int)(ZalriRex.Data.OutboundMode)properties[p].GetValue(this, null)).ToString();
                        else if (properties[p].PropertyType == typeof(ZalriRex.Data.MessageEventType))
                            value = ((int)(ZalriRex.Data.MessageEventType)properties[p].GetValue(this, null)).ToString();
                        else
                            value = properties[p].GetValue(this, null).ToString();

                        // The key starts as the property name and is replaced by the number of the
                        // matching EventClassData member. With a member ContactId = 7 and the
                        // value "A 1", the pair becomes "7=A+1".
                        string paramName = properties[p].Name;
                        try
                        {
                            //Convert parameter all in numbers
                            paramName = ((int)Enum.Parse(typeof(EventClassData), paramName)).ToString();
                        }
                        catch (Exception ex)
                        {
                            // If EventClassData has no member with this name, Enum.Parse throws
                            // and the pair keeps its textual name; the warning is logged only when
                            // a sink exists.
                            if (m_Monitoring != null)
                            {
                                m_Monitoring.Log("WRN: converting property name " + paramName + " to enum", "Events.EncodeParameter", MonitoringLevel.Medium);
                                m_Monitoring.Log(ex.ToString(), "Events.EncodeParameter", MonitoringLevel.Medium);
                            }
                        }


                        // Only the first pair has no "&" before it. Values pass through
                        // HttpUtility.UrlEncode, so "&" or "=" inside a value cannot split the
                        // string.
                        if (code == "")
                            code = paramName + "=" + HttpUtility.UrlEncode(value);
                        else
                            code = code + "&" + paramName + "=" + HttpUtility.UrlEncode(value);
                    }
                }
                return code;
            }
            catch (Exception ex)
            {
                // An exception here, for example from a property getter, discards every pair built
                // so far.
                if (m_Monitoring != null)
                    m_Monitoring.Log(ex.ToString(), "Events.EncodeParameter", MonitoringLevel.Critical);
                return "";
            }
        }

        #endregion
    }

    /// <summary>
    /// Adds only ContactId to the Events envelope, so EncodeParameter emits a single pair for it.
    /// </summary>
    [Serializable]
    public class ConactId : Events
    {
        string m_ContactId;

        /// <summary>
        /// Gets or sets identificator of the contact
        /// </summary>
        /// <value>Contact´s ID</value>
        public string ContactId
        {
            get { return m_ContactId; }
            set { m_ContactId = value; }
        }
    }
}
