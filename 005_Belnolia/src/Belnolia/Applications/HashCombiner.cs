/*
 * Merges two hex hash strings into one lowercase SHA-256 hex digest. Blank inputs short-circuit;
 * otherwise each trimmed string is parsed to bytes, the two arrays are joined in order, and the
 * result is hashed.
 */
namespace Belnolia.Applications
{
    using System;
    using System.Security.Cryptography;

    /// <summary>
    /// Utility class for combining hashes
    /// </summary>
    public class HashCombiner
    {
        public HashCombiner()
        {
        }

        /// <summary>
        /// Combines two hashes using concatenation and SHA256
        /// </summary>
        /// <param name="hash1">First hash</param>
        /// <param name="hash2">Second hash</param>
        /// <returns>Combined hash</returns>
        public static string CombineHashes(string hash1, string hash2)
        {
            if (string.IsNullOrWhiteSpace(hash1) && string.IsNullOrWhiteSpace(hash2))
            {
                return string.Empty;
            }

            // When only one side is blank, the other is returned trimmed but not rehashed, so the
            // output is not always a SHA-256 digest.
            if (string.IsNullOrWhiteSpace(hash1))
            {
                return hash2?.Trim() ?? string.Empty;
            }

            if (string.IsNullOrWhiteSpace(hash2))
            {
                return hash1?.Trim() ?? string.Empty;
            }

            hash1 = hash1.Trim();
            hash2 = hash2.Trim();

            // Convert hex strings to bytes
            var bytes1 = SafeHexToBytes(hash1);
            // An unparseable side contributes no bytes: "ab" with "zz" hashes only the byte 0xAB.
            // Argument order changes the result.
            var bytes2 = SafeHexToBytes(hash2);

            // Concatenate bytes
            var combinedBytes = new byte[bytes1.Length + bytes2.Length];
            System.Buffer.BlockCopy(bytes1, 0, combinedBytes, 0, bytes1.Length);
            System.Buffer.BlockCopy(bytes2, 0, combinedBytes, bytes1.Length, bytes2.Length);

            // Compute SHA256hash of combined bytes
            using (var sha256 = SHA256.Create())
            {
                var combinedHash = sha256.ComputeHash(combinedBytes);
                // BitConverter yields "AB-CD-..."; stripping dashes gives 64 hex characters for
                // the 32-byte digest.
                return BitConverter.ToString(combinedHash).Replace("-", "").ToLowerInvariant();
            }
        }

        private static byte[] SafeHexToBytes(string hex)
        {
            // Odd-length input such as "abc" is rejected whole.
            if (string.IsNullOrWhiteSpace(hex) || hex.Length % 2 != 0)
            {
                return Array.Empty<byte>();
            }

            try
            {
                int length = hex.Length;
                var bytes = new byte[length / 2];
                for (int i = 0; i < length; i += 2)
                {
                    // Each character pair becomes one byte, so "1f" becomes 31.
                    bytes[i / 2] = System.Convert.ToByte(hex.Substring(i, 2), 16);
                }
                return bytes;
            }
            catch
            {
                return Array.Empty<byte>();
            }
        }
    }
}
