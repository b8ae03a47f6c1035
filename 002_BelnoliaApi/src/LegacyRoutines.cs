/*
 * Extension methods that map three enum types to a string name and an integer index. CRIVIR values
 * keep their plain enum name, AtAt values gain an "@@" prefix, and XCR values gain an "x-cr-"
 * prefix. XCR indices are shifted so that they start after the CRIVIR range.
 */
using System;

namespace Belnolia.Api
{
    internal static class LegacyCRIVIRNamingExtensions
    {
        public static string ToName(this LegacyCRIVIRNaming crivr)
        {
            return crivr.ToString();
        }

        public static int ToIndex(this LegacyCRIVIRNaming crivr)
        {
            return (int)crivr;
        }
    }

    internal static class LegacyAtAtNamingExtensions
    {
        public static string ToName(this LegacyAtAtNaming atat)
        {
            return "@@" + atat.ToString();
        }

        public static int ToIndex(this LegacyAtAtNaming atat)
        {
            return (int)atat;
        }
    }

    internal static class LegacyXCRNamingExtensions
    {
        public static string ToName(this LegacyXCRNaming xcr)
        {
            return "x-cr-" + xcr.ToString();
        }

        public static int ToIndex(this LegacyXCRNaming xcr)
        {
            // The offset is the number of names in LegacyCRIVIRNaming. For example, with four
            // CRIVIR names, XCR value 0 maps to index 4.
            return (int)xcr + Enum.GetNames(typeof(LegacyCRIVIRNaming)).Length;
        }
    }
}
