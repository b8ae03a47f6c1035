/*
 * StringTable keeps one byte buffer, loaded once from an embedded resource, and GetString reads
 * length-prefixed UTF-16 strings out of it at a given byte offset.
 */
namespace A
{
    internal class StringTable
    {
        #region get mg data
        internal static readonly byte[] Data = null;

        static StringTable()
        {
            if (null == Data)
            {
                // The resource name is stored Base64-encoded and is decoded to UTF-8 text before
                // the lookup.
                string resourceName = "Q1JIdHRwU2VydmVyJA==";

                byte[] bytes = System.Convert.FromBase64String(resourceName);
                resourceName = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);

                System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);

                // The resource stream is passed to MJ.J together with 97L, and whatever it returns
                // becomes the table for every later GetString call.
                Data = MJ.J(97L, stream);
            }
        }
        #endregion

        internal static string GetString(int offset)
        {
            int n = 0;

            // The prefix byte sets the width of the length: top bit clear gives one byte (0..127);
            // top bits 10 give two big-endian bytes with bit 7 masked off; 11 gives four bytes
            // with bits 6 and 7 masked off. For example, 0x81 0x00 yields 256.
            if ((StringTable.Data[offset] & 128) == 0)
            {
                n = StringTable.Data[offset];
                offset++;
            }
            else if ((StringTable.Data[offset] & 64) == 0)
            {
                n = (StringTable.Data[offset] & -129) << 8;
                n |= StringTable.Data[offset + 1];

                offset += 2;
            }
            else
            {
                n = (StringTable.Data[offset] & -193) << 24;

                n |= StringTable.Data[offset + 1] << 16;
                n |= StringTable.Data[offset + 2] << 8;
                n |= StringTable.Data[offset + 3];

                offset += 4;
            }

            // n counts bytes, not characters, so 10 decodes to five UTF-16 characters; interning
            // makes repeated reads of one entry share a single instance.
            if (n < 1)
                return string.Empty;

            string s = System.Text.Encoding.Unicode.GetString(StringTable.Data, offset, n);

            return string.Intern(s);
        }
    }
}
