/*
 * Sends every line it receives straight back to the same client as UTF-8, adding CRLF to restore
 * the line ending.
 */
namespace ZalriRex.ApplicationServer
{
	using System;
	using System.Text;

	internal class EchoLineProcessor : ILineProcessor, IDisposable
	{
		public EchoLineProcessor(ClientChannel client)
		{
			this.m_Client = client;
		}

		public void ProcessLine(string line)
		{
			byte[] breturn = Encoding.UTF8.GetBytes(line + "\r\n");
			this.m_Client.Send(breturn, 0, breturn.Length);
		}

		public void Dispose()
		{
		}

		private ClientChannel m_Client;
	}
}
