/*
 * Extends the packet with a chunked flag, a stream form of the body, and settable flags for
 * handling after completion and temporary file use.
 */
using System.IO;

namespace ZalriRex.ApplicationServer
{
    public interface IHttpPacket2 : IHttpPacket
    {
        bool Chunked { get; }

        Stream RawDataStream { get; set; }
        bool HandleAfterCompletion { get; set; }
        bool UseTempFile { get; set; }
        string TempFileName { get; }
    }
}
