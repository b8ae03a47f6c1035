// Stand-in for the Facebook C# SDK (not served here): the Graph API client and its JSON object as the admin
// dialogs (019) use them. The Graph service is outside and cannot be reached from here: every request fails
// as an unreachable service does, with a WebException, and the dialogs report the check as failed.
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace Facebook
{
    public class FacebookClient
    {
        public FacebookClient()
        {
        }

        public FacebookClient(string accessToken)
        {
            AccessToken = accessToken;
        }

        public string AccessToken { get; set; }

        /// <summary>
        /// GET of a Graph path ("me", "me/accounts", an application id...): its JSON object.
        /// </summary>
        public object Get(string path)
        {
            throw new WebException("The Facebook Graph service cannot be reached (stand-in): GET " + path, WebExceptionStatus.ConnectFailure);
        }
    }

    /// <summary>
    /// A JSON object of the Graph API: its members by name; ToString gives the JSON text.
    /// </summary>
    public class JsonObject : Dictionary<string, object>
    {
        public override string ToString()
        {
            StringBuilder json = new StringBuilder("{");
            foreach (KeyValuePair<string, object> member in this)
            {
                if (json.Length > 1) json.Append(',');
                json.Append('"').Append(member.Key).Append("\":");
                if (member.Value is string) json.Append('"').Append(((string)member.Value).Replace("\\", "\\\\").Replace("\"", "\\\"")).Append('"');
                else if (member.Value is bool) json.Append((bool)member.Value ? "true" : "false");
                else json.Append(member.Value == null ? "null" : member.Value.ToString());
            }
            return json.Append('}').ToString();
        }
    }
}
