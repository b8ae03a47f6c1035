/*
 * Converts phone numbers held in international form without a "+" to and from other formats,
 * through one shared instance. It mirrors the "+" engine: converting towards that engine adds the
 * sign, and converting from it strips the sign. Any other format is reached by passing through the
 * "+" form. That is why targets are asked whether they convert from or to GlobalFormatEngine
 * rather than this engine.
 */
using System;

namespace ZalriRex.Admin
{
    /// <summary>Format international, avec code international mais pas de +</summary>
    public class GlobalNoPlusFormatEngine : INumberFormatEngine
    {
        /// <summary>singleton</summary>
        public static GlobalNoPlusFormatEngine Engine { get { return m_Engine; } }

        /// <summary>peut convertir vers</summary>
        public bool CanConvertTo(INumberFormatEngine format) { return (format is GlobalFormatEngine || format is GlobalNoPlusFormatEngine || (format is NeutralFormatEngine) || format.CanConvertFrom(GlobalFormatEngine.Engine)); }

        /// <summary>peut convertir depuis</summary>
        public bool CanConvertFrom(INumberFormatEngine format) { return (format is GlobalFormatEngine || format is GlobalNoPlusFormatEngine || (format is NeutralFormatEngine) || format.CanConvertTo(GlobalFormatEngine.Engine)); }

        /// <summary>convertit le format</summary>
        public string ConvertTo(string phone, INumberFormatEngine format)
        {
            // Same format or neutral: no change is needed.
            if (format is GlobalNoPlusFormatEngine || (format is NeutralFormatEngine)) return phone;
            else if (format is GlobalFormatEngine)
            {
                if (phone.StartsWith("+")) return phone;
                // The sign is added only if missing, so "+4412345" is not doubled. A null phone
                // throws on StartsWith.
                return "+" + phone;
            }
            else if (format.CanConvertFrom(GlobalFormatEngine.Engine))
                return format.ConvertFrom(ConvertTo(phone, GlobalFormatEngine.Engine), GlobalFormatEngine.Engine);
            // Null means no path exists between the two formats.
            return null;
        }
        /// <summary>convertit depuis le format</summary>
        public string ConvertFrom(string phone, INumberFormatEngine format)
        {
            if (format is GlobalNoPlusFormatEngine || (format is NeutralFormatEngine)) return phone;
            else if (format is GlobalFormatEngine)
            {
                // One leading "+" is stripped: "+4412345" gives "4412345".
                if (phone.StartsWith("+")) return phone.Substring(1);
                return phone;
            }
            else if (format.CanConvertTo(GlobalFormatEngine.Engine))
                return ConvertFrom(format.ConvertTo(phone, GlobalFormatEngine.Engine), GlobalFormatEngine.Engine);
            // Null when the source format cannot produce the "+" form.
            return null;
        }
        /// <summary>description</summary>
        public string Description { get { return "Global no plus"; } }
        /// <summary>
        /// Single shared instance returned by Engine.
        /// </summary>
        static private GlobalNoPlusFormatEngine m_Engine = new GlobalNoPlusFormatEngine();

    }
}
