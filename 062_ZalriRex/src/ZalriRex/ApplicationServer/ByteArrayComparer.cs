/*
 * Orders byte arrays for non-generic collections: a shorter array sorts before a longer one, and
 * arrays of equal length are compared byte by byte as unsigned values.
 */
namespace ZalriRex.ApplicationServer
{
	using System;
	using System.Collections;
	using System.Collections.Generic;


	internal class ByteArrayComparer : IComparer
	{
		public ByteArrayComparer()
		{
		}

		public int Compare(object x, object y)
		{
			byte[] bx = x as byte[];
			byte[] by = y as byte[];
			// A null or non-byte-array on either side gives -1, whichever argument it is.
			if (bx == null || by == null)
			{
				return -1;
			}
			if (bx.Length < by.Length)
			{
				return -1;
			}
			if (bx.Length > by.Length)
			{
				return 1;
			}
			int bcompare = 0;
			for (int i=0; i<bx.Length; i++)
			{
				bcompare = bx[i].CompareTo(by[i]);
				if (bcompare != 0)
				{
					return bcompare;
				}
			}
			return 0;
		}
	}
}
