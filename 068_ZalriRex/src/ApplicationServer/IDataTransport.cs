/*
 * Takes incoming data as byte ranges through ProcessData and sends ranges through SendData, which
 * returns an int.
 */
namespace ZalriRex.ApplicationServer
{
	public interface IDataTransport
	{
		void ChannelOpened();
		void ProcessData(byte [] data, int offset,int count);
        int SendData(byte[] data, int offset, int count);
	}
}
