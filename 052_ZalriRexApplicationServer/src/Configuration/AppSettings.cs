/*
 * Reads the TraceUdpKeepalives app setting as a boolean, re-reading the appSettings section at
 * most once every ten seconds so edits to the config file are picked up while running.
 */
using System;
using System.Configuration;

namespace ZalriRex.ApplicationServer.Configuration
{
	public class AppSettings
	{
		private DateTime m_LastRefresh = DateTime.MinValue;
		private void VerifyValidity()
		{
			 DateTime now = DateTime.Now;
			 if(now.Subtract(m_LastRefresh).TotalSeconds > 10)
			 {
				 m_LastRefresh = now;
				 ConfigurationManager.RefreshSection("appSettings");
			 }
		}

		public bool TraceUdpKeepAlives
		{
			get
			{
				try
				{
					VerifyValidity();
					return bool.Parse(ConfigurationManager.AppSettings["TraceUdpKeepalives"]);
				}
				catch
				{
				}
				// A missing key, text that is not "true" or "false", or any other exception ends
				// up here, so the setting falls back to false.
				return false;
			}
		}
	}
}
