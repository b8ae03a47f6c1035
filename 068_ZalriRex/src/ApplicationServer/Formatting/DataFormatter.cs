using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ZalriRex.ApplicationServer.Formatting
{
    /// <summary>
    /// Growable byte buffer with a binary encoding of values, used for binary session events and
    /// the dispatcher's HTTP link. Serialize writes a type tag byte and the value (integers
    /// little-endian, strings as UTF-8 with a length prefix, arrays and dictionaries element by
    /// element); Deserialize reads it back. Formatters are reused through GetFromPool and
    /// ReleaseToPool.
    /// </summary>
    public class DataFormatter : MemoryStream
    {
        private const byte TagNull = 0, TagString = 1, TagBoolean = 2, TagByte = 3, TagInt16 = 4,
            TagInt32 = 5, TagInt64 = 6, TagUInt16 = 7, TagUInt32 = 8, TagUInt64 = 9, TagSingle = 10,
            TagDouble = 11, TagDecimal = 12, TagDateTime = 13, TagTimeSpan = 14, TagGuid = 15,
            TagBytes = 16, TagChar = 17, TagArray = 18, TagDictionary = 19, TagSByte = 20, TagStrings = 21;

        private static readonly Stack<DataFormatter> m_Pool = new Stack<DataFormatter>();
        private const int MaxPooled = 32;

        public static DataFormatter GetFromPool()
        {
            lock (m_Pool)
            {
                if (m_Pool.Count > 0) return m_Pool.Pop();
            }
            return new DataFormatter();
        }

        public static void ReleaseToPool(DataFormatter formatter)
        {
            if (formatter == null) return;
            formatter.SetLength(0);
            lock (m_Pool)
            {
                if (m_Pool.Count < MaxPooled) m_Pool.Push(formatter);
            }
        }

        /// <summary>
        /// Bytes written so far; valid up to Length.
        /// </summary>
        public byte[] UnderlyingBuffer
        {
            get { return GetBuffer(); }
        }

        /// <summary>
        /// Replaces the content with count bytes of data from offset and moves to the start, for
        /// reading (keepPosition leaves the position after the data, for appending).
        /// </summary>
        public void Initialize(byte[] data, int offset, int count, bool keepPosition)
        {
            SetLength(0);
            if (data != null && count > 0) Write(data, offset, count);
            if (!keepPosition) Position = 0;
        }

        public void Serialize(object value)
        {
            if (value == null || value is DBNull) { WriteByte(TagNull); return; }
            if (value is Enum) value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.String: WriteByte(TagString); WriteString((string)value); return;
                case TypeCode.Boolean: WriteByte(TagBoolean); WriteByte((bool)value ? (byte)1 : (byte)0); return;
                case TypeCode.Byte: WriteByte(TagByte); WriteByte((byte)value); return;
                case TypeCode.SByte: WriteByte(TagSByte); WriteByte(unchecked((byte)(sbyte)value)); return;
                case TypeCode.Int16: WriteByte(TagInt16); WriteInteger((ushort)(short)value, 2); return;
                case TypeCode.UInt16: WriteByte(TagUInt16); WriteInteger((ushort)value, 2); return;
                case TypeCode.Int32: WriteByte(TagInt32); WriteInteger((uint)(int)value, 4); return;
                case TypeCode.UInt32: WriteByte(TagUInt32); WriteInteger((uint)value, 4); return;
                case TypeCode.Int64: WriteByte(TagInt64); WriteInteger((ulong)(long)value, 8); return;
                case TypeCode.UInt64: WriteByte(TagUInt64); WriteInteger((ulong)value, 8); return;
                case TypeCode.Char: WriteByte(TagChar); WriteInteger((char)value, 2); return;
                case TypeCode.Single: WriteByte(TagSingle); WriteInteger((uint)BitConverter.ToInt32(BitConverter.GetBytes((float)value), 0), 4); return;
                case TypeCode.Double: WriteByte(TagDouble); WriteInteger((ulong)BitConverter.DoubleToInt64Bits((double)value), 8); return;
                case TypeCode.Decimal:
                    WriteByte(TagDecimal);
                    foreach (int part in decimal.GetBits((decimal)value)) WriteInteger((uint)part, 4);
                    return;
                case TypeCode.DateTime:
                    WriteByte(TagDateTime); WriteInteger((ulong)((DateTime)value).ToBinary(), 8); return;
            }
            if (value is TimeSpan) { WriteByte(TagTimeSpan); WriteInteger((ulong)((TimeSpan)value).Ticks, 8); return; }
            if (value is Guid) { WriteByte(TagGuid); Write(((Guid)value).ToByteArray(), 0, 16); return; }
            if (value is byte[])
            {
                byte[] bytes = (byte[])value;
                WriteByte(TagBytes); WriteInteger((uint)bytes.Length, 4); Write(bytes, 0, bytes.Length);
                return;
            }
            if (value is string[])
            {
                // String arrays (the supervision items' values) come back as string arrays.
                string[] strings = (string[])value;
                WriteByte(TagStrings); WriteInteger((uint)strings.Length, 4);
                foreach (string item in strings) Serialize(item);
                return;
            }
            if (value is IDictionary)
            {
                IDictionary dictionary = (IDictionary)value;
                WriteByte(TagDictionary); WriteInteger((uint)dictionary.Count, 4);
                foreach (DictionaryEntry entry in dictionary) { Serialize(entry.Key); Serialize(entry.Value); }
                return;
            }
            if (value is ICollection)
            {
                ICollection collection = (ICollection)value;
                WriteByte(TagArray); WriteInteger((uint)collection.Count, 4);
                foreach (object item in collection) Serialize(item);
                return;
            }
            WriteByte(TagString); WriteString(value.ToString());
        }

        public object Deserialize()
        {
            int tag = ReadByte();
            switch (tag)
            {
                case TagNull: return null;
                case TagString: return ReadString();
                case TagBoolean: return ReadRequiredByte() != 0;
                case TagByte: return ReadRequiredByte();
                case TagSByte: return unchecked((sbyte)ReadRequiredByte());
                case TagInt16: return unchecked((short)ReadInteger(2));
                case TagUInt16: return (ushort)ReadInteger(2);
                case TagInt32: return unchecked((int)ReadInteger(4));
                case TagUInt32: return (uint)ReadInteger(4);
                case TagInt64: return unchecked((long)ReadInteger(8));
                case TagUInt64: return ReadInteger(8);
                case TagChar: return (char)ReadInteger(2);
                case TagSingle: return BitConverter.ToSingle(BitConverter.GetBytes(unchecked((int)ReadInteger(4))), 0);
                case TagDouble: return BitConverter.Int64BitsToDouble(unchecked((long)ReadInteger(8)));
                case TagDecimal:
                    int[] bits = new int[4];
                    for (int i = 0; i < 4; i++) bits[i] = unchecked((int)ReadInteger(4));
                    return new decimal(bits);
                case TagDateTime: return DateTime.FromBinary(unchecked((long)ReadInteger(8)));
                case TagTimeSpan: return new TimeSpan(unchecked((long)ReadInteger(8)));
                case TagGuid: return new Guid(ReadBytes(16));
                case TagBytes: return ReadBytes((int)ReadInteger(4));
                case TagArray:
                    object[] items = new object[(int)ReadInteger(4)];
                    for (int i = 0; i < items.Length; i++) items[i] = Deserialize();
                    return items;
                case TagStrings:
                    string[] strings = new string[(int)ReadInteger(4)];
                    for (int i = 0; i < strings.Length; i++) strings[i] = (string)Deserialize();
                    return strings;
                case TagDictionary:
                    int count = (int)ReadInteger(4);
                    Hashtable table = new Hashtable(count);
                    for (int i = 0; i < count; i++)
                    {
                        object key = Deserialize();
                        table[key] = Deserialize();
                    }
                    return table;
                case -1: throw new EndOfStreamException();
                default: throw new InvalidDataException("Unknown value tag " + tag);
            }
        }

        private void WriteString(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            WriteInteger((uint)bytes.Length, 4);
            Write(bytes, 0, bytes.Length);
        }

        private string ReadString()
        {
            int length = (int)ReadInteger(4);
            return Encoding.UTF8.GetString(ReadBytes(length));
        }

        private void WriteInteger(ulong value, int size)
        {
            for (int i = 0; i < size; i++)
            {
                WriteByte((byte)(value & 0xFF));
                value >>= 8;
            }
        }

        private ulong ReadInteger(int size)
        {
            ulong value = 0;
            for (int i = 0; i < size; i++) value |= (ulong)ReadRequiredByte() << (8 * i);
            return value;
        }

        private byte ReadRequiredByte()
        {
            int b = ReadByte();
            if (b < 0) throw new EndOfStreamException();
            return (byte)b;
        }

        private byte[] ReadBytes(int count)
        {
            byte[] bytes = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = Read(bytes, read, count - read);
                if (n <= 0) throw new EndOfStreamException();
                read += n;
            }
            return bytes;
        }
    }
}
