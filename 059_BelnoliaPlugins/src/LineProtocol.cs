using System;
using System.Globalization;
using System.Text;

namespace Belnolia.Plugins
{
    /// <summary>
    /// Manual construction of InfluxDB line-protocol lines.
    ///  - In measurement names, tag keys and tag values, commas, equals signs and spaces are
    ///    escaped with a backslash.
    ///  - In string fields, backslashes and double quotes are escaped, and line breaks are
    ///    replaced by spaces.
    /// </summary>
    internal static class LineProtocol
    {
        /// <summary>Measurement names, tag keys and tag values.</summary>
        public static string EscapeTag(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            // Unescaped, a comma, equals sign or space would end the measurement, tag key or tag
            // value early. Null and empty both become an empty string.
            return value
                .Replace(",", "\\,")
                .Replace("=", "\\=")
                .Replace(" ", "\\ ");
        }

        /// <summary>
        /// String fields, including config ones.
        /// </summary>
        public static string EscapeStringField(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            // Backslashes go first; escaping them after the quotes would double the backslashes
            // just added. A raw line break would end the line-protocol line.
            return value
                .Replace("\\", "\\\\")
                .Replace("\"", "\\\"")
                .Replace("\r", " ")
                .Replace("\n", " ");
        }

        public static void AppendStringField(StringBuilder builder, string name, string value)
        {
            builder.Append(name).Append("=\"").Append(EscapeStringField(value)).Append('"');
        }

        /// <summary>Integer fields carry an i; without it InfluxDB stores them as float.</summary>
        public static void AppendIntegerField(StringBuilder builder, string name, long value)
        {
            builder.Append(name).Append('=').Append(value.ToString(CultureInfo.InvariantCulture)).Append('i');
        }

        public static void AppendFloatField(StringBuilder builder, string name, double value)
        {
            // At most three decimals, with trailing zeros dropped and an invariant decimal point:
            // 2.50 gives 2.5, 1.23456 gives 1.235, 2.0 gives 2.
            builder.Append(name).Append('=').Append(value.ToString("0.###", CultureInfo.InvariantCulture));
        }

        public static void AppendBooleanField(StringBuilder builder, string name, bool value)
        {
            builder.Append(name).Append('=').Append(value ? "true" : "false");
        }

        public static void AppendTypedField(StringBuilder builder, string name, double value, FieldType type)
        {
            switch (type)
            {
                case FieldType.Integer:
                    // Math.Round rounds halves to even: 2.5 becomes 2, 3.5 becomes 4.
                    AppendIntegerField(builder, name, (long)Math.Round(value));
                    break;
                case FieldType.Boolean:
                    // Any non-zero value, negative included, is written as true.
                    AppendBooleanField(builder, name, value != 0);
                    break;
                default:
                    AppendFloatField(builder, name, value);
                    break;
            }
        }
    }
}
