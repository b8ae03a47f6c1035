using System;
using System.Text;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// An event queued on a session. Sequence numbers it within the session; an event with a
    /// SwapKey replaces the earlier queued event of the same key.
    /// </summary>
    public interface IHttpSessionEvent
    {
        UInt64 Sequence { get; }
        IComparable SwapKey { get; }

        Int32 GetFormattedByteCount(HttpSessionEventFormat format);
        Int32 Format(HttpSessionEventFormat format, Byte[] destination, Int32 offset);
        Byte[] Format(HttpSessionEventFormat format);
        void Format(HttpSessionEventFormat format, Formatting.DataFormatter destination);
        String ToString(HttpSessionEventFormat format);
        void ToStringBuilder(HttpSessionEventFormat format, StringBuilder sb);
    }
}
