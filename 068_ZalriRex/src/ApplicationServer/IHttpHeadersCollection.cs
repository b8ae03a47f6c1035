/*
 * Keeps HTTP headers reachable by name and by position. A header can be added from a name and
 * value string, from a name and value object, or whole. Set also takes a whole header.
 */
namespace ZalriRex.ApplicationServer
{
	public interface IHttpHeadersCollection
	{
		void Add(string headerName, string headerValue);
		void Add(string headerName, IHttpHeaderValue headerValue);
		void Add(IHttpHeader header);
		void Set(IHttpHeader header);
		void Remove(string headerName);
		void Clear();
		int Count{get;}
		// get by name
		IHttpHeader this[ string headerName ] {get;}

		// get by number
		IHttpHeader this[ int index ] {get;}

		/// <summary>
		/// Keys gives header names and Values the headers as objects.
		/// </summary>
		string [] Keys{ get;}
		object [] Values{get;}

        /// <summary>
        /// Writes the headers to the given monitoring sink at the given level, using strPrefix as a
        /// prefix.
        /// </summary>
        void Log(ZalriRex.ApplicationServer.Diagnostics.IMonitoring monitoring, string strPrefix, ZalriRex.ApplicationServer.Diagnostics.MonitoringLevel level);
    }
}
