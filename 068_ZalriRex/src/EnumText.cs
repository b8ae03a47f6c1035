using System;
using System.Collections.Generic;
using System.Reflection;

namespace ZalriRex
{
    /// <summary>
    /// The text of an enum value with one name a value: the name declared first for it (the other
    /// spellings of the value are there for the code that reads them). A [Flags] value that no name
    /// holds reads as the names of its parts, as "Voice, Chat". Enum.ToString under Mono writes
    /// every zero-valued name of a [Flags] enum into the text of each of its values.
    /// </summary>
    public static class EnumText
    {
        public static string Of(Enum value)
        {
            ulong bits = Convert.ToUInt64(value);
            var parts = new SortedDictionary<ulong, string>();
            foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                ulong named = Convert.ToUInt64(field.GetValue(null));
                if (named == bits)
                    return field.Name;
                if (named != 0 && (bits & named) == named && !parts.ContainsKey(named))
                    parts.Add(named, field.Name);
            }
            var names = new List<string>();
            foreach (KeyValuePair<ulong, string> part in parts)
            {
                if ((bits & part.Key) == part.Key)
                {
                    names.Add(part.Value);
                    bits &= ~part.Key;
                }
            }
            return bits == 0 && names.Count > 0 ? string.Join(", ", names) : value.ToString("D");
        }
    }
}
