// Stand-in for System.DirectoryServices.Protocols of the .NET Framework, which Mono has only as a
// stub that throws NotImplementedException: the members the LDAP sign-on (065 LdapAuthenticationApp)
// calls. LdapConnection.Bind does an LDAPv3 simple bind (AuthType.Basic, or Anonymous) over TCP to
// the server of its LdapDirectoryIdentifier ("host" or "host:port", port 389 by default); a result
// other than success is thrown as an LdapException carrying the LDAP result code (49: invalid
// credentials). SASL methods (Negotiate, Kerberos, ...) are not spoken: they fail with result 7
// (authMethodNotSupported). No TLS, so Sealing and Signing are only kept.
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace System.DirectoryServices.Protocols
{
    public enum AuthType { Anonymous = 0, Basic = 1, Negotiate = 2, Ntlm = 3, Digest = 4, Sicily = 5, Dpa = 6, Msn = 7, External = 8, Kerberos = 9 }

    public class LdapDirectoryIdentifier
    {
        public LdapDirectoryIdentifier(string server)
        {
            Servers = new[] { server };
        }

        public string[] Servers { get; private set; }
    }

    public class LdapException : Exception
    {
        public LdapException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
        public string ServerErrorMessage { get; internal set; }
    }

    public class LdapSessionOptions
    {
        public bool Sealing { get; set; }
        public bool Signing { get; set; }
    }

    public class LdapConnection : IDisposable
    {
        private readonly LdapDirectoryIdentifier m_Identifier;
        private readonly AuthType m_AuthType;
        private TcpClient m_Client;
        private int m_MessageId;

        public LdapConnection(LdapDirectoryIdentifier identifier, NetworkCredential credential, AuthType authType)
        {
            m_Identifier = identifier;
            Credential = credential;
            m_AuthType = authType;
            SessionOptions = new LdapSessionOptions();
        }

        public NetworkCredential Credential { private get; set; }
        public LdapSessionOptions SessionOptions { get; private set; }

        public void Bind()
        {
            if (m_AuthType != AuthType.Basic && m_AuthType != AuthType.Anonymous)
                throw new LdapException(7, "The authentication method " + m_AuthType + " is not supported");
            string name = string.Empty, password = string.Empty;
            if (m_AuthType == AuthType.Basic && Credential != null)
            {
                name = string.IsNullOrEmpty(Credential.Domain) ? Credential.UserName : Credential.Domain + "\\" + Credential.UserName;
                password = Credential.Password ?? string.Empty;
            }
            if (m_Client == null)
            {
                string server = m_Identifier.Servers[0];
                int colon = server.LastIndexOf(':');
                m_Client = new TcpClient();
                m_Client.ReceiveTimeout = m_Client.SendTimeout = 30000;
                try
                {
                    m_Client.Connect(colon < 0 ? server : server.Substring(0, colon), colon < 0 ? 389 : int.Parse(server.Substring(colon + 1)));
                }
                catch (SocketException e)
                {
                    m_Client = null;
                    throw new LdapException(81, "The LDAP server is unavailable: " + e.Message);
                }
            }
            // BindRequest ::= [APPLICATION 0] SEQUENCE { version INTEGER (3), name LDAPDN, simple [0] OCTET STRING }
            byte[] bind = Tlv(0x60, Concat(Tlv(0x02, new byte[] { 3 }), Tlv(0x04, Encoding.UTF8.GetBytes(name)), Tlv(0x80, Encoding.UTF8.GetBytes(password))));
            Send(bind);
            // LDAPMessage ::= SEQUENCE { messageID INTEGER, BindResponse [APPLICATION 1] SEQUENCE { resultCode ENUMERATED, matchedDN, diagnosticMessage ... } }
            Stream stream = m_Client.GetStream();
            byte[] message = Read(stream, 0x30);
            int offset = 0;
            Element(message, ref offset, 0x02);
            byte[] response = Element(message, ref offset, 0x61);
            offset = 0;
            byte[] code = Element(response, ref offset, 0x0A);
            Element(response, ref offset, 0x04);
            string diagnostic = Encoding.UTF8.GetString(Element(response, ref offset, 0x04));
            int result = 0;
            foreach (byte b in code) result = (result << 8) | b;
            if (result != 0)
                throw new LdapException(result, result == 49 ? "The supplied credential is invalid." : "LDAP result " + result + " " + diagnostic) { ServerErrorMessage = diagnostic };
        }

        public void Dispose()
        {
            if (m_Client == null) return;
            try { Send(new byte[] { 0x42, 0x00 }); } catch (Exception) { }   // UnbindRequest
            m_Client.Close();
            m_Client = null;
        }

        private void Send(byte[] operation)
        {
            byte[] message = Tlv(0x30, Concat(Tlv(0x02, new byte[] { (byte)(++m_MessageId & 0x7F) }), operation));
            m_Client.GetStream().Write(message, 0, message.Length);
        }

        private static byte[] Tlv(byte tag, byte[] value)
        {
            byte[] length = value.Length < 0x80 ? new[] { (byte)value.Length }
                : value.Length < 0x100 ? new byte[] { 0x81, (byte)value.Length } : new byte[] { 0x82, (byte)(value.Length >> 8), (byte)value.Length };
            return Concat(new[] { tag }, length, value);
        }

        private static byte[] Concat(params byte[][] parts)
        {
            MemoryStream all = new MemoryStream();
            foreach (byte[] part in parts) all.Write(part, 0, part.Length);
            return all.ToArray();
        }

        /// <summary>
        /// The content of the element of the given tag at offset, which moves past it.
        /// </summary>
        private static byte[] Element(byte[] data, ref int offset, byte tag)
        {
            if (data[offset++] != tag) throw new LdapException(82, "Unexpected LDAP response");
            int length = data[offset++];
            if (length >= 0x80)
            {
                int count = length & 0x7F;
                length = 0;
                while (count-- > 0) length = (length << 8) | data[offset++];
            }
            byte[] content = new byte[length];
            Array.Copy(data, offset, content, 0, length);
            offset += length;
            return content;
        }

        private static byte[] Read(Stream stream, byte tag)
        {
            Func<int> next = () => { int b = stream.ReadByte(); if (b < 0) throw new LdapException(81, "The LDAP server closed the connection"); return b; };
            if (next() != tag) throw new LdapException(82, "Unexpected LDAP response");
            int length = next();
            if (length >= 0x80)
            {
                int count = length & 0x7F;
                length = 0;
                while (count-- > 0) length = (length << 8) | next();
            }
            byte[] content = new byte[length];
            for (int read = 0; read < length; read += stream.Read(content, read, length - read)) { }
            return content;
        }
    }
}
