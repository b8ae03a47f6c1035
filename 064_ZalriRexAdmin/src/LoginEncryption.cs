namespace ZalriRex.Admin
{
	using System;
	using System.Security.Cryptography;
	using System.Text;

	/// <summary>
	/// The form agents' passwords are stored in (Agents.PassKey) and compared in: the base64 of the
	/// SHA-256 of the password's UTF-8 bytes.
	/// </summary>
	public class LoginEncryption
	{
		public string EncryptPassword(string password)
		{
			using (SHA256 sha = SHA256.Create())
				return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password ?? string.Empty)));
		}

		/// <summary>
		/// True when password matches reference; with referenceIsPlain the reference is a plain
		/// secret and the password its encrypted form, otherwise both are compared as given.
		/// </summary>
		public bool VerifyPassword(string password, string reference, bool referenceIsPlain)
		{
			if (password == null || reference == null)
				return false;
			return string.Equals(password, referenceIsPlain ? EncryptPassword(reference) : reference, StringComparison.Ordinal);
		}
	}
}
