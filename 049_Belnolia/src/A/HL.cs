/*
 * Loads a byte table once from an embedded resource, whose name is stored Base64-encoded, passes
 * it through GL.J, and reads length-prefixed UTF-16 strings from it by offset. The static
 * constructor fills Data before GetString can run, and each result is interned.
 */
using System;
using System.Text;
using System.Reflection;
using System.IO;

namespace A {
	using A;

	class HL {
		internal static readonly byte[] Data;
	static HL() {
	if (HL.Data == null) {
	string str = "Q1JOaXh4aXNDbGllbnQk";
	byte[] bytes = Convert.FromBase64String(str);
	str = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
	Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(str);
	HL.Data = GL.J(97L, resourceStream);
	}
	}

	public HL() {
	}

	internal static string GetString(int offset) {
	int length = 0;
	// A first byte below 128 is the length itself. A byte of form 10xxxxxx starts a two-byte
	// length, and 11xxxxxx starts a four-byte one. For example, 0x81 0x04 gives (1 << 8) | 4 = 260
	// bytes.
	if ((HL.Data[offset] & 128) == 0) {
	length = (int)HL.Data[offset];
	++offset;
	} else if ((HL.Data[offset] & 64) == 0) {
	length = (int)(((int)HL.Data[offset] & -129) << 8);
	length |= (int)HL.Data[offset + 1];
	offset += 2;
	} else {
	length = (int)((int)((int)HL.Data[offset] & -193) << 24);
	length |= (int)HL.Data[offset + 1] << 16;
	length |= (int)HL.Data[offset + 2] << 8;
	length |= (int)HL.Data[offset + 3];
	offset += 4;
	}
	if (length < 1)
	return string.Empty;
	string text = Encoding.Unicode.GetString(HL.Data, offset, length);
	return string.Intern(text);
	}

	}
}
