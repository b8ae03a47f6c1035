/*
 * One named HTTP header holding an ordered list of values that can be enumerated, compared,
 * counted, added, inserted and removed by index.
 */
using System;
using System.Collections;

namespace ZalriRex.ApplicationServer
{
	public interface IHttpHeader : IEnumerable, IComparable
	{
		string Name{get;}
		string Value{get; set;}
		// get by number
		IHttpHeaderValue this [int index]{get;}
		int Count{get;}
		/// <summary>
		/// Both Add overloads return an int, while the Insert overloads place a value at a given
		/// index.
		/// </summary>
		int Add(string headerValue);
		int Add(IHttpHeaderValue headerValue);
		void Insert(int index, string headerValue);
		void Insert(int index,IHttpHeaderValue headerValue);
		void RemoveAt(int index);
	}
}
