using System.IO;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// The answer to an IHttpRequest. The Send* methods set the body, prepare and send it;
    /// GetResponseStream streams a body instead (chunked or buffered, optionally compressed as
    /// the request accepts).
    /// </summary>
    public interface IHttpResponse : IHttpPacket2
    {
        IHttpRequest Request { get; }

        Stream GetResponseStream();
        Stream GetResponseStream(bool chunked, bool compressed);

        void SendError(int statusCode);
        void SendError(int statusCode, string body);

        void SetContentTypeFromExtension(string fileExtension);

        void SendFile(string fileName, string fileExtension);
        void SendFile(string fileName);

        void SendText(string text, string fileExtension);
        void SendText(string text);

        void SendBuffer(byte[] buffer, int length, string fileExtension);
        void SendBuffer(byte[] buffer, int length);
        void SendBuffer(byte[] buffer, string fileExtension);
        void SendBuffer(byte[] buffer);
    }
}
