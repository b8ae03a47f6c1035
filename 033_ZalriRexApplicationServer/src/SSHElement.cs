/*
 * Runs shell commands on one remote host through SSH.NET on a background queue thread. The
 * constructor parses the connection string and starts that thread; Execute only enqueues, and
 * HandlePostConversation connects lazily through Reset, runs each command, and logs its error or
 * result text. If running a command throws, the connection is rebuilt and the command is tried
 * once more.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;
using ZalriRex.ApplicationServer.Diagnostics;
using ZalriRex.Tools.Threading;


namespace ZalriRex.ApplicationServer
{
	public class SSHElement
	{
		private IMonitoring Monitoring;
		private SshClient m_Client;
		private int m_Port = 22;
		private object m_SyncObject = new object();
		private string m_User, m_Password, m_PrivateKeyFile, m_Host;
		private QueueProcessingThread m_PostConversationHandler;

		public SSHElement(IMonitoring monitoring, string sshSettingsIncludingHost)
		{
			this.Monitoring = monitoring;
			this.m_PostConversationHandler = new QueueProcessingThread(HandlePostConversation);
			this.m_PostConversationHandler.Start();

			// For example "user:pw@host:2222" gives user "user", password "pw", host "host" and
			// port 2222; without ":port" the port stays 22.
			string[] userPasswordHost = sshSettingsIncludingHost.Split(new char[]{'@'}, 2);
			if (userPasswordHost.Length == 2)
			{
				string[] userPassword = userPasswordHost[0].Split(new char[]{':'},2);
				if (userPassword.Length == 2)
				{
					this.m_User = userPassword[0];
					this.m_Password = userPassword[1];	
				}

				string[] hostPort = userPasswordHost[1].Split(new char[]{':'},2);
				if (hostPort.Length == 2)
				{
					// int.Parse throws on a non-numeric port, so the constructor fails.
					this.m_Port = int.Parse(hostPort[1]);
				}
				this.m_Host = hostPort[0];
			}

			// A bracketed password such as "[key.pem]" is taken as a private key file path, and
			// password authentication is then not used.
			if (this.m_Password != null && this.m_Password.StartsWith("[") && this.m_Password.EndsWith("]"))
			{
				this.m_PrivateKeyFile = this.m_Password.Substring(1,this.m_Password.Length-2); 
				this.m_Password = null;
			}
		}

		private void HandlePostConversation(object state)
		{
			string strCommand = state as string;
			if (this.m_Client == null)
			{
				this.Reset();
			}
			
			if (this.m_Client != null)
			{	
				// The first failure is logged and the client rebuilt before the second try;
				// success leaves the loop through the break.
				for (int attempt = 0; attempt < 2; attempt++)
				{
					SshCommand sshCommand = null;
					
					try
					{
						sshCommand = this.m_Client.CreateCommand(strCommand);
					
						sshCommand.Execute();
						// Output on the error stream is only logged as an error; it does not cause
						// a retry.
						if (!string.IsNullOrEmpty(sshCommand.Error))
						{
							Monitoring.Log("Error: " + sshCommand.Error, "PRCC");
							
						}
						else
						{
							Monitoring.Log("Success: " + sshCommand.Result, "PRCC");
						}
						break;
					}
					catch(Exception ex)
					{
						Monitoring.Log(ex, "SSH");
						this.Reset();
					}
					finally
					{
						try
						{
							if (sshCommand != null)
							{
								sshCommand.Dispose();
							}
						}
						catch {}
					}
				}
			}
			
		}

		/// <summary>
		/// Disposes any existing client, builds a new one with key file or password authentication,
		/// and connects it while holding m_SyncObject; a failing Connect throws to the caller.
		/// </summary>
		private void Reset()
		{
			IDictionary<TerminalModes, uint> termkvp = new Dictionary<TerminalModes, uint>();
			termkvp.Add(TerminalModes.ECHO, 53);
			lock(this.m_SyncObject)
			{
				if (this.m_Client != null)
				{
					try
					{
						this.m_Client.Dispose();
					}
					catch{}
				
					this.m_Client = null;
				}
			

				if (this.m_PrivateKeyFile != null)
				{
					PrivateKeyFile keyFile=new PrivateKeyFile(m_PrivateKeyFile);
					this.m_Client = new SshClient(m_Host, m_Port, m_User, new[]{keyFile});
				}
				else
				{
					this.m_Client = new SshClient(m_Host, m_Port, m_User, m_Password);
				}
				this.m_Client.Connect();
				
			}		
		}

		/// <summary>
		/// Returns without waiting; running the command and logging its outcome happen on the queue
		/// thread.
		/// </summary>
		public void Execute(string strCommand)
		{
			m_PostConversationHandler.Enqueue(strCommand);
		}

	}
}
