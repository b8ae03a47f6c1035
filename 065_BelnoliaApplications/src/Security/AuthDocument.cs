/*
 * Carries a token endpoint's JSON response; the lower_snake property names match the JSON keys, so
 * Json.NET maps them without attributes.
 */
namespace Belnolia.Applications.Security
{
    public class AuthDocument
    {
        public string access_token { get; set; }
        public string refresh_token { get; set; }
        public string id_token { get; set; }
        public string token_type { get; set; }
        public int expires_in { get; set; }

        public string scope { get; set; }


        public AuthDocument()
        {

        }

    }
}
