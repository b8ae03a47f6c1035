/*
 * Wraps one byte array whose length comes from the process-wide DataSize, with Count marking how
 * many leading bytes are in use. A Fill call starts the buffer over for a new owner, which is held
 * only through a weak reference. Append adds bytes after the current content and Insert adds them
 * before it. Each stops at the array's end and returns how many bytes it took.
 */
using System;
using System.IO;

namespace ZalriRex.ApplicationServer
{
    public class AsyncBuffer
    {
        /// <summary>
        /// Zero means unset. The first read of DataSize fixes it at 1450, after which the setter
        /// always throws, so a custom size must be set before any buffer is created.
        /// </summary>
        private static Int32 m_DataSize;
        public static Int32 DataSize
        {
            get
            {
                if (m_DataSize == 0)
                {
                    m_DataSize = 1450;
                }

                return m_DataSize;
            }
            set
            {
                if (m_DataSize > 0)
                {
                    throw new InvalidOperationException("Data size can be set only once");
                }

                m_DataSize = value;
            }
        }

        public AsyncBuffer()
        {
            Data = new Byte[DataSize];
            Count = 0;
        }

        /// <summary>
        /// Set by every Fill overload. Owner returns null once the owner object has been collected.
        /// </summary>
        private WeakReference m_Owner;
        public Object Owner
        {
            get
            {
                return m_Owner.Target;
            }
        }

        public Byte[] Data;
        public Int32 Count;

        public Int32 Fill(Object owner, Byte[] buffer, Int32 offset, Int32 count)
        {
            m_Owner = new WeakReference(owner);

            // Clamps the count to the array length: with a size of 1450 and a count of 2000, only
            // the first 1450 bytes are copied, and 1450 is returned.
            Count = count > m_DataSize ? m_DataSize : count;
            Buffer.BlockCopy(buffer, offset, Data, 0, Count);
            return Count;
        }

        /// <summary>
        /// Gives the empty buffer to its owner, ready to receive into Data.
        /// </summary>
        public Int32 Fill(Object owner)
        {
            return Fill(owner, (Stream)null, 0);
        }

        public Int32 Fill(Object owner, Stream source)
        {
            return Fill(owner, source, -1);
        }

        public Int32 Fill(Object owner, Stream source, Int32 count)
        {
            m_Owner = new WeakReference(owner);

            // A negative count asks for the whole array. With a stream, a single Read is made, so
            // Count can end below the request and is 0 at end of stream. With no stream, Count is
            // simply the requested length over whatever bytes Data already holds.
            Count = count > m_DataSize || count < 0 ? m_DataSize : count;
            if (source != null)
            {
                Count = source.Read(Data, 0, Count);
            }
            return Count;
        }

        public Int32 Append(Byte[] buffer, Int32 offset, Int32 count)
        {
            // Only the free tail is used: with Count 1000, count 600 and size 1450, 450 bytes are
            // copied and the rest are ignored.
            Int32 copied = Count + count > m_DataSize ? m_DataSize - Count : count;
            if (copied > 0)
            {
                Buffer.BlockCopy(buffer, offset, Data, Count, copied);
                Count += copied;
            }

            return copied;
        }

        public Int32 Append(Stream source)
        {
            return Append(source, -1);
        }

        public Int32 Append(Stream source, Int32 count)
        {
            // A negative count fills the remaining space. The result is what one Read delivered,
            // which can be less.
            Int32 copied = count < 0 || Count + count > m_DataSize ? m_DataSize - Count : count;
            if (source != null)
            {
                copied = source.Read(Data, Count, copied);
                Count += copied;
            }

            return copied;
        }

        public Int32 Insert(Byte[] buffer, Int32 offset, Int32 count)
        {
            Int32 copied = Count + count > m_DataSize ? m_DataSize - Count : count;
            if (copied > 0)
            {
                // Existing bytes move right by copied before the new bytes go to the front. For
                // example, with Count 10 and count 4, the old bytes move to 4..13, the new ones
                // fill 0..3, and Count becomes 14. A null buffer leaves the front bytes as they
                // were but still grows Count.
                Buffer.BlockCopy(Data, 0, Data, copied, Count);
                if (buffer != null)
                {
                    Buffer.BlockCopy(buffer, offset, Data, 0, copied);
                }

                Count += copied;
            }

            return copied;
        }
    }
}
