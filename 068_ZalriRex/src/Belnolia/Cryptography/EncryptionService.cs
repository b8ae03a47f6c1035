using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace Belnolia.Cryptography
{
    /// <summary>
    /// Keys of one domain. The persistent key pair lives in an RSA key container named after the
    /// domain, so it survives restarts (Create with create=false opens an existing container only
    /// and gives null when there is none); the ephemeral key pair is made once per process and
    /// domain. Each pair signs (RSA, SHA-256) and encrypts (RSA, PKCS#1 v1.5, base64): what a client
    /// encrypts with the public key (EphemeralXmlKey, PersistentXmlKey) the service decrypts.
    /// </summary>
    public class EncryptionService : IEncryptionService, IDisposable
    {
        private const string ContainerPrefix = "Belnolia.Domain.";
        private static readonly System.Collections.Generic.Dictionary<string, RSACryptoServiceProvider> m_EphemeralProviders =
            new System.Collections.Generic.Dictionary<string, RSACryptoServiceProvider>(StringComparer.OrdinalIgnoreCase);

        private RSACryptoServiceProvider _PersistentCryptoProvider;
        private RSACryptoServiceProvider _EphemeralCryptoProvider;
        private readonly string m_Domain;

        private EncryptionService(string domain, RSACryptoServiceProvider persistent, RSACryptoServiceProvider ephemeral)
        {
            m_Domain = domain;
            _PersistentCryptoProvider = persistent;
            _EphemeralCryptoProvider = ephemeral;
        }

        public static IEncryptionService Create(string domain, bool create)
        {
            CspParameters parameters = new CspParameters();
            parameters.KeyContainerName = ContainerPrefix + domain;
            if (!create) parameters.Flags = CspProviderFlags.UseExistingKey;
            RSACryptoServiceProvider persistent;
            try
            {
                persistent = new RSACryptoServiceProvider(2048, parameters);
                persistent.PersistKeyInCsp = true;
            }
            catch (CryptographicException)
            {
                if (create) throw;
                return null;
            }
            RSACryptoServiceProvider ephemeral;
            lock (m_EphemeralProviders)
            {
                if (!m_EphemeralProviders.TryGetValue(domain ?? string.Empty, out ephemeral))
                {
                    ephemeral = new RSACryptoServiceProvider(2048);
                    ephemeral.PersistKeyInCsp = false;
                    m_EphemeralProviders[domain ?? string.Empty] = ephemeral;
                }
            }
            return new EncryptionService(domain, persistent, ephemeral);
        }

        /// <summary>
        /// Identifies this machine: a hash of its host name and network hardware addresses.
        /// </summary>
        public static string MachineSignature
        {
            get
            {
                StringBuilder sb = new StringBuilder(Environment.MachineName);
                try
                {
                    foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (nic.NetworkInterfaceType != NetworkInterfaceType.Loopback) sb.Append('|').Append(nic.GetPhysicalAddress());
                    }
                }
                catch { }
                using (SHA256 sha = SHA256.Create())
                    return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString())));
            }
        }

        public string Domain { get { return m_Domain; } }

        public string EphemeralKey { get { return Convert.ToBase64String(_EphemeralCryptoProvider.ExportCspBlob(false)); } }
        public string EphemeralXmlKey { get { return _EphemeralCryptoProvider.ToXmlString(false); } }
        public string PersistentKey { get { return Convert.ToBase64String(_PersistentCryptoProvider.ExportCspBlob(false)); } }
        public string PersistentXmlKey { get { return _PersistentCryptoProvider.ToXmlString(false); } }

        /// <summary>
        /// Hash of the persistent public key, base64.
        /// </summary>
        public string PersistentSignature
        {
            get { return Convert.ToBase64String(SimpleByteHash(PersistentKey)); }
        }

        public string DeriveKey(string password, byte[] salt)
        {
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(password, salt, 10000))
                return Convert.ToBase64String(derive.GetBytes(32));
        }

        public string DeriveKey(string password, string salt)
        {
            return DeriveKey(password, Encoding.UTF8.GetBytes(salt));
        }

        public string EphemeralEncrypt(string source) { return Encrypt(_EphemeralCryptoProvider, source); }
        public string EphemeralDecrypt(string source) { return Decrypt(_EphemeralCryptoProvider, source); }
        public string PersistentEncrypt(string source) { return Encrypt(_PersistentCryptoProvider, source); }
        public string PersistentDecrypt(string source) { return Decrypt(_PersistentCryptoProvider, source); }

        public byte[] SimpleByteHash(string source)
        {
            using (SHA256 sha = SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes(source ?? string.Empty));
        }

        public string SimpleHash(string source)
        {
            return Convert.ToBase64String(SimpleByteHash(source));
        }

        public byte[] EphemeralSign(byte[] data)
        {
            return _EphemeralCryptoProvider.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }

        public bool EphemeralVerify(byte[] data, byte[] signature)
        {
            try { return _EphemeralCryptoProvider.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1); }
            catch (CryptographicException) { return false; }
        }

        public void Dispose()
        {
            if (_PersistentCryptoProvider != null) _PersistentCryptoProvider.Dispose();
            _PersistentCryptoProvider = null;
        }

        private static string Encrypt(RSACryptoServiceProvider provider, string source)
        {
            if (source == null) return null;
            return Convert.ToBase64String(provider.Encrypt(Encoding.UTF8.GetBytes(source), false));
        }

        private static string Decrypt(RSACryptoServiceProvider provider, string source)
        {
            if (source == null) return null;
            return Encoding.UTF8.GetString(provider.Decrypt(Convert.FromBase64String(source), false));
        }
    }
}
