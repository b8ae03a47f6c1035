/*
 * Loads a block of string data from a resource embedded in the running assembly and reads
 * length-prefixed UTF-16 strings out of it by byte offset. The static constructor fills Data once,
 * before GetString is first used.
 */
using System;
using System.Reflection;
using System.IO;
using System.Text;

namespace A {
	internal class EmbeddedStrings {
		internal static readonly byte[] Data; // Strings data
		static EmbeddedStrings() {
			if(Data == null) { // Are strings embedded?
				// The Base64 text is decoded to UTF-8 to get the manifest resource name. The
				// stream is passed with 97L to YD.J, whose result becomes Data.
				string resourceName = "Q1JBcHBTZXJ2ZXIk";
				byte[] nameBytes = Convert.FromBase64String(resourceName);
				resourceName = Encoding.UTF8.GetString(nameBytes,0,nameBytes.Length); // Name of resource
				Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
				Data = YD.J(97L,stream);
			}
		}

		internal static string GetString(int offset) {
			int length = 0;

			// The top bits of the first byte choose the prefix width. 0xxxxxxx is a 7-bit length,
			// 10xxxxxx gives 14 bits over two bytes, and 11xxxxxx gives 30 bits over four bytes.
			// For example, 0x81 0x02 gives (0x01<<8)|0x02 = 258.
			if((Data[offset] & 0x80) == 0) { // 1 byte length
				length = Data[offset];
				++offset;
			} else if((Data[offset] & 0x40) == 0) { // 2 bytes length
				length = (Data[offset] & ~0x80) << 8;
				length |= Data[offset + 1];
				offset += 2;
			} else { // 4 bytes length
				length = (Data[offset] & ~0xC0) << 24;
				length |= Data[offset + 1] << 16;
				length |= Data[offset + 2] << 8;
				length |= Data[offset + 3];
				offset += 4;
			}
			
			if(length < 1) {
				return string.Empty;
			}

			// Length counts bytes, not characters, so 258 bytes decode to 129 UTF-16 chars.
			string text = Encoding.Unicode.GetString(Data,offset,length);
			return string.Intern(text);
		}
	}
}
