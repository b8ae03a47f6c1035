/*
 * A fixed-capacity byte buffer whose size is shared by all instances: 1450 bytes unless it is set
 * once before any buffer is created or the size is read. Fill replaces the contents and keeps only
 * a weak reference to the owner. Append adds after Count, and Insert pushes existing bytes right
 * to write in front. Every write is clipped to the capacity and returns how many bytes it took.
 */
using System;
using System.IO;

namespace ZalriRex.ApplicationServer
{
	public class AsyncBuffer
	{
		static int m_DataSize = 0;
		public static int DataSize
		{
			get
			{
				if (m_DataSize == 0)
					m_DataSize = 1450;
				return m_DataSize;
			}
			set
			{
				// After the getter has run, including through the first constructor, any set
				// throws; a non-positive value falls back to the 1450 default.
				if (m_DataSize > 0)
					throw new InvalidOperationException("Data size can be set only once");
				m_DataSize = value > 0 ? value : DataSize;
			}
		}

		public AsyncBuffer()
		{
			Data = new byte[DataSize];
			Count = 0;
		}

		WeakReference m_Owner;
		public object Owner
		{
			get { return m_Owner.Target; }
		}
		public byte[] Data;
		public int Count;

		public int Fill(object owner, byte[] buffer, int offset, int count)
		{
			m_Owner = new WeakReference(owner); 
			Count = count > m_DataSize ? m_DataSize : count;
			Buffer.BlockCopy(buffer, offset, Data, 0, Count);
			return Count;
		}
		public int Fill(object owner, Stream source)
		{
			return Fill(owner, source, -1);
		}
		public int Fill(object owner, Stream source, int count)
		{
			m_Owner = new WeakReference(owner); 
			// A negative count asks for full capacity; with a null source Count is set to that
			// length without reading any data.
			Count = (count > m_DataSize || count < 0) ? m_DataSize : count;
			if (source != null)
			{
				Count = source.Read(Data, 0, Count);
			}
			return Count;
		}
		public int Append(byte[] buffer, int offset, int count)
		{
			// Example: Count 1000 plus 600 more bytes with capacity 1450 copies only 450 and
			// returns 450.
			int n = (Count + count > m_DataSize) ? m_DataSize - Count : count;
			if (n > 0)
			{
				Buffer.BlockCopy(buffer, offset, Data, Count, n);
				Count += n;
			}
			return n;
		}
		public int Append(Stream source)
		{
			return Append(source, -1);
		}
		public int Append(Stream source, int count)
		{
			int n = (count < 0 || Count + count > m_DataSize) ? m_DataSize - Count : count;
			if (source != null)
			{
				n = source.Read(Data, Count, n);
				Count += n;
			}
			return n;
		}
		public int Insert(byte[] buffer, int offset, int count)
		{
			int n = (Count + count > m_DataSize) ? m_DataSize - Count : count;
			if (n > 0)
			{
				Buffer.BlockCopy(Data, 0, Data, n, Count);
				if (buffer != null)
					Buffer.BlockCopy(buffer, offset, Data, 0, n);
				Count += n;
			}
			return n;
		}
	}
}
