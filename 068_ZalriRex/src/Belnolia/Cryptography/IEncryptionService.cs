/*
 * Offers two key sets, ephemeral and persistent, each in a plain and an XML form, with matching
 * string encrypt and decrypt pairs.
 */
namespace Belnolia.Cryptography
{
    public interface IEncryptionService
    {
        string Domain { get; }
        string EphemeralKey { get; }
        string EphemeralXmlKey { get; }
        string PersistentKey { get; }
        string PersistentXmlKey { get; }
        /// <summary>
        /// Derives a key from a password, with the salt given either as bytes or as a string.
        /// </summary>
        string DeriveKey(string password, byte[] salt);
        string DeriveKey(string password, string salt);
        /// <summary>
        /// Dispose is declared here rather than inherited from IDisposable, so a using statement on
        /// this interface type does not compile.
        /// </summary>
        void Dispose();
        string EphemeralDecrypt(string source);
        string EphemeralEncrypt(string source);
        string PersistentDecrypt(string source);
        string PersistentEncrypt(string source);
        /// <summary>
        /// Hashes a string into either a byte array or a string.
        /// </summary>
        byte[] SimpleByteHash(string source);
        string SimpleHash(string source);
        /// <summary>
        /// EphemeralVerify takes the data together with a signature, matching the byte output of
        /// EphemeralSign.
        /// </summary>
        byte[] EphemeralSign(byte[] data);
        bool EphemeralVerify(byte[] data, byte[] signature);
    }
}
