namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Interface for object implementing a method of handling http requests.
    /// </summary>
    public interface IApplication2 : IApplication
    {
        /// <summary>
        /// Indicates that application requires bodies to be transferred completely before calling ProcessHttpRequest.
        /// </summary>
        /// <param name="request">The request associated with the body. </param>
        /// <returns>True if the transfer is to be accepting all bytes or false to incrementally accept bytes.</returns>
        bool AcceptBodyTransfer(IHttpRequest request);
    }
}
