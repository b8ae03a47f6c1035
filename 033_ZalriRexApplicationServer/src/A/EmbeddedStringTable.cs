/*
 * Fills the static Data array once from a manifest resource passed through HG.J, then GetString
 * reads length-prefixed UTF-16 strings from it by byte offset and interns each result.
 */
using System;

namespace A
{
internal class EmbeddedStringTable
{
    internal static readonly byte[] Data;

    static EmbeddedStringTable()
    {
        if (EmbeddedStringTable.Data == null)
        {
            string text = "Q1JEZWZhdWx0Q29udHJvbGxlciQ=";
            byte[] bytes = System.Convert.FromBase64String(text);
            text = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            System.IO.Stream manifestResourceStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(text);
            EmbeddedStringTable.Data = HG.J(97L, manifestResourceStream);
        }
    }

    internal static string GetString(int offset)
    {
        int length = 0;
        // The high bits pick the prefix size: 0 gives one byte (0–127), 10 gives two bytes with a
        // 14-bit length (0x81 0x02 gives (1<<8)|2 = 258), and 11 gives four bytes with a 30-bit
        // length.
        if ((EmbeddedStringTable.Data[offset] & 128) == 0)
        {
            length = EmbeddedStringTable.Data[offset];
            offset++;
        }
        else if ((EmbeddedStringTable.Data[offset] & 64) == 0)
        {
            length = (EmbeddedStringTable.Data[offset] & 127) << 8;
            length |= EmbeddedStringTable.Data[offset + 1];
            offset += 2;
        }
        else
        {
            length = (EmbeddedStringTable.Data[offset] & 63) << 24;
            length |= EmbeddedStringTable.Data[offset + 1] << 16;
            length |= EmbeddedStringTable.Data[offset + 2] << 8;
            length |= EmbeddedStringTable.Data[offset + 3];
            offset += 4;
        }
        if (length < 1)
        {
            return string.Empty;
        }
        // The length counts bytes, not characters, so 258 bytes decode to 129 UTF-16 characters.
        string @string = System.Text.Encoding.Unicode.GetString(EmbeddedStringTable.Data, offset, length);
        // Interning makes repeated reads of the same text return one shared instance.
        return string.Intern(@string);
    }
}
}
