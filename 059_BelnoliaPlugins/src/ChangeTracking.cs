/*
 * Tracks config entities and publishes them as line-protocol lines only when they change. Each
 * entity type compares its own fields through SameAs and renders its identity as tags and its data
 * as fields. ConfigTracker keeps two dictionaries keyed by entity id: the entry last confirmed as
 * written, and the newest entry still waiting to be sent. The calls must come in this order:
 * Submit queues a changed entry, AppendPending renders every waiting entry and lists it, and
 * MarkWritten runs only after a successful send. A failed send leaves the pending set as it was,
 * so the next AppendPending renders those entries again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using ZalriRex.ApplicationServer;

namespace Belnolia.Plugins
{
    /// <summary>One tracked config entity: what identifies it and what its fields are.</summary>
    internal interface IConfigEntry
    {
        /// <summary>
        /// Compares data fields only, never the id, because the id is the tracker's dictionary key.
        /// An entry of a different class is never the same.
        /// </summary>
        bool SameAs(IConfigEntry other);
        void AppendTags(StringBuilder builder);
        void AppendFields(StringBuilder builder);
    }

    internal class QueueConfigEntry : IConfigEntry
    {
        public string QueueId;
        public string Description;
        public string ShortCode;
        public string SupGroup;

        /// <summary>
        /// QueueId is left out on purpose, since entries are only compared under the same id. The
        /// comparison is ordinal, so a change of letter case counts as a change, and two nulls
        /// count as equal.
        /// </summary>
        public bool SameAs(IConfigEntry other)
        {
            QueueConfigEntry entry = other as QueueConfigEntry;
            return entry != null
                && string.Equals(Description, entry.Description, StringComparison.Ordinal)
                && string.Equals(ShortCode, entry.ShortCode, StringComparison.Ordinal)
                && string.Equals(SupGroup, entry.SupGroup, StringComparison.Ordinal);
        }

        public void AppendTags(StringBuilder builder)
        {
            // For QueueId "Q 1" this produces queueId=Q\ 1, because EscapeTag escapes the space.
            builder.Append("queueId=").Append(LineProtocol.EscapeTag(QueueId));
        }

        public void AppendFields(StringBuilder builder)
        {
            // A null value is written as an empty quoted string, because EscapeStringField turns
            // null into "". The fields come out as description="Sales",shortCode="S",supGroup="".
            LineProtocol.AppendStringField(builder, "description", Description);
            builder.Append(',');
            LineProtocol.AppendStringField(builder, "shortCode", ShortCode);
            builder.Append(',');
            LineProtocol.AppendStringField(builder, "supGroup", SupGroup);
        }
    }

    internal class AgentConfigEntry : IConfigEntry
    {
        public string AgentId;
        public string Account;
        public string FirstName;
        public string LastName;
        public string SupGroup;

        public string Description
        {
            get
            {
                // Joins the name parts that are not blank. For example, FirstName "Ann", LastName
                // null and Account "a1" give "Ann (a1)". If both names are blank, the result is
                // Account alone, or "" when Account is null.
                string name = string.Join(" ", new[] { FirstName, LastName }.Where(part => !string.IsNullOrWhiteSpace(part)));
                if (string.IsNullOrWhiteSpace(name))
                    return Account ?? string.Empty;
                if (string.IsNullOrWhiteSpace(Account))
                    return name;
                return string.Format("{0} ({1})", name, Account);
            }
        }

        /// <summary>
        /// Description is not compared because it is derived entirely from Account, FirstName and
        /// LastName, which are compared.
        /// </summary>
        public bool SameAs(IConfigEntry other)
        {
            AgentConfigEntry entry = other as AgentConfigEntry;
            return entry != null
                && string.Equals(Account, entry.Account, StringComparison.Ordinal)
                && string.Equals(FirstName, entry.FirstName, StringComparison.Ordinal)
                && string.Equals(LastName, entry.LastName, StringComparison.Ordinal)
                && string.Equals(SupGroup, entry.SupGroup, StringComparison.Ordinal);
        }

        public void AppendTags(StringBuilder builder)
        {
            builder.Append("agentId=").Append(LineProtocol.EscapeTag(AgentId));
        }

        public void AppendFields(StringBuilder builder)
        {
            // The derived Description is written next to the raw parts it is built from, so a
            // change to any part rewrites both.
            LineProtocol.AppendStringField(builder, "description", Description);
            builder.Append(',');
            LineProtocol.AppendStringField(builder, "account", Account);
            builder.Append(',');
            LineProtocol.AppendStringField(builder, "firstName", FirstName);
            builder.Append(',');
            LineProtocol.AppendStringField(builder, "lastName", LastName);
            builder.Append(',');
            LineProtocol.AppendStringField(builder, "supGroup", SupGroup);
        }
    }

    internal class InboundConfigEntry : IConfigEntry
    {
        public string ActivityId;
        public string Description;
        public string SupGroup;
        public int SlaAnswerTargetPercent;
        public int SlaServiceTargetPercent;
        public int SlaSeconds;
        public bool SlaEnabled;
        public bool SlaIncludesOverflow;

        /// <summary>
        /// Every SLA setting takes part in the comparison. Changing any one of them, even just
        /// toggling SlaEnabled, republishes the entry.
        /// </summary>
        public bool SameAs(IConfigEntry other)
        {
            InboundConfigEntry entry = other as InboundConfigEntry;
            return entry != null
                && string.Equals(Description, entry.Description, StringComparison.Ordinal)
                && string.Equals(SupGroup, entry.SupGroup, StringComparison.Ordinal)
                && SlaAnswerTargetPercent == entry.SlaAnswerTargetPercent
                && SlaServiceTargetPercent == entry.SlaServiceTargetPercent
                && SlaSeconds == entry.SlaSeconds
                && SlaEnabled == entry.SlaEnabled
                && SlaIncludesOverflow == entry.SlaIncludesOverflow;
        }

        public void AppendTags(StringBuilder builder)
        {
            builder.Append("activityId=").Append(LineProtocol.EscapeTag(ActivityId));
        }

        public void AppendFields(StringBuilder builder)
        {
            LineProtocol.AppendStringField(builder, "description", Description);
            builder.Append(',');
            LineProtocol.AppendStringField(builder, "supGroup", SupGroup);
            builder.Append(',');
            // The integer fields get the i suffix, for example slaSeconds=20i, and the booleans
            // are written as true or false.
            LineProtocol.AppendIntegerField(builder, "slaAnswerTargetPercent", SlaAnswerTargetPercent);
            builder.Append(',');
            LineProtocol.AppendIntegerField(builder, "slaServiceTargetPercent", SlaServiceTargetPercent);
            builder.Append(',');
            LineProtocol.AppendIntegerField(builder, "slaSeconds", SlaSeconds);
            builder.Append(',');
            LineProtocol.AppendBooleanField(builder, "slaEnabled", SlaEnabled);
            builder.Append(',');
            LineProtocol.AppendBooleanField(builder, "slaIncludesOverflow", SlaIncludesOverflow);
        }
    }

    internal class NamedConfigEntry : IConfigEntry
    {
        public string TagName;
        public string EntityId;
        public string Description;
        public string SupGroup;

        public bool SameAs(IConfigEntry other)
        {
            NamedConfigEntry entry = other as NamedConfigEntry;
            return entry != null
                && string.Equals(Description, entry.Description, StringComparison.Ordinal)
                && string.Equals(SupGroup, entry.SupGroup, StringComparison.Ordinal);
        }

        public void AppendTags(StringBuilder builder)
        {
            // The tag key comes from TagName exactly as set, and only the EntityId value is
            // escaped.
            builder.Append(TagName).Append('=').Append(LineProtocol.EscapeTag(EntityId));
        }

        public void AppendFields(StringBuilder builder)
        {
            LineProtocol.AppendStringField(builder, "description", Description);
            builder.Append(',');
            LineProtocol.AppendStringField(builder, "supGroup", SupGroup);
        }
    }

    internal class EnumConfigEntry : IConfigEntry
    {
        public string EnumType;
        public int Value;
        public string Description;

        public bool SameAs(IConfigEntry other)
        {
            // Only Description is compared, because EnumType and Value form the identity and are
            // already in the tags.
            EnumConfigEntry entry = other as EnumConfigEntry;
            return entry != null && string.Equals(Description, entry.Description, StringComparison.Ordinal);
        }

        public void AppendTags(StringBuilder builder)
        {
            // Writes two tags, for example enumType=Color,enumValue=3, with the number in
            // invariant culture.
            builder.Append("enumType=").Append(LineProtocol.EscapeTag(EnumType))
                   .Append(",enumValue=").Append(Value.ToString(CultureInfo.InvariantCulture));
        }

        public void AppendFields(StringBuilder builder)
        {
            LineProtocol.AppendStringField(builder, "description", Description);
        }
    }

    /// <summary>
    /// Publication-on-change for a set of config entities: an entry is pending until it has been
    /// written, and an entry equal to the one last written is not submitted again.
    /// </summary>
    internal class ConfigTracker
    {
        /// <summary>
        /// Written as the first token of every line, without escaping.
        /// </summary>
        private readonly string m_Measurement;
        /// <summary>
        /// The entry last confirmed as written for each id. Submit uses it to suppress entries that
        /// have not changed.
        /// </summary>
        private readonly ConcurrentDictionary<string, IConfigEntry> m_Published = new ConcurrentDictionary<string, IConfigEntry>();
        /// <summary>
        /// The newest unsent entry for each id. A later Submit for the same id replaces the earlier
        /// one before it is sent.
        /// </summary>
        private readonly ConcurrentDictionary<string, IConfigEntry> m_Pending = new ConcurrentDictionary<string, IConfigEntry>();

        public ConfigTracker(string measurement)
        {
            m_Measurement = measurement;
        }

        public int PendingCount
        {
            get { return m_Pending.Count; }
        }

        public bool HasPending
        {
            get { return m_Pending.Count > 0; }
        }

        public void Submit(string id, IConfigEntry entry)
        {
            IConfigEntry previous;
            // If the entry equals the last written one, it is not queued. If the id has never been
            // written, it is always queued.
            if (m_Published.TryGetValue(id, out previous) && entry.SameAs(previous))
                return;
            m_Pending[id] = entry;
        }

        /// <summary>Appends pending lines; the caller sends them and then calls MarkWritten.</summary>
        public int AppendPending(StringBuilder builder, long timestamp, List<KeyValuePair<string, IConfigEntry>> written)
        {
            int lines = 0;
            // Nothing is removed from the pending set here. Each rendered pair is added to
            // written, so that MarkWritten can later confirm exactly what was sent.
            foreach (KeyValuePair<string, IConfigEntry> item in m_Pending)
            {
                builder.Append(m_Measurement).Append(',');
                item.Value.AppendTags(builder);
                builder.Append(' ');
                item.Value.AppendFields(builder);
                // Each line has the form measurement,tag fields timestamp followed by a newline,
                // for example m,queueId=Q1 description="A",shortCode="B",supGroup="" 42.
                builder.Append(' ').Append(timestamp.ToString(CultureInfo.InvariantCulture)).Append('\n');
                lines++;
                written.Add(item);
            }
            return lines;
        }

        /// <summary>Called only after the request succeeded, so a failure loses nothing.</summary>
        public void MarkWritten(List<KeyValuePair<string, IConfigEntry>> written)
        {
            foreach (KeyValuePair<string, IConfigEntry> item in written)
            {
                // The removal through ICollection deletes the pending item only while it still
                // holds the same key and value. The entry classes do not override Equals, so the
                // value must be the same object. An entry submitted during the send therefore
                // stays pending and is sent next time.
                m_Published[item.Key] = item.Value;
                ((ICollection<KeyValuePair<string, IConfigEntry>>)m_Pending).Remove(item);
            }
        }
    }
}
