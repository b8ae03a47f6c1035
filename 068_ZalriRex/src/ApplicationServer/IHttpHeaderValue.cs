/*
 * A single header value with a settable string and a ToString declared in the contract.
 */
namespace ZalriRex.ApplicationServer
{
	public interface IHttpHeaderValue
	{
		string Value{ get; set;}

		string ToString();
	}
}
