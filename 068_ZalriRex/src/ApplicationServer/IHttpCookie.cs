/*
 * A cookie that is also a header value; its name is read-only, while value, domain, path and
 * expiry can be changed.
 */
using System;

namespace ZalriRex.ApplicationServer
{
	public interface IHttpCookie : IHttpHeaderValue
	{
		string CookieName { get; }
		string CookieValue { get; set; }
		string Domain { get; set;}
		string Path { get; set;}
		DateTime Expires { get; set; }
	}
}
