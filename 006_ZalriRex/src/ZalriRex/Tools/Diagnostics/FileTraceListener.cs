/*
 * Routes System.Diagnostics.Trace output into the shared FileMonitoring log file. The
 * FileMonitoring is built with tracing off, so messages are not sent back to Trace. It is also
 * built with AutoFlush off, which is why Flush forwards the request.
 */
using System;
using System.Diagnostics;

namespace ZalriRex.Tools.Diagnostics
{
	/// <summary>
	/// Summary description for FileTraceListener.
	/// </summary>
	public class FileTraceListener:TraceListener
	{
        private FileMonitoring m_Monitoring;

        public FileTraceListener()
        {
            m_Monitoring = new FileMonitoring(false, false);
        }

        public FileTraceListener(string initData)
		{
            m_Monitoring = new FileMonitoring(false, false);
            m_Monitoring.Log("Initialized FileTraceListener " + initData);
        }

		public override void Write(string message)
        {
            m_Monitoring.Write(DateTime.Now, message);
		}

		public override void WriteLine(string message)
        {
            m_Monitoring.WriteLine(DateTime.Now, message);
		}

        public override void Flush()
        {
             m_Monitoring.Flush();
        }
	}
}
