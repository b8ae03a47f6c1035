using System.Collections.Specialized;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// An application stores its key/value settings through Add, Remove and the string indexer, and
    /// serves requests through ProcessRequest once Load and Start have succeeded. IsAuthorized
    /// tells whether the authenticated user (null when none) may use it.
    /// </summary>
    public interface IApplication
    {
        bool Load(string appID, IApplicationDefinition appDefinition);
        bool Start();
        bool Unload();
        void Add(string key, string value);
        void Remove(string key);
        bool IsAuthorized(IHttpRequest request, IUserCredentials user);
        string this[string key] { get; set; }
        string ApplicationID { get; }
        NameValueCollection Settings { get; }
        IDomain Domain { get; }
        void ProcessRequest(IHttpRequest request);
    }
}
