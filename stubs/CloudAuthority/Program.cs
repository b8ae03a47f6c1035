// Stand-in for the cloud sign-in authority (an OpenID Connect provider) that the sign-on applications
// (065 BearerAuthenticationProvider / JwksTokenValidator, setting "cloudAuthority") and the Web API
// (002 CloudJwtAuthenticationMiddleware and CloudUserInfoService, Authority) trust. It listens on this
// machine only; its issuer is its own address, http://127.0.0.1:<port>. It keeps one RSA key for the
// run, and signs RS256 access tokens with it:
//
//   GET  /.well-known/openid-configuration    discovery document (issuer, jwks_uri, token and userinfo endpoints)
//   GET  /.well-known/jwks.json               the public key (kty RSA, kid, n, e)
//   POST /codes                               instance_id, local_user_id [, name, email]: a one-time local access code,
//                                             valid 5 minutes (what a user asks the cloud portal for)
//   POST /oauth/token                         grant_type=urn:custom:local_access_code, instance_id, local_user_id, code:
//                                             the code is used up and an access token comes back (aud = instance_id,
//                                             uid = sub = local_user_id); else 400 invalid_grant
//   GET  /userinfo                            Authorization: Bearer <access token>: the claims of a valid token; else 401
//
//   dotnet stubs/CloudAuthority/bin/Debug/net10.0/CloudAuthority.dll [--port 8098] [--lifetime <token seconds, 3600>]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CloudAuthorityStandIn
{
    public static class Program
    {
        private const string CodeGrant = "urn:custom:local_access_code";
        private static readonly RSA s_Key = RSA.Create(2048);
        private static readonly string s_KeyId = Guid.NewGuid().ToString("N");
        private static readonly Dictionary<string, Code> s_Codes = new Dictionary<string, Code>();
        private static string s_Issuer;
        private static int s_Lifetime = 3600;

        private sealed class Code
        {
            public string Instance, User, Name, Email;
            public DateTime Expires;
        }

        public static int Main(string[] args)
        {
            int port = 8098;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--lifetime") s_Lifetime = int.Parse(args[i + 1]);
            }
            s_Issuer = "http://127.0.0.1:" + port;
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(s_Issuer + "/");
                listener.Start();
                Console.WriteLine("Cloud authority stand-in listening on {0}", s_Issuer);
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    try
                    {
                        Answer(context);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine(ex.Message);
                        try { Send(context.Response, 500, new JsonObject { ["error"] = "server_error" }); } catch { }
                    }
                }
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath.TrimEnd('/');
            Dictionary<string, string> form = request.HttpMethod == "POST" ? ReadForm(request) : new Dictionary<string, string>();
            Console.WriteLine("{0} {1} from {2}", request.HttpMethod, path, request.RemoteEndPoint);
            if (request.HttpMethod == "GET" && path == "/.well-known/openid-configuration")
            {
                Send(context.Response, 200, new JsonObject
                {
                    ["issuer"] = s_Issuer,
                    ["jwks_uri"] = s_Issuer + "/.well-known/jwks.json",
                    ["token_endpoint"] = s_Issuer + "/oauth/token",
                    ["userinfo_endpoint"] = s_Issuer + "/userinfo",
                    ["grant_types_supported"] = new JsonArray(CodeGrant),
                    ["response_types_supported"] = new JsonArray("token"),
                    ["subject_types_supported"] = new JsonArray("public"),
                    ["id_token_signing_alg_values_supported"] = new JsonArray("RS256"),
                });
            }
            else if (request.HttpMethod == "GET" && path == "/.well-known/jwks.json")
            {
                RSAParameters p = s_Key.ExportParameters(false);
                JsonObject key = new JsonObject { ["kty"] = "RSA", ["use"] = "sig", ["alg"] = "RS256", ["kid"] = s_KeyId, ["n"] = Base64Url(p.Modulus), ["e"] = Base64Url(p.Exponent) };
                Send(context.Response, 200, new JsonObject { ["keys"] = new JsonArray(key) });
            }
            else if (request.HttpMethod == "POST" && path == "/codes")
            {
                string instance = Get(form, "instance_id"), user = Get(form, "local_user_id");
                if (string.IsNullOrEmpty(instance) || string.IsNullOrEmpty(user))
                {
                    Send(context.Response, 400, new JsonObject { ["error"] = "invalid_request" });
                    return;
                }
                string code = RandomNumberGenerator.GetInt32(100000000, 1000000000).ToString();
                lock (s_Codes)
                    s_Codes[code] = new Code { Instance = instance, User = user, Name = Get(form, "name"), Email = Get(form, "email"), Expires = DateTime.UtcNow.AddMinutes(5) };
                Send(context.Response, 200, new JsonObject { ["code"] = code, ["expires_in"] = 300 });
            }
            else if (request.HttpMethod == "POST" && path == "/oauth/token")
            {
                Code granted = null;
                if (Get(form, "grant_type") == CodeGrant)
                {
                    string code = Get(form, "code") ?? string.Empty;
                    lock (s_Codes)
                    {
                        Code c;
                        if (s_Codes.TryGetValue(code, out c))
                        {
                            s_Codes.Remove(code);
                            if (c.Expires > DateTime.UtcNow && c.Instance == Get(form, "instance_id") && c.User == Get(form, "local_user_id"))
                                granted = c;
                        }
                    }
                }
                else
                {
                    Send(context.Response, 400, new JsonObject { ["error"] = "unsupported_grant_type" });
                    return;
                }
                if (granted == null)
                {
                    Send(context.Response, 400, new JsonObject { ["error"] = "invalid_grant" });
                    return;
                }
                Send(context.Response, 200, new JsonObject
                {
                    ["access_token"] = Token(granted),
                    ["token_type"] = "Bearer",
                    ["expires_in"] = s_Lifetime,
                    ["scope"] = "openid profile",
                });
            }
            else if (request.HttpMethod == "GET" && path == "/userinfo")
            {
                string auth = request.Headers["Authorization"] ?? string.Empty;
                JsonObject claims = auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? Verify(auth.Substring(7).Trim()) : null;
                if (claims == null)
                {
                    context.Response.Headers["WWW-Authenticate"] = "Bearer error=\"invalid_token\"";
                    Send(context.Response, 401, new JsonObject { ["error"] = "invalid_token" });
                    return;
                }
                JsonObject info = new JsonObject { ["sub"] = claims["sub"]?.GetValue<string>(), ["preferred_username"] = claims["local_user_id"]?.GetValue<string>() };
                foreach (string name in new[] { "name", "email" })
                    if (claims[name] != null) info[name] = claims[name].GetValue<string>();
                Send(context.Response, 200, info);
            }
            else
            {
                Send(context.Response, 404, new JsonObject { ["error"] = "not_found" });
            }
        }

        /// <summary>
        /// An RS256 JWT for the user a code was issued to, signed with the key of the JWKS.
        /// </summary>
        private static string Token(Code code)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            JsonObject header = new JsonObject { ["typ"] = "JWT", ["alg"] = "RS256", ["kid"] = s_KeyId };
            JsonObject payload = new JsonObject
            {
                ["iss"] = s_Issuer,
                ["aud"] = code.Instance,
                ["sub"] = code.User,
                ["uid"] = code.User,
                ["local_user_id"] = code.User,
                ["instance_id"] = code.Instance,
                ["scope"] = "openid profile",
                ["iat"] = now,
                ["nbf"] = now,
                ["exp"] = now + s_Lifetime,
            };
            if (code.Name != null) payload["name"] = code.Name;
            if (code.Email != null) payload["email"] = code.Email;
            string signed = Base64Url(Encoding.UTF8.GetBytes(header.ToJsonString())) + "." + Base64Url(Encoding.UTF8.GetBytes(payload.ToJsonString()));
            byte[] signature = s_Key.SignData(Encoding.ASCII.GetBytes(signed), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return signed + "." + Base64Url(signature);
        }

        /// <summary>
        /// The claims of a token this authority signed and that has not expired; null otherwise.
        /// </summary>
        private static JsonObject Verify(string token)
        {
            try
            {
                string[] parts = token.Split('.');
                if (parts.Length != 3) return null;
                if (!s_Key.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), FromBase64Url(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                    return null;
                JsonObject claims = JsonNode.Parse(FromBase64Url(parts[1])).AsObject();
                return claims["exp"].GetValue<long>() > DateTimeOffset.UtcNow.ToUnixTimeSeconds() ? claims : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static Dictionary<string, string> ReadForm(HttpListenerRequest request)
        {
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string name = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                form[name] = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return form;
        }

        private static string Get(Dictionary<string, string> form, string name)
        {
            string value;
            return form.TryGetValue(name, out value) ? value : null;
        }

        private static void Send(HttpListenerResponse response, int status, JsonObject body)
        {
            byte[] data = Encoding.UTF8.GetBytes(body.ToJsonString());
            response.StatusCode = status;
            response.ContentType = "application/json";
            response.OutputStream.Write(data, 0, data.Length);
            response.Close();
        }

        private static string Base64Url(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static byte[] FromBase64Url(string text)
        {
            string b = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(b.PadRight(b.Length + (4 - b.Length % 4) % 4, '='));
        }
    }
}
