/*
 * Describes the reportable measurements and holds their live and per-period state. A FieldSpec
 * maps one dictionary value to a field, with a treatment, a type, a scope and optional transforms.
 * MeasurementSpec numbers its fields into slots and groups them by data key. FieldMask and
 * FieldPlan choose, per measurement, which slots are written. Each entity's raw values and its
 * staged and published transform results are kept in EntityValues, indexed by slot.
 * PeriodAccumulator collects one entity's statistics for one history period, HistoryState holds
 * those per bucket, and MeasurementState ties everything together and carries history state over
 * when buckets are reconfigured.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Belnolia.Plugins
{
    /// <summary>
    /// One reportable field.
    /// </summary>
    internal class FieldSpec
    {
        public readonly string Name;
        /// <summary>
        /// Several fields may share one data key. MeasurementSpec returns all of them together from
        /// ForDataKey.
        /// </summary>
        public readonly string DataKey;
        public readonly int Index;
        public readonly FieldTreatment Treatment;
        public readonly FieldType Type;
        public readonly FieldScope Scope;

        /// <summary>
        /// Fields that are not written unless they are enabled.
        /// </summary>
        private bool m_OffByDefaultRealtime;
        private bool m_OffByDefaultHistory;

        /// <summary>
        /// Set by the MeasurementSpec constructor to the field's array position. If one instance is
        /// given to two specs, it keeps the position from the last spec built.
        /// </summary>
        public int Slot;

        /// <summary>
        /// Marks the field as off by default in both realtime and history. It returns the same
        /// instance so the call can be chained onto the constructor.
        /// </summary>
        public FieldSpec OffByDefault()
        {
            m_OffByDefaultRealtime = true;
            m_OffByDefaultHistory = true;
            return this;
        }

        /// <summary>
        /// A field that is off by default in the history buckets only.
        /// </summary>
        public FieldSpec OffByDefaultInHistory()
        {
            m_OffByDefaultHistory = true;
            return this;
        }

        /// <summary>Whether a field is in the realtime bucket by default.</summary>
        public bool DefaultRealtime
        {
            // A HistoryOnly field is never a realtime default, whether or not it was marked off by
            // default.
            get { return InRealtime && !m_OffByDefaultRealtime; }
        }

        /// <summary>Whether a field is in the history buckets by default.</summary>
        public bool DefaultHistory
        {
            get { return InHistory && !m_OffByDefaultHistory; }
        }

        /// <summary>
        /// How many names a field occupies in a history bucket.
        /// </summary>
        public int HistoryNameCount
        {
            get
            {
                // A string field always occupies one name, whatever its treatment. A numeric
                // Aggregated field occupies 4, Cumulative and Flag fields occupy 2, and any other
                // field occupies 1.
                if (Type == FieldType.String)
                    return 1;
                switch (Treatment)
                {
                    case FieldTreatment.Aggregated: return 4;
                    case FieldTreatment.Cumulative: return 2;
                    case FieldTreatment.Flag: return 2;
                    default: return 1;
                }
            }
        }

        /// <summary>Whether the field is part of the realtime bucket.</summary>
        public bool InRealtime
        {
            get { return Scope != FieldScope.HistoryOnly; }
        }

        /// <summary>Whether the field is part of the history buckets.</summary>
        public bool InHistory
        {
            get { return Scope != FieldScope.RealtimeOnly; }
        }

        /// <summary>
        /// The shorter constructors chain down with a null transform and FieldScope.Both.
        /// </summary>
        public FieldSpec(string name, string dataKey, int index, FieldTreatment treatment, FieldType type)
            : this(name, dataKey, index, treatment, type, null)
        {
        }

        public FieldSpec(string name, string dataKey, int index, FieldTreatment treatment,
                         FieldType type, Func<double, DateTime, double> transform)
            : this(name, dataKey, index, treatment, type, transform, FieldScope.Both)
        {
        }

        public FieldSpec(string name, string dataKey, int index, FieldTreatment treatment,
                         FieldType type, Func<double, DateTime, double> transform, FieldScope scope)
        {
            Name = name;
            DataKey = dataKey;
            Index = index;
            Treatment = treatment;
            Type = type;
            m_Transform = transform;
            Scope = scope;
        }

        /// <summary>A string field. It has no raw number to transform.</summary>
        public FieldSpec(string name, string dataKey, int index, FieldTreatment treatment,
                         Func<string, string> textTransform)
        {
            // This constructor never assigns Scope, so it stays at the enum's zero value.
            // m_Transform stays null, so Convert returns the raw number unchanged.
            Name = name;
            DataKey = dataKey;
            Index = index;
            Treatment = treatment;
            Type = FieldType.String;
            m_TextTransform = textTransform;
        }

        /// <summary>
        /// Receives the raw value and the current UTC time, so a result may depend on the moment of
        /// conversion.
        /// </summary>
        private readonly Func<double, DateTime, double> m_Transform;
        private readonly Func<string, string> m_TextTransform;

        /// <summary>Applies the field's transform, defaulting to the raw value.</summary>
        public double Convert(double raw, DateTime nowUtc)
        {
            if (m_Transform != null)
                return m_Transform(raw, nowUtc);
            return raw;
        }

        public string ConvertText(string raw)
        {
            if (m_TextTransform != null)
                return m_TextTransform(raw);
            return raw;
        }
    }

    /// <summary>A reportable measurement, with the entity dictionary fields it is built from.</summary>
    internal class MeasurementSpec
    {
        public readonly string LabelTag;

        public readonly string Measurement;
        public readonly string TagName;
        public readonly string ItemPrefix;
        public readonly FieldSpec[] Fields;

        public MeasurementSpec(string measurement, string tagName, string itemPrefix, FieldSpec[] fields)
            : this(measurement, tagName, itemPrefix, null, fields)
        {
        }

        /// <summary>
        /// Grouped by data key in field order. Dictionary.Add would throw on a second field with
        /// the same key, which is why TryGetValue is checked first.
        /// </summary>
        private readonly Dictionary<string, List<FieldSpec>> m_ByDataKey = new Dictionary<string, List<FieldSpec>>();

        public MeasurementSpec(string measurement, string tagName, string itemPrefix, string labelTag,
                               FieldSpec[] fields)
        {
            Measurement = measurement;
            TagName = tagName;
            ItemPrefix = itemPrefix;
            LabelTag = labelTag;
            Fields = fields;
            for (int i = 0; i < fields.Length; i++)
            {
                // Slot numbers are the array positions 0..n-1. Every per-entity array in
                // EntityValues, PeriodAccumulator and FieldMask is indexed by them.
                fields[i].Slot = i;
                List<FieldSpec> list;
                if (!m_ByDataKey.TryGetValue(fields[i].DataKey, out list))
                {
                    list = new List<FieldSpec>();
                    m_ByDataKey.Add(fields[i].DataKey, list);
                }
                list.Add(fields[i]);
            }
        }

        public int SlotCount
        {
            get { return Fields.Length; }
        }

        /// <summary>
        /// Returns null for an unknown data key, so callers must check. It returns the internal
        /// list itself, not a copy.
        /// </summary>
        public List<FieldSpec> ForDataKey(string dataKey)
        {
            List<FieldSpec> fields;
            if (!m_ByDataKey.TryGetValue(dataKey, out fields))
                return null;
            return fields;
        }

        /// <summary>
        /// A linear ordinal search that returns the first match, or -1 when no field has that name.
        /// </summary>
        public int IndexOfField(string name)
        {
            for (int i = 0; i < Fields.Length; i++)
            {
                if (string.Equals(Fields[i].Name, name, StringComparison.Ordinal))
                    return i;
            }
            return -1;
        }
    }

    /// <summary>
    /// Which fields a measurement writes in the realtime bucket and in the history buckets.
    /// </summary>
    internal class FieldMask
    {
        /// <summary>
        /// Indexed by slot. Each array must be at least as long as the spec's Fields, because Count
        /// reads it at every index.
        /// </summary>
        public readonly bool[] Realtime;
        public readonly bool[] History;

        public FieldMask(bool[] realtime, bool[] history)
        {
            Realtime = realtime;
            History = history;
        }
    }

    /// <summary>
    /// What each measurement writes, by measurement name.
    /// </summary>
    internal class FieldPlan
    {
        /// <summary>
        /// Ordinal comparison, so measurement names differing only in case get separate masks.
        /// </summary>
        private readonly Dictionary<string, FieldMask> m_ByMeasurement =
            new Dictionary<string, FieldMask>(StringComparer.Ordinal);

        /// <summary>Number of measurements whose field choice was overridden.</summary>
        public int Overrides;

        /// <summary>The mask for a measurement, or null for its defaults.</summary>
        public FieldMask For(string measurement)
        {
            // Null means no override, and callers then fall back to the measurement's defaults.
            FieldMask mask;
            if (!m_ByMeasurement.TryGetValue(measurement, out mask))
                return null;
            return mask;
        }

        public void Set(string measurement, FieldMask mask)
        {
            m_ByMeasurement[measurement] = mask;
        }

        /// <summary>
        /// Counts the realtime fields, the history fields and the history names a mask writes.
        /// </summary>
        public static void Count(MeasurementSpec spec, FieldMask mask,
                                 out int realtime, out int history, out int historyNames)
        {
            // With a null mask, every field in scope is counted, not only the default ones. For
            // example, an Aggregated numeric field in both scopes plus a history-only string field
            // gives realtime 1, history 2 and historyNames 4+1=5.
            realtime = 0;
            history = 0;
            historyNames = 0;
            for (int i = 0; i < spec.Fields.Length; i++)
            {
                FieldSpec field = spec.Fields[i];
                // The realtime mask entry is read only for fields that are InRealtime, so entries
                // for other fields have no effect.
                if (field.InRealtime && (mask == null || mask.Realtime[i]))
                    realtime++;
                if (!field.InHistory)
                    continue;
                if (mask == null || mask.History[i])
                {
                    history++;
                    historyNames += field.HistoryNameCount;
                }
            }
        }
    }

    /// <summary>
    /// Raw dictionary values for one entity, plus what their transforms produced last time.
    /// </summary>
    internal class EntityValues
    {
        /// <summary>
        /// The raw values, which stay valid only where Present is true.
        /// </summary>
        public readonly double[] Values;
        public readonly string[] Texts;
        public readonly bool[] Present;
        /// <summary>
        /// The transform results last committed. HasPublished tells a real 0 or null apart from a
        /// slot that was never published.
        /// </summary>
        public readonly double[] Published;
        public readonly string[] PublishedTexts;
        public readonly bool[] HasPublished;
        public DateTime LastUpdateUtc;
        public int Dirty;

        // Values staged until the next commit.
        private readonly double[] m_Staged;
        private readonly string[] m_StagedTexts;
        private readonly bool[] m_HasStaged;

        public EntityValues(int slots)
        {
            Values = new double[slots];
            Texts = new string[slots];
            Present = new bool[slots];
            Published = new double[slots];
            PublishedTexts = new string[slots];
            HasPublished = new bool[slots];
            m_Staged = new double[slots];
            m_StagedTexts = new string[slots];
            m_HasStaged = new bool[slots];
        }

        /// <summary>
        /// Staged values stay invisible in Published until CommitStaged. DiscardStaged can drop
        /// them instead, for example when a write fails.
        /// </summary>
        public void Stage(int slot, double value)
        {
            m_Staged[slot] = value;
            m_HasStaged[slot] = true;
        }

        public void StageText(int slot, string value)
        {
            m_StagedTexts[slot] = value;
            m_HasStaged[slot] = true;
        }

        /// <summary>
        /// For each flagged slot, both the number and the text are copied, whichever of them was
        /// staged, and then the flag is cleared. Slots that were not staged keep their earlier
        /// published values.
        /// </summary>
        public void CommitStaged()
        {
            for (int i = 0; i < m_HasStaged.Length; i++)
            {
                if (!m_HasStaged[i])
                    continue;
                Published[i] = m_Staged[i];
                PublishedTexts[i] = m_StagedTexts[i];
                HasPublished[i] = true;
                m_HasStaged[i] = false;
            }
        }

        public void DiscardStaged()
        {
            // Only the flags are cleared. The staged values remain in the arrays but are ignored
            // until staged again.
            Array.Clear(m_HasStaged, 0, m_HasStaged.Length);
        }

        public void Set(int slot, double value)
        {
            // Nothing in these classes sets Present back to false, so a slot counts as present
            // from its first value onward.
            Values[slot] = value;
            Present[slot] = true;
        }

        public void SetText(int slot, string value)
        {
            Texts[slot] = value;
            Present[slot] = true;
        }
    }

    /// <summary>
    /// One entity's activity inside one history period - the running extremes, sums and flag
    /// counts of every field.
    /// </summary>
    internal class PeriodAccumulator
    {
        /// <summary>
        /// Identifies the period being accumulated. Reset replaces it when a new period starts.
        /// </summary>
        public long PeriodEpoch;

        /// <summary>Set when a snapshot is taken.</summary>
        public string EntityId;

        public readonly double[] Last;
        public readonly double[] Min;
        public readonly double[] Max;
        public readonly double[] Sum;
        public readonly long[] Samples;
        public readonly long[] FlagTrue;
        public readonly double[] Delta;
        public readonly string[] LastText;
        /// <summary>
        /// The cumulative counter's last raw value. Reset keeps it, so the first sample of the next
        /// period is measured against the end of the previous one.
        /// </summary>
        public readonly double[] Previous;
        public readonly bool[] HasPrevious;

        public PeriodAccumulator(int slots, long periodEpoch)
        {
            Last = new double[slots];
            Min = new double[slots];
            Max = new double[slots];
            Sum = new double[slots];
            Samples = new long[slots];
            FlagTrue = new long[slots];
            Delta = new double[slots];
            LastText = new string[slots];
            Previous = new double[slots];
            HasPrevious = new bool[slots];
            PeriodEpoch = periodEpoch;
        }

        /// <summary>
        /// Restarts the counting with a new period's key, keeping the cumulative counter's last
        /// value.
        /// </summary>
        public void Reset(long periodEpoch)
        {
            PeriodEpoch = periodEpoch;
            LastEmittedFields = null;
            // Statistics and LastEmittedFields are cleared, while LastText, Previous and
            // HasPrevious are kept.
            Array.Clear(Last, 0, Last.Length);
            Array.Clear(Min, 0, Min.Length);
            Array.Clear(Max, 0, Max.Length);
            Array.Clear(Sum, 0, Sum.Length);
            Array.Clear(Samples, 0, Samples.Length);
            Array.Clear(FlagTrue, 0, FlagTrue.Length);
            Array.Clear(Delta, 0, Delta.Length);
        }

        public void AddText(int slot, string value)
        {
            // Counts as a sample for HasSamples but does not touch the numeric extremes or the
            // sum.
            LastText[slot] = value;
            Samples[slot]++;
        }

        public void Add(int slot, double value, FieldTreatment treatment)
        {
            // Checking Samples first stops the zero-initialised arrays from counting as a real
            // minimum or maximum. For samples 5, 3 and 7 the results are Min 3, Max 7, Sum 15,
            // Samples 3 and Average 5.
            if (Samples[slot] == 0 || value < Min[slot])
                Min[slot] = value;
            if (Samples[slot] == 0 || value > Max[slot])
                Max[slot] = value;
            Last[slot] = value;
            Sum[slot] += value;
            Samples[slot]++;
            // For a Flag field, each non-zero sample counts as true.
            if (treatment == FieldTreatment.Flag && value != 0)
                FlagTrue[slot]++;
            if (treatment == FieldTreatment.Cumulative)
            {
                // Only increases add to Delta. A drop, such as a counter reset, adds nothing but
                // becomes the new base. For 10, 12, 3 and 5 the result is Delta 2+2=4.
                if (HasPrevious[slot] && value > Previous[slot])
                    Delta[slot] += value - Previous[slot];
                Previous[slot] = value;
                HasPrevious[slot] = true;
            }
        }

        public double Average(int slot)
        {
            // Returns 0 when there are no samples, so that nothing is divided by zero.
            if (Samples[slot] <= 0)
                return 0;
            return Sum[slot] / Samples[slot];
        }

        public bool HasSamples
        {
            // True as soon as any slot, numeric or text, has received a sample in this period.
            get
            {
                for (int i = 0; i < Samples.Length; i++)
                {
                    if (Samples[i] > 0)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// A copy of the accumulator, tagged with the entity it belongs to.
        /// </summary>
        public PeriodAccumulator Snapshot(string entityId)
        {
            // Copies every array into new ones, so later Add or Reset calls on the original do not
            // change the copy. EntityId is set only on the copy.
            PeriodAccumulator copy = new PeriodAccumulator(Last.Length, PeriodEpoch);
            copy.EntityId = entityId;
            copy.LastEmittedFields = LastEmittedFields;
            Array.Copy(Last, copy.Last, Last.Length);
            Array.Copy(Min, copy.Min, Min.Length);
            Array.Copy(Max, copy.Max, Max.Length);
            Array.Copy(Sum, copy.Sum, Sum.Length);
            Array.Copy(Samples, copy.Samples, Samples.Length);
            Array.Copy(FlagTrue, copy.FlagTrue, FlagTrue.Length);
            Array.Copy(Delta, copy.Delta, Delta.Length);
            Array.Copy(LastText, copy.LastText, LastText.Length);
            Array.Copy(Previous, copy.Previous, Previous.Length);
            Array.Copy(HasPrevious, copy.HasPrevious, HasPrevious.Length);
            return copy;
        }

        /// <summary>
        /// The field set last written for this entity and period.
        /// </summary>
        public string LastEmittedFields;
    }

    /// <summary>State of one history bucket for one measurement.</summary>
    internal class HistoryState
    {
        public readonly int SlotCount;
        /// <summary>
        /// One accumulator per entity id for the current period.
        /// </summary>
        public readonly ConcurrentDictionary<string, PeriodAccumulator> Accumulators =
            new ConcurrentDictionary<string, PeriodAccumulator>();
        /// <summary>
        /// Accumulators handed over for writing. MeasurementState.Remove does not touch this queue.
        /// </summary>
        public readonly ConcurrentQueue<PeriodAccumulator> Completed =
            new ConcurrentQueue<PeriodAccumulator>();

        public int LastLines;

        public HistoryState(int slotCount)
        {
            SlotCount = slotCount;
        }
    }

    /// <summary>
    /// Everything known about one measurement: the measurement spec, live entity values, and the
    /// per-bucket accumulation state.
    /// </summary>
    internal class MeasurementState
    {
        public readonly MeasurementSpec Spec;
        public readonly ConcurrentDictionary<string, EntityValues> Values =
            new ConcurrentDictionary<string, EntityValues>();
        public HistoryState[] History = new HistoryState[0];
        public readonly ConcurrentDictionary<string, string> Labels =
            new ConcurrentDictionary<string, string>();

        public MeasurementState(MeasurementSpec spec)
        {
            Spec = spec;
        }

        public void ConfigureHistory(BucketSpec[] buckets, BucketSpec[] previous)
        {
            // An old HistoryState is reused only when a bucket has the same name and period. It is
            // matched by index in previous and old, so those two arrays must line up. For example,
            // previous [h1 60 s, h2 300 s] and new [h2 300 s, h3 3600 s] keep h2's state, start h3
            // empty and drop h1.
            HistoryState[] histories = new HistoryState[buckets.Length];
            HistoryState[] old = History;
            for (int i = 0; i < buckets.Length; i++)
            {
                histories[i] = null;
                for (int j = 0; j < previous.Length && j < old.Length; j++)
                {
                    if (string.Equals(previous[j].Name, buckets[i].Name, StringComparison.Ordinal)
                        && previous[j].PeriodSeconds == buckets[i].PeriodSeconds)
                    {
                        histories[i] = old[j];
                        break;
                    }
                }
                // A bucket whose period changed gets a fresh HistoryState, so its accumulated data
                // starts empty.
                if (histories[i] == null)
                    histories[i] = new HistoryState(Spec.SlotCount);
            }
            History = histories;
        }

        public EntityValues GetOrAdd(string entityId)
        {
            EntityValues values;
            // The TryGetValue fast path avoids allocating an EntityValues when the entity already
            // exists. In a race, GetOrAdd returns whichever instance was stored.
            if (Values.TryGetValue(entityId, out values))
                return values;
            return Values.GetOrAdd(entityId, new EntityValues(Spec.SlotCount));
        }

        public void Remove(string entityId)
        {
            // Removes the entity's live values and its accumulator in every history bucket. Its
            // Labels entry and any queued Completed snapshots are left in place.
            EntityValues ignored;
            Values.TryRemove(entityId, out ignored);
            for (int i = 0; i < History.Length; i++)
            {
                PeriodAccumulator accumulator;
                History[i].Accumulators.TryRemove(entityId, out accumulator);
            }
        }
    }
}
