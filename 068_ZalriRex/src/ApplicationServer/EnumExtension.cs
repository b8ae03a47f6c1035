/*
 * Yields each single-bit member of the enum that is set in input. The test x & (~x + 1) keeps the
 * lowest set bit, so 6 gives 2 and is skipped, and zero is excluded.
 */
using System;
using System.Collections.Generic;

namespace ZalriRex.ApplicationServer
{
    public static class EnumExtension
    {
        public static IEnumerable<Enum> ToEnumerable(this Enum input)
        {
            foreach (Enum value in Enum.GetValues(input.GetType()))
            {
                var numVal = Convert.ToInt64(value);
                if (input.HasFlag(value) && numVal != 0 && (numVal & (~numVal + 1)) == numVal)
                    yield return value;
            }
        }
    }
}
