// Stand-in for the Tamir.SharpSsh library (SSH and SFTP for .NET, not served by any registry): only the
// members that 023 MigrateV2 calls, handing the work on to the served SSH.NET (Renci.SshNet.SftpClient).
// Sftp(host, user) with Password, Connect(port), Get(remote, local), GetFileList(folder), Close();
// SFTP failures come out as Tamir.SharpSsh.jsch.SftpException.
using System.Collections;
using System.IO;
using Renci.SshNet;
using Renci.SshNet.Common;
using SftpException = Tamir.SharpSsh.jsch.SftpException;

namespace Tamir.SharpSsh
{
    /// <summary>A file transfer over SSH to one host as one user.</summary>
    public abstract class SshTransferProtocolBase
    {
        protected readonly string m_Host;
        protected readonly string m_User;

        protected SshTransferProtocolBase(string host, string user)
        {
            m_Host = host;
            m_User = user;
        }

        public string Password { get; set; }

        public void Connect() { Connect(22); }
        public abstract void Connect(int port);
        public abstract void Close();
        /// <summary>Copies the remote file to the local path (a local folder keeps the remote name).</summary>
        public abstract void Get(string fromFilePath, string toFilePath);
    }

    public class Sftp : SshTransferProtocolBase
    {
        private SftpClient m_Client;

        public Sftp(string sftpHost, string user) : base(sftpHost, user) { }

        public override void Connect(int port)
        {
            m_Client = new SftpClient(m_Host, port, m_User, Password ?? string.Empty);
            m_Client.Connect();
        }

        public override void Close()
        {
            if (m_Client != null) m_Client.Dispose();
            m_Client = null;
        }

        public override void Get(string fromFilePath, string toFilePath)
        {
            if (Directory.Exists(toFilePath)) toFilePath = Path.Combine(toFilePath, Path.GetFileName(fromFilePath));
            try
            {
                using (var local = File.Create(toFilePath))
                    m_Client.DownloadFile(fromFilePath, local);
            }
            catch (SshException e)
            {
                File.Delete(toFilePath);
                throw new SftpException(e is SftpPathNotFoundException ? SftpException.SSH_FX_NO_SUCH_FILE : SftpException.SSH_FX_FAILURE, e.Message);
            }
        }

        /// <summary>The names of the entries of a remote folder, without "." and "..".</summary>
        public ArrayList GetFileList(string path)
        {
            var list = new ArrayList();
            try
            {
                foreach (var entry in m_Client.ListDirectory(path))
                    if (entry.Name != "." && entry.Name != "..") list.Add(entry.Name);
            }
            catch (SshException e)
            {
                throw new SftpException(e is SftpPathNotFoundException ? SftpException.SSH_FX_NO_SUCH_FILE : SftpException.SSH_FX_FAILURE, e.Message);
            }
            return list;
        }
    }
}

namespace Tamir.SharpSsh.jsch
{
    /// <summary>An SFTP failure with its SFTP status code.</summary>
    public class SftpException : System.Exception
    {
        public const int SSH_FX_FAILURE = 4;
        public const int SSH_FX_NO_SUCH_FILE = 2;

        public int id;
        public string message;

        public SftpException(int id, string message) : base(message)
        {
            this.id = id;
            this.message = message;
        }

        public string toString() { return message; }
    }
}
