/*
 * Loads one embedded manifest resource into a static byte array once per AppDomain and serves
 * strings from it by byte offset. Each entry is a length prefix followed by that many bytes of
 * UTF-16 text.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
namespace StringResources
{
	/// <summary>
	/// Holds the string table loaded from an embedded resource.
	/// </summary>
	internal class StringTable
	{
        internal static readonly byte[] Data;

        static StringTable()
        {
            if (Data == null)
            {
                // The resource name is stored as Base64 and converted back to UTF-8 text before
                // the lookup.
                string resourceName = "RGF0YU1hbmFnZXIk";
                byte[] nameBytes = Convert.FromBase64String(resourceName);
                resourceName = System.Text.Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
                Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                Data = HP.J(97L, stream);
            }
        }

		public StringTable()
		{
		}

		internal static string GetString(int offset)
		{
			int length = 0;
			// The top bits of the first byte select the prefix size. A clear high bit means a
			// 1-byte length: 0x0A gives 10 bytes, which is 5 characters. 0x81 0x00 gives (0x01 <<
			// 8) = 256 bytes after a 2-byte prefix. Both top bits set means a 4-byte prefix with
			// those two bits masked off.
			if ((StringTable.Data[offset] & 128) == 0)
			{
				length = StringTable.Data[offset];
				offset = offset + 1;
			}
			else if ((StringTable.Data[offset] & 64) == 0)
			{
				length = (StringTable.Data[offset] & -129) << 8;
				length |= StringTable.Data[offset + 1];
				offset = offset + 2;
			}
			else
			{
				length = (StringTable.Data[offset] & -193) << 24;
				length |= StringTable.Data[offset + 1] << 16;
				length |= StringTable.Data[offset + 2] << 8;
				length |= StringTable.Data[offset + 3];
				offset = offset + 4;
			}
			if (length < 1)
			{
				return string.Empty;
			}
			// The length counts bytes, not characters. Interning makes equal strings share one
			// instance.
			string s = Encoding.Unicode.GetString(StringTable.Data, offset, length);
			return string.Intern(s);
		}
	}
}
