/*
 * Represents a range of IP addresses and tests whether an address falls in it. A range is held in
 * one of two ways. Inclusive lower and upper byte arrays are built by FromCIDR or the
 * constructors. For an IPv4 address with a dotted mask, FromString instead packs two 32-bit values
 * and leaves the arrays null. First, Last and IsInRange check LowerBytes for null to pick which
 * form to read.
 */
using System;
using System.Net.Sockets;
using System.Net;

namespace ZalriRex.ApplicationServer
{
    /// <summary>Plage d'addresse IP, depuis une adresse IP et un masque (supporte les masques réseau décimaux pointés et CIDR)</summary>
    public class AddressRange
    {

        /// <summary>
        /// Packed dotted-form address and mask, first octet in the low byte; read only when
        /// LowerBytes is null.
        /// </summary>
        private uint m_RangeValue;
        private uint m_MaskValue;
        readonly AddressFamily AddressFamily;
        /// <summary>
        /// Inclusive bounds, one entry per address byte, most significant first; null for a
        /// dotted-mask range.
        /// </summary>
        readonly byte[] LowerBytes;
        readonly byte[] UpperBytes;

        /// <summary>parse la plage depuis une chaîne</summary>
        static public AddressRange FromString(string addrMask)
        {
            // Input must be "address/mask" with exactly one slash, otherwise FormatException.
            string[] splitValues = addrMask.Split('/');
            if (splitValues.Length != 2)
                throw new FormatException();
            //CIDR address
            string[] strMaskValues = splitValues[1].Split('.');
            if (strMaskValues.Length == 1)
                return FromCIDR(IPAddress.Parse(splitValues[0]), Int32.Parse(splitValues[1]));
            else if (strMaskValues.Length == 4)
            {
                AddressRange ipAddressRange = new AddressRange();
                byte[] bytes = IPAddress.Parse(splitValues[0]).GetAddressBytes();
                for (int i = 0; i < 4; i++)
                {
                    ipAddressRange.m_RangeValue |= (uint)bytes[i] << (i * 8);
                    ipAddressRange.m_MaskValue |= (uint)Convert.ToByte(strMaskValues[i]) << (i * 8);
                }
                return ipAddressRange;
            }
            else
                throw new FormatException();
        }

        private AddressRange()
        {
        }

        /// <summary>génère une plage depuis une adresse et un masque de bits (CIDR)</summary>
        static public AddressRange FromCIDR(IPAddress address, int bits)
        {
            // Walks the address bytes from the most significant, consuming the prefix length 8
            // bits per byte.
            byte[] data = address.GetAddressBytes();
            byte[] lower = new byte[data.Length];
            byte[] higher = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                if (bits > 0)
                {
                    if (bits >= 8)
                    {
                        lower[i] = higher[i] = data[i];
                        bits -= 8;
                    }
                    else
                    {
                        byte mask = (byte)~(byte)(Math.Pow(2, 8 - bits) - 1);
                        lower[i] = (byte)(data[i] & mask);
                        higher[i] = (byte)(lower[i] | ~mask);
                        bits = 0;
                    }
                }
                else
                {
                    // Bytes past the prefix cover 0 to 255; the lower byte stays 0 from
                    // allocation.
                    higher[i] = 255;
                }
            }
            return new AddressRange(address.AddressFamily, lower, higher);
        }

        /// <summary>génère une plage depuis deux addresses limites</summary>
        public AddressRange(IPAddress lower, IPAddress upper)
        {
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

        /// <summary>première adresse IP</summary>
        public IPAddress First
        {
            // IPAddress(long) takes the low byte as the first octet, matching the packing; address
            // AND mask is the network start.
            get { return LowerBytes == null ? new IPAddress(m_RangeValue & m_MaskValue) : new IPAddress(LowerBytes); }
        }

        /// <summary>dernière adresse IP</summary>
        public IPAddress Last
        {
            get { return UpperBytes == null ? new IPAddress(m_RangeValue | ~m_MaskValue) : new IPAddress(UpperBytes); }
        }


        /// <summary>vrai si l'adresse IP est dans la plage</summary>
        public bool IsInRange(IPAddress address)
        {
            // A dotted-mask range (no bounds): the address masked must equal the range masked.
            if (LowerBytes == null)
            {
                // The packed form holds only IPv4, so other families are out of range.
                if (address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                    return false;
                byte[] b = address.GetAddressBytes();
                uint value = (uint)(b[0] | b[1] << 8 | b[2] << 16 | b[3] << 24);
                return (value & m_MaskValue) == (m_RangeValue & m_MaskValue);
            }

            if (address.AddressFamily != AddressFamily)
                return false;

            byte[] addressBytes = address.GetAddressBytes();

            bool lowerBoundary = true, upperBoundary = true;

            // Each flag stays true while every byte so far equals that bound. Once the address is
            // strictly inside a bound at some byte, later bytes cannot break it. The loop stops
            // when neither bound is still tight.
            for (int i = 0; i < LowerBytes.Length && (lowerBoundary || upperBoundary); i++)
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
