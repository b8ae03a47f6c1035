/*
 * Holds cookies, adding them from parts or as whole objects, and reading them by name or position.
 */
namespace ZalriRex.ApplicationServer
{
	public interface IHttpCookiesCollection
	{
		void Add(string cookieName, string cookieValue);
		void Add(string cookieName, string cookieValue, string path);
		void Add(string cookieName, string cookieValue, string path, string domain);
        /// <summary>
        /// The fullest overload; the shorter ones omit expiry, domain and path in that order.
        /// </summary>
        void Add(string cookieName, string cookieValue, string path, string domain, System.DateTime expires);
        /// <summary>
        /// Adds an already built cookie instead of building one from parts.
        /// </summary>
        void Add(IHttpCookie cookie);
        void Remove(string cookieName);
		void Clear();
		// get by name
		IHttpCookie this[ string cookieName ] {get;}
		// get by number
		IHttpCookie this[ int index ] {get;}

		/// <summary>
		/// Keys gives cookie names and Values the cookie objects, each as an array.
		/// </summary>
		string [] Keys{ get;}
		IHttpCookie [] Values{get;}
	}
}
