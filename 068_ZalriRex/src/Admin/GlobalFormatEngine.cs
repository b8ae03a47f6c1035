/*
 * Converts phone numbers held in international form with a leading "+" to and from other number
 * formats, through one shared instance. The "no plus" format differs only by that sign, so it is
 * handled by adding or removing it. The neutral format passes strings through unchanged. Any other
 * format is reached by asking it whether it handles the "+" form and letting it do the conversion.
 */
using System;

namespace ZalriRex.Admin
{
    /// <summary>Format international, avec un + suivi du code international</summary>
    public class GlobalFormatEngine : INumberFormatEngine
    {
        /// <summary>singleton</summary>
        public static GlobalFormatEngine Engine { get { return m_Engine; } }

        /// <summary>peut convertir vers</summary>
        public bool CanConvertTo(INumberFormatEngine format) { return (format is GlobalFormatEngine || format is GlobalNoPlusFormatEngine || (format is NeutralFormatEngine) || format.CanConvertFrom(GlobalFormatEngine.Engine)); }

        /// <summary>peut convertir depuis</summary>
        public bool CanConvertFrom(INumberFormatEngine format) { return (format is GlobalFormatEngine || format is GlobalNoPlusFormatEngine || (format is NeutralFormatEngine) || format.CanConvertTo(GlobalFormatEngine.Engine)); }

        /// <summary>convertit le format</summary>
        public string ConvertTo(string phone, INumberFormatEngine format)
        {
            // Same format or neutral needs no change; the string is returned as is, null included.
            if (format is GlobalFormatEngine || (format is NeutralFormatEngine)) return phone;
            else if (format is GlobalNoPlusFormatEngine)
            {
                // Only one leading "+" is removed: "+4412345" becomes "4412345", and a string
                // without it is returned unchanged. A null phone throws here.
                if (phone.StartsWith("+")) return phone.Substring(1);
                return phone;
            }
            else if (format.CanConvertFrom(GlobalFormatEngine.Engine))
                return format.ConvertFrom(ConvertTo(phone, GlobalFormatEngine.Engine), GlobalFormatEngine.Engine);
            // Returned when no conversion path exists, so callers should check CanConvertTo first
            // or handle null.
            return null;
        }
        /// <summary>convertit depuis le format</summary>
        public string ConvertFrom(string phone, INumberFormatEngine format)
        {
            // Same format or neutral: the input is returned unchanged.
            if (format is GlobalFormatEngine || (format is NeutralFormatEngine)) return phone;
            else if (format is GlobalNoPlusFormatEngine)
            {
                if (phone.StartsWith("+")) return phone;
                // "4412345" becomes "+4412345"; the check above keeps a second sign from being
                // added.
                return "+" + phone;
            }
            else if (format.CanConvertTo(GlobalFormatEngine.Engine))
                return ConvertFrom(format.ConvertTo(phone, GlobalFormatEngine.Engine), GlobalFormatEngine.Engine);
            return null;
        }
        /// <summary>description</summary>
        public string Description { get { return "Global"; } }
        /// <summary>
        /// Created once at type initialization and handed out by Engine.
        /// </summary>
        static private GlobalFormatEngine m_Engine = new GlobalFormatEngine();

    }
}
