/*
 * Holds a contiguous span of addresses as its lowest and highest address bytes and decides
 * membership by comparing an address byte by byte from the most significant end. A range comes
 * from an "address/mask" string in dotted-mask or prefix-length form, from an address with a
 * prefix length, or from two explicit bounds. An address of another family is never in range.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace ZalriRex.ApplicationServer
{
	/// <summary>
	///   Represents a range of IP Addresses.
	/// </summary>
	public class AddressRange
	{
		/// <summary>
		/// Address and mask packed with byte i at bits i*8; only the dotted-mask path of FromString
		/// fills them.
		/// </summary>
		private uint m_RangeValue;
		private uint m_MaskValue;
		private readonly AddressFamily AddressFamily;
		private readonly byte[] LowerBytes;
		private readonly byte[] UpperBytes;

		public static AddressRange FromString(string addrMask)
		{
			// Decode the string that contains the CIDR and convert it to an AddressRange.
			// There are two common ways of specifying a CIDR range:
			//	- in the older, pre-CIDR format as a 32-bit integer address and 32-bit subnet mask.
			//  - in CIDR notation as a 32-bit integer address and then the number of significant bits as an integer.
			// The format used is decided by the number of periods (".") present in the string.
			// The pre-CIDR format will have 4 octets representing 4 bytes in the address, while the
			// CIDR format will have only three bytes representing the significant part and a value
			// up to 32 representing the number of bits in the mask.

			string[] parts = addrMask.Split('/');
			if (parts.Length != 2)
				throw new FormatException();

			string[] bits = parts[1].Split('.');
			// One piece after the slash is read as a prefix length and four dotted pieces as a
			// mask; any other count throws FormatException.
			if (bits.Length == 1)
			{
				// CIDR Range
				return AddressRange.FromCIDR(IPAddress.Parse(parts[0]), Int32.Parse(parts[1]));
			}
			else if (bits.Length == 4)
			{
				IPAddress address = IPAddress.Parse(parts[0]);
				byte[] b = address.GetAddressBytes();
				byte[] lower = new byte[4];
				byte[] upper = new byte[4];
				// The range keeps these two arrays, so filling them in the loop below sets its
				// bounds.
				AddressRange range = new AddressRange(address.AddressFamily, lower, upper);

				for (int i = 0; i < 4; i++)
				{
					range.m_RangeValue |= ((uint) b[i]) << (i * 8);
					range.m_MaskValue |= ((uint) Convert.ToByte(bits[i])) << (i * 8);
					lower[i] = (byte) (b[i] & Convert.ToByte(bits[i]));
					upper[i] = (byte) (b[i] | ~Convert.ToByte(bits[i]));
				}

				return range;
			}
			else
			{
				throw new FormatException();
			}

		}

		private AddressRange()
		{ }

		public static AddressRange FromCIDR(IPAddress address, int bits)
		{
			byte[] first = address.GetAddressBytes();
			byte[] last = new byte[first.Length];
			byte[] mask = new byte[first.Length];
			int i;

			for (i = 0; i < first.Length; i++)
			{
				if (bits > 0)
				{
					byte subnet;
					if (bits >= 8)
					{
						last[i] = mask[i] = first[i];
						bits -= 8;
					}
					else
					{
						// Keeps the top remaining bits of the byte; with 4 bits left, 2^4-1 = 15
						// and the subnet byte is 0xF0.
						subnet = (byte) ~(byte) (Math.Pow(2, 8 - bits) - 1);
						last[i] = (byte) (first[i] & subnet);
						mask[i] = (byte) (last[i] | ~subnet);

						bits = 0;
					}
				}
				else
				{
					mask[i] = 0xff;
				}
			}

			return new AddressRange(address.AddressFamily, last, mask);
		}

		public AddressRange(IPAddress lower, IPAddress upper) 
		{
			System.Diagnostics.Debug.Assert(lower.AddressFamily == upper.AddressFamily);

			AddressFamily = lower.AddressFamily;
			LowerBytes = lower.GetAddressBytes();
			UpperBytes = upper.GetAddressBytes();
		}

		internal AddressRange(AddressFamily addressFamily, byte[] lower, byte[] upper) 
		{
			AddressFamily = addressFamily;
			LowerBytes = lower;
			UpperBytes = upper;
		}

		public IPAddress First
		{
			get { return new IPAddress(LowerBytes); }
		}

		public IPAddress Last
		{
			get { return new IPAddress(UpperBytes); }
		}

		public bool IsInRange(IPAddress address)
		{
			if (address.AddressFamily != AddressFamily)
			{
				return false;
			}

			byte[] addressBytes = address.GetAddressBytes();

			int i;
            
			bool lowerBoundary = true, upperBoundary = true;

			// Once a byte lies strictly between the bounds, both flags drop, later bytes no longer
			// matter, and the loop ends with the address in range.
			for (i = 0; i < LowerBytes.Length && (lowerBoundary || upperBoundary); i++)
			{
				if ((lowerBoundary && addressBytes[i] < LowerBytes[i]) ||
				    (upperBoundary && addressBytes[i] > UpperBytes[i]))
				{
					return false;
				}

				lowerBoundary &= (addressBytes[i] == LowerBytes[i]);
				upperBoundary &= (addressBytes[i] == UpperBytes[i]);
			}

			return true;
		}
	}
}
