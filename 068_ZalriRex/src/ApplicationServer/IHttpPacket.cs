/*
 * Represents one HTTP packet on the server. It exposes URL, verb, query string, parameters,
 * cookies, headers, session and client channel, with a settable status code, transfer mode, hash
 * and raw body. Helper methods add cookies and headers. Prepare and Send are separate calls, and
 * Prepared is exposed as its own flag.
 */
using System;

namespace ZalriRex.ApplicationServer
{
	public interface IHttpPacket
	{
		string RawURL{ get;}
		string Verb{ get;}
		int StatusCode{get; set;}
		Uri Url{get;}
		DateTime CreationTime{get;}
		string QueryString{get;}
		IHttpCookiesCollection Cookies{get;}
        System.Collections.Specialized.NameValueCollection Parameters { get; }
		string SessionID { get; }
		IHttpSession Session { get;set;}
		IHttpHeadersCollection Headers{get;}
		IClientChannel ClientChannel{get;}
        string Protocol { get;}
		bool DebugMode { get;}
		string ContentEncoding{get;}
		HttpServerTransferMode TransferMode{get;set;}
		byte [] HashCode{get;set;}
		/// <summary>
		/// Each AddCookie overload returns an IHttpCookie and takes more optional parts than the
		/// one before.
		/// </summary>
		IHttpCookie AddCookie(string name, string value);
		IHttpCookie AddCookie(string name, string value, string path);
        IHttpCookie AddCookie(string name, string value, string path, string domain);
        IHttpCookie AddCookie(string name, string value, string path, string domain, System.DateTime expires);
        void AddHeader(string name, string value);
        /// <summary>
        /// SetRawData takes a slice of a buffer given by offset and count, while RawData sets or
        /// reads a whole array.
        /// </summary>
        void SetRawData(byte[] buffer, int offset, int count);
		byte [] RawData{get; set;}

        void Prepare();
		void Send();

        bool Prepared { get; }
    }
}
