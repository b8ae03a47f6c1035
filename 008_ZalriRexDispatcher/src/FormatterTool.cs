/*
 * Pooled helper that builds a byte payload in a reusable MemoryStream from UTF-8 or other encoded
 * text plus base64-encoded BinaryFormatter output. It hands the payload out as a buffer, a string
 * or a stream write, and turns raw or base64 chunks back into objects. Callers take an instance
 * with GetFromPool, append with Add and Serialize, read with GetData or WriteData, then release
 * it. Recycle and Reset empty the stream. One scratch buffer serves every step and only grows, in
 * 256-byte steps.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace ZalriRex.Dispatcher
{
    internal class FormatterTool:ZalriRex.Tools.Collections.IPooledObject
    {
        private IFormatter m_Formatter = null;
        /// <summary>
        /// Holds everything appended by Add and Serialize. Position, not Length, marks the end of
        /// the valid data.
        /// </summary>
        private MemoryStream m_FormatStream = null;
        /// <summary>
        /// This scratch buffer is reused for encoding, base64 and read-back. GetData hands it out
        /// directly, so its contents change on the next call.
        /// </summary>
        private byte[] m_Buffer = new byte[256];
        static FormatterTool()
        {
            // Static field initializers run before the static constructor body, so the null
            // initializer below does not undo this assignment.
            m_Pool = new Tools.Collections.ObjectPool();
            m_Pool.RegisterType(typeof(FormatterTool));
        }
        private static ZalriRex.Tools.Collections.ObjectPool m_Pool = null;

        /// <summary>	Gets a formatter from the pool. </summary>
        ///
        /// <returns>	The formatter, or null. </returns>
        public static FormatterTool GetFromPool()
        {
            // Calls into the shared pool are serialized on the pool object. The as-cast yields
            // null if the pool returns anything that is not a FormatterTool.
            lock (m_Pool)
                return m_Pool.GetObject(typeof(FormatterTool)) as FormatterTool; 
        }

        /// <summary>	Release a formatter to the pool. </summary>
        public static void ReleaseToPool(FormatterTool formatter)
        {
            if (formatter != null)
            {
                lock (m_Pool)
                    m_Pool.ReleaseObject(formatter);
            }
        }

        /// <summary>	Constructor creating the formatter, stream and buffer. </summary>
        private FormatterTool()
        {
            m_Formatter = new BinaryFormatter();
            m_FormatStream = new MemoryStream();
            m_Buffer = new byte[256];
        }

        /// <summary>	Release this formatter to the pool. </summary>
        public void ReleaseToPool()
        {
            ReleaseToPool(this);
        }


        /// <summary>	Add a chunk of text data to the serialization stream. </summary>
        ///
        /// <param name="info">	The information. </param>
        public void Add(string info)
        {
            this.Add(info, System.Text.Encoding.UTF8);
        }
        /// <summary>	Add a chunk of text data to the serialization stream. </summary>
        ///
        /// <param name="info">	The information. </param>
        public void Add(string info, System.Text.Encoding encoding)
        {
            int length=encoding.GetByteCount(info);
            if(length>this.m_Buffer.Length)
                this.m_Buffer=new byte[(length/256+1)*256];
            length=encoding.GetBytes(info,0,info.Length, this.m_Buffer, 0);
            // The text is encoded at offset 0 of the scratch buffer and then appended at the
            // stream's current position.
            this.m_FormatStream.Write(this.m_Buffer, 0, length);
        }

        /// <summary>	Serialise an object into the data stream as base 64 text. </summary>
        ///
        /// <param name="source">	Source for the. </param>
        public void Serialize(object source)
        {
            long start=this.m_FormatStream.Position, length;
            try
            {
                this.m_Formatter.Serialize(this.m_FormatStream, source);
                if ((length = this.m_FormatStream.Position - start) > 0)
                {
                    // The buffer must hold the base64 output, which is at most (length/3+1)*4
                    // bytes. For example, 300 serialized bytes need up to 404, so the buffer
                    // becomes 512.
                    if ((length / 3 + 1) * 4 > this.m_Buffer.Length)
                        this.m_Buffer = new byte[((length / 3 + 1) * 4 / 256 + 1) * 256];
                    // The binary bytes just written are read back and then overwritten from start
                    // by their longer base64 ASCII form. The stream grows, and Position ends after
                    // the text.
                    m_FormatStream.Seek(start, SeekOrigin.Begin);
                    m_FormatStream.Read(this.m_Buffer, 0, (int)length);
                    string temp = System.Convert.ToBase64String(this.m_Buffer, 0, (int)length, System.Base64FormattingOptions.None);
                    length = System.Text.Encoding.ASCII.GetBytes(temp, 0, temp.Length, this.m_Buffer, 0);
                    this.m_FormatStream.Seek(start, SeekOrigin.Begin);
                    this.m_FormatStream.Write(this.m_Buffer, 0, (int)length);
                }
            }
            catch
            {
                // On any failure the partial output is cut off, so the stream is as it was before
                // the call.
                this.m_FormatStream.Position=start;
                this.m_FormatStream.SetLength(start);
            }
        }

        /// <summary>	Gets the size of the data. </summary>
        ///
        /// <value>	The size of the data. </value>
        public int DataSize
        {get{return (int)this.m_FormatStream.Position;}}

        /// <summary>	Gets the data. </summary>
        ///
        /// <param name="buffer">  	[out] The buffer. </param>
        /// <param name="offset">  	[out] The offset. </param>
        /// <param name="length">  	[out] The length. </param>
        public void GetData(out byte[] buffer, out int offset, out int length)
        {
            // The returned array is the shared scratch buffer. Only its first length bytes are
            // valid, and only until the next call that reuses it.
            length=(int)this.m_FormatStream.Position;
            if(length>this.m_Buffer.Length)
                this.m_Buffer=new byte[(length/256+1)*256];
            this.m_FormatStream.Seek(0, System.IO.SeekOrigin.Begin);
            this.m_FormatStream.Read(this.m_Buffer, 0, length);
            buffer=this.m_Buffer; offset=0;
        }

        /// <summary>	Gets the data. </summary>
        public string GetData()
        {
            int length;
            length=(int)this.m_FormatStream.Position;
            if(length>this.m_Buffer.Length)
                this.m_Buffer=new byte[(length/256+1)*256];
            this.m_FormatStream.Seek(0, System.IO.SeekOrigin.Begin);
            this.m_FormatStream.Read(this.m_Buffer, 0, length);
            // Everything accumulated, base64 text included, is decoded as UTF-8.
            return System.Text.Encoding.UTF8.GetString(this.m_Buffer, 0, length);
        }

        public void WriteData(Stream stream)
        {
            int length;
            length = (int)this.m_FormatStream.Position;
            if (length > this.m_Buffer.Length)
                this.m_Buffer = new byte[(length / 256 + 1) * 256];
            this.m_FormatStream.Seek(0, System.IO.SeekOrigin.Begin);
            this.m_FormatStream.Read(this.m_Buffer, 0, length);
            // The accumulated bytes are copied out without clearing the stream, so a later Add
            // keeps appending.
            stream.Write(this.m_Buffer, 0, length);
        }

        /// <summary>	Deserialize an object from serialized data. </summary>
        ///
        /// <param name="chunk">	The serialized data. </param>
        ///
        /// <returns>	The result object. </returns>
        public object Deserialize(byte[] chunk)
        {
            // Any accumulated output is discarded first, so deserializing in the middle of
            // building a payload loses it.
            this.m_FormatStream.Seek(0, System.IO.SeekOrigin.Begin);
            this.m_FormatStream.SetLength(0);
            this.m_FormatStream.Write(chunk, 0, chunk.Length);
            this.m_FormatStream.Seek(0, System.IO.SeekOrigin.Begin);
            object result= this.m_Formatter.Deserialize(this.m_FormatStream);
            // After a successful read the stream is cleared again, so no copy of the chunk stays
            // in the tool.
            this.m_FormatStream.Seek(0, System.IO.SeekOrigin.Begin);
            this.m_FormatStream.SetLength(0);
            return result;
        }

        /// <summary>	Deserialize an object from base 64 serialized data. </summary>
        ///
        /// <param name="base64Chunk">	Base 64 string of the serialized data. </param>
        ///
        /// <returns>	The result object. </returns>
        public object Deserialize(string base64Chunk)
        { return this.Deserialize(Convert.FromBase64String(base64Chunk)); }

        /// <summary>	Reset the tool. </summary>
        public void Reset()
        {
            this.m_FormatStream.Seek(0, System.IO.SeekOrigin.Begin);
            this.m_FormatStream.SetLength(0);
        }

        #region IPooledObject Members

        /// <summary>	Recycles the object. </summary>
        public void Recycle()
        {
            // Recycling empties the stream but keeps the grown scratch buffer for the next user.
            this.Reset();
        }

        #endregion
    }
}
