/*
 * Represents a session event as a sequence number plus a list of parameter values, and renders it
 * either as a text line or in a binary layout. All text output goes through FormatAsText, which
 * builds the line once and caches it together with its format. Repeated byte-count and byte-copy
 * calls in the same format therefore reuse one string. The BinaryTLV1 layout is written only
 * through the DataFormatter overload. The other output overloads reject it because its size can't
 * be known in advance.
 */
using System;
using System.Text;

namespace ZalriRex.ApplicationServer
{
    public class BaseSessionEvent : IHttpSessionEvent
    {
        /// <summary>
        /// Assigned by SetSequence from within the assembly. It leads every text line and every
        /// binary record.
        /// </summary>
        private UInt64 m_Sequence;
        private Object[] m_EventData;
        private String m_FormattedData;
        /// <summary>
        /// Null unless a derived class calls SetSwapKey; this class only stores it and exposes it.
        /// </summary>
        private IComparable m_SwapKey;
        private HttpSessionEventFormat m_FormattedFormat;

        protected BaseSessionEvent()
        {
        }

        public BaseSessionEvent(Object eventData)
        {
            m_EventData = new Object[] { eventData };
        }

        /// <summary>
        /// A null array makes the event parameterless: text lines then hold only the sequence, and
        /// the binary layout writes the 255 marker.
        /// </summary>
        public BaseSessionEvent(params Object[] eventData)
        {
            m_EventData = eventData;
        }

        internal void SetSequence(UInt64 sequence)
        {
            m_Sequence = sequence;
        }

        protected void SetSwapKey(IComparable swapKey)
        {
            m_SwapKey = swapKey;
        }

        public UInt64 Sequence
        {
            get
            {
                return m_Sequence;
            }
        }

        public IComparable SwapKey
        {
            get
            {
                return m_SwapKey;
            }
        }

        /// <summary>
        /// Rebuilds only when nothing is cached or the format has changed. With sb null, the line
        /// is built in a fresh builder and cached. With sb given, the line is written straight into
        /// sb and the cache is cleared, so the next call rebuilds. On a cache hit, sb receives the
        /// cached line.
        /// </summary>
        private void FormatAsText(HttpSessionEventFormat format, StringBuilder sb)
        {
            if (m_FormattedData == null || m_FormattedFormat != format)
            {
                m_FormattedFormat = format;
                StringBuilder sb_line = sb ?? new StringBuilder(500);
                sb_line.Append(m_Sequence);
                if (m_EventData != null)
                {
                    // Example: sequence 7 with parameters "a", null and 3 gives "7,a,,3\r\n" in
                    // the plain formats and "7&a&&3\r\n" in UriText. Base64Text writes each value
                    // as Base64 of its UTF-8 text. Any other format, BinaryTLV1 included, yields
                    // just "7\r\n". A null parameter still adds its separator.
                    switch (m_FormattedFormat)
                    {
                        // The text formats of the client applications (event lines of their replies) are
                        // the plain text one.
                        case HttpSessionEventFormat.PlainText:
                        case HttpSessionEventFormat.Compatible:
                        case HttpSessionEventFormat.EventText:
                        case HttpSessionEventFormat.AjaxDiv:
                        case HttpSessionEventFormat.JavaScript:
                        case HttpSessionEventFormat.Command:
                        case HttpSessionEventFormat.FullByteStreamed:
                            for (int i = 0; i < m_EventData.Length; ++i)
                            {
                                sb_line.Append(',');
                                if (m_EventData[i] != null)
                                    sb_line.Append(m_EventData[i].ToString());
                            }
                            break;
                        case HttpSessionEventFormat.Base64Text:
                            for (int i = 0; i < m_EventData.Length; ++i)
                            {
                                sb_line.Append(',');
                                if (m_EventData[i] != null)
                                    sb_line.Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(m_EventData[i].ToString()), Base64FormattingOptions.None));
                            }
                            break;
                        case HttpSessionEventFormat.UriText:
                            for (int i = 0; i < m_EventData.Length; ++i)
                            {
                                sb_line.Append('&');
                                if (m_EventData[i] != null)
                                    sb_line.Append(Uri.EscapeDataString(m_EventData[i].ToString()));
                            }
                            break;
                        default:
                            break;
                    }
                }
                sb_line.Append("\r\n");
                if (sb == null)
                    m_FormattedData = sb_line.ToString();
                else
                    m_FormattedData = null;
            }
            else if (sb != null)
            {
                sb.Append(m_FormattedData);
            }
        }

        /// <summary>
        /// Builds and caches the line, then returns its UTF-8 length, which a caller can use to
        /// size the array passed to Format.
        /// </summary>
        public Int32 GetFormattedByteCount(HttpSessionEventFormat format)
        {
            if (format == HttpSessionEventFormat.BinaryTLV1)
                throw new NotSupportedException(); // Variable length
            FormatAsText(format, null);
            return Encoding.UTF8.GetByteCount(m_FormattedData);
        }

        /// <summary>
        /// Writes into destination starting at offset and returns the byte count. Destination must
        /// have room for GetFormattedByteCount bytes, or Encoding.GetBytes throws.
        /// </summary>
        public Int32 Format(HttpSessionEventFormat format, Byte[] destination, Int32 offset)
        {
            if (format == HttpSessionEventFormat.BinaryTLV1)
                throw new NotSupportedException(); // Variable length
            FormatAsText(format, null);
            return Encoding.UTF8.GetBytes(m_FormattedData, 0, m_FormattedData.Length, destination, offset);
        }

        public Byte[] Format(HttpSessionEventFormat format)
        {
            // In this case, we assume that identifying the buffer size is not important
            // because the caller will not know where the data begins and ends.
            if (format == HttpSessionEventFormat.BinaryTLV1)
                throw new NotSupportedException(); // Variable length
            FormatAsText(format, null);
            return Encoding.UTF8.GetBytes(m_FormattedData);
        }

        public void Format(HttpSessionEventFormat format, Formatting.DataFormatter destination)
        {
            if (format == HttpSessionEventFormat.BinaryTLV1)
            {
                // The sequence goes out as eight bytes, lowest first: 258 becomes 02 01 00 00 00
                // 00 00 00.
                UInt64 value = m_Sequence;
                for (Int32 i = 0; i < 8; ++i)
                {
                    destination.WriteByte((Byte)(value & 0xFF));
                    value >>= 8;
                }
                if (m_EventData == null)
                {
                    // Write 255 when there is no event data
                    destination.WriteByte(255);
                }
                else
                {
                    // The count must fit in one byte below 255, because 255 is reserved for the
                    // no-data marker. An empty array is also rejected.
                    if (m_EventData.Length < 1 || m_EventData.Length > 254)
                        throw new InvalidOperationException("Must have between 1 and 254 parameters on a session event");
                    destination.WriteByte((Byte)m_EventData.Length);

                    // Write the parameters to the output stream
                    for (Int32 i = 0; i < m_EventData.Length; ++i)
                    {
                        destination.Serialize(m_EventData[i]);
                    }
                }
            }
            else
            {
                FormatAsText(format, null);
                Byte[] buffer = Encoding.UTF8.GetBytes(m_FormattedData);
                destination.Write(buffer, 0, buffer.Length);
            }
        }

        public String ToString(HttpSessionEventFormat format)
        {
            FormatAsText(format, null);
            return m_FormattedData;
        }

        public void ToStringBuilder(HttpSessionEventFormat format, StringBuilder sb)
        {
            FormatAsText(format, sb);
        }
    }
}
