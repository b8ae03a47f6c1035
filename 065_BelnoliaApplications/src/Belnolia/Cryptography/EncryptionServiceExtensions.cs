/*
 * Builds and checks compact JWT strings signed with RS256 through an EncryptionService. BuildToken
 * serializes a JSON header and the payload, encodes each as unpadded URL-safe Base64, signs the
 * text "header.payload", and joins the three parts with dots. VerifyToken splits that form apart
 * again, decodes header and payload, and checks the signature over the same text. Both take a
 * usePersistentKey flag that picks between the service's ephemeral sign and verify methods and its
 * persistent RSA provider, so a token verifies only with the same choice it was built with.
 */
#region

using System.Text;
using System.Security.Claims;
using System.Security.Cryptography;

using System.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.IdentityModel.Tokens;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#endregion

namespace Belnolia.Cryptography
{
    public static class EncryptionServiceExtensions
    {
        public static string Base64ToBase64Url(string base64)
        {
            // Example: "+/8=" becomes "-_8"; the '=' padding is dropped because JWT segments carry
            // none.
            return base64.Replace("+", "-").Replace("/", "_").TrimEnd('=');
        }

        public static string Base64UrlToBase64(string base64url)
        {
            string result = base64url.Replace("-", "+").Replace("_", "/");
            // Restores padding from the length: "-_8" has 3 characters, so 3 % 4 adds one '=' to
            // give "+/8="; a length of 2 mod 4 gets "==", and a multiple of 4 needs none.
            switch (result.Length % 4)
            {
                case 2: result += "=="; break;
                case 3: result += "="; break;
            }
            return result;
        }

        public static string ToBase64Url(byte[] data)
        {
            return Base64ToBase64Url(System.Convert.ToBase64String(data));
        }

        public static byte[] FromBase64Url(string base64url)
        {
            return System.Convert.FromBase64String(Base64UrlToBase64(base64url));
        }

        public static string BuildToken(this EncryptionService service, object payload, bool usePersistentKey = false)
        {
            // The object is serialized with Json.NET default settings, then signed through the
            // string overload.
            return BuildToken(service, Newtonsoft.Json.JsonConvert.SerializeObject(payload), usePersistentKey);
        }

        public static string BuildToken(this EncryptionService service, string payload, bool usePersistentKey = false)
        {
            // header
            dynamic header = new System.Dynamic.ExpandoObject();
            header.typ = "JWT";
            header.alg = "RS256";
            if (usePersistentKey)
            {
                // kid is added only for persistent-key tokens and comes from the service's hash of
                // its PersistentSignature, converted to URL-safe form.
                header.kid = Base64ToBase64Url(service.SimpleHash(service.PersistentSignature));
            }
            // The signed text is the encoded header and payload rather than the raw JSON, so a
            // verifier can check it directly from the token's first two segments.
            string encodedheader = ToBase64Url(System.Text.Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(header)));
            string encodedpayload = ToBase64Url(System.Text.Encoding.UTF8.GetBytes(payload));
            string signature = "";
            if (usePersistentKey)
            {
                // Reads the non-public _PersistentCryptoProvider field by reflection and signs
                // with SHA-256 and PKCS#1 v1.5 padding, matching the RS256 header.
                signature = ToBase64Url((service.GetType().InvokeMember("_PersistentCryptoProvider", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetField, null, service, new object[] { }) as System.Security.Cryptography.RSACryptoServiceProvider).SignData(System.Text.Encoding.UTF8.GetBytes(encodedheader + '.' + encodedpayload), System.Security.Cryptography.HashAlgorithmName.SHA256, System.Security.Cryptography.RSASignaturePadding.Pkcs1));
            }
            else
            {
                signature = ToBase64Url(service.EphemeralSign(System.Text.Encoding.UTF8.GetBytes(encodedheader + '.' + encodedpayload)));
            }
            return string.Join(".", new string[] { encodedheader, encodedpayload, signature });
        }

        public static bool VerifyToken(this EncryptionService service, string signedToken, out string header, out string payload, bool usePersistentKey = false)
        {
            header = null;
            payload = null;
            string[] tokens = signedToken.Split('.');
            // Anything other than exactly three dot-separated parts fails before decoding, and
            // header and payload stay null.
            if (tokens.Length != 3) return false;
            // Header and payload are set before the signature check, so they may hold decoded text
            // even when the method returns false.
            header = System.Text.Encoding.UTF8.GetString(FromBase64Url(tokens[0]));
            payload = System.Text.Encoding.UTF8.GetString(FromBase64Url(tokens[1]));

            // Rebuilds the signed bytes from the segments exactly as received, the same way
            // BuildToken formed them.
            byte[] data = System.Text.Encoding.UTF8.GetBytes(tokens[0] + '.' + tokens[1]);
            if (usePersistentKey)
            {
                if (!(service.GetType().InvokeMember("_PersistentCryptoProvider", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetField, null, service, new object[] { }) as System.Security.Cryptography.RSACryptoServiceProvider).VerifyData(data, FromBase64Url(tokens[2]), System.Security.Cryptography.HashAlgorithmName.SHA256, System.Security.Cryptography.RSASignaturePadding.Pkcs1))
                {
                    return false;
                }
            }
            else
            {
                if (!service.EphemeralVerify(data, FromBase64Url(tokens[2])))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
