using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Data.Odbc;
using System.Security.Principal;
using Microsoft.Win32;

namespace ZalriRex.ApplicationServer
{
    /// <summary>
    /// Handlers get the request together with all session events delivered with it, as one array.
    /// </summary>
    public delegate void EventRequestHandler(IHttpRequest request, IHttpSessionEvent[] sessionEvents);

    public enum HttpServerProcessingMode
    {
        /// <summary>
        /// Zero is None in each of these enums, so an unset value reads as no mode.
        /// </summary>
        None = 0,
        Processed = 1,
        Async = 2
    }

    public enum HttpServerSessionMode
    {
        None = 0,
        Cookie = 1,
        URL = 2,
        Builtin = 3
    }

    public enum HttpServerTransferMode
    {
        Default = 0,
        Chunked = 1
    }

    public enum HttpSessionEventFormat
    {
        /// <summary>
        /// Serialized is zero, so it is the default format for session events.
        /// </summary>
        Serialized = 0,
        PlainText = 1,
        Text = PlainText,
        Base64Text = 2,
        UriText = 3,
        Json = 4,
        // The binary form of the events (sequence, count, DataFormatter values) is the serialized
        // one: DispatcherHttpLink polls with fmt=0 and reads it.
        BinaryTLV1 = Serialized,
        Binary = BinaryTLV1,
        AjaxDiv = 6,
        Command = 7,
        Compatible = 8,
        EventText = 9,
        FullByteStreamed = 10,
        JavaScript = 11
    }

    public interface IAgentStationValidator
    {
        void Init(ICtiSettings settings);

        bool Validate(string phone);
    }

    // Exposes attributes that define a remote application
    public interface IApplicationDefinition
    {
        /// <summary>
        /// "Q" must never be used as an application or session id, because it marks queued IVR.
        /// </summary>
        string ApplicationID { get; } // cannot be "Q", reserved for queued IVR
        string SessionID { get; } // cannot be "Q", reserved for queued IVR
        string Name { get; }
        Type HandlerType { get; }
        bool Preload { get; }
        bool DebugMode { get; }
        bool SessionLess { get; }
        string RedirectOnSessionExpired { get; }
        TimeSpan SessionTimeout { get; }
        bool ReuseSessionId { get; }
        AuthenticationMode Authentication { get; }
        IApplication Application { get; }
        NameValueCollection Settings { get; }
        IDomain Domain { get; }
        HttpApplicationCommonSettings PluginSettings { get; }
    }

    public interface IApplicationServerAddOn
    {
        /// <summary>
        /// The settings string is handed over once at load time; OnStart and OnStop get only the
        /// server.
        /// </summary>
        void OnLoad(IApplicationServer mainApplication, string[] args, string settings);
        void OnStart(IApplicationServer mainApplication);
        void OnStop(IApplicationServer mainApplication);
    }

    public interface IApplicationServerAddOn2 : IApplicationServerAddOn
    {
        /// <summary>
        /// Adds typed extra settings next to the base OnLoad; the host picks the overload by the
        /// interface it finds.
        /// </summary>
        void OnLoad(IApplicationServer mainApplication, string[] args, string settings, IDictionary<string, string> extraSettings);
    }

    public interface IApplicationServerAddOn3 : IApplicationServerAddOn
    {
        /// <summary>
        /// Same as IApplicationServerAddOn2 but the extra settings are passed as an untyped object.
        /// </summary>
        void OnLoad(IApplicationServer mainApplication, string[] args, string settings, object extraSettings);
    }

    // Exposes remote methods to call from client domains
    public interface IApplicationServerCustomObject
    {
        /// <summary>
        /// Members are named by string at run time, so renaming a remote member breaks callers
        /// without a compile error.
        /// </summary>
        object Invoke(string method, params object[] parameters);
        object Get(string property);
        void Set(string property, object value);
    }

    // Abstract generation of objects inherited from a remote class
    public interface IApplicationServerTypeFactory
    {
        /// <summary>
        /// The type CreateInstance builds, reported so the host can register it without creating an
        /// instance.
        /// </summary>
        Type GetRealType();

        /// <summary>
        /// Creates a new instance of the real type
        /// </summary>
        /// <param name="activationData">Data needed for initialization as in constructor</param>
        object CreateInstance(Object[] activationData);
    }

    public interface IApplicationServerTypeFactory2 : IApplicationServerTypeFactory
    {
        // Events subscribed
        void OnRegister();
        void OnUnregister();

        /// <summary>
        /// When true, the host creates objects before the first request instead of on demand.
        /// </summary>
        bool MustPreload { get; }
    }

    public interface IApplicationServerTypeFactory3 : IApplicationServerTypeFactory2
    {
        /// <summary>
        /// Indicate that all the objects created must use the same AppDomain to share variables/data globally
        /// </summary>
        bool MustShareHandler { get; }
    }

    public interface IApplicationServerTypeFactory4 : IApplicationServerTypeFactory3
    {
        /// <summary>
        /// Indicates no object created by the factory can be used without previous authentication. 
        /// </summary>
        AuthenticationMode? MustAuthenticate { get; }
    }

    public interface IAsyncIpServer : IIpServer
    {
        TraceSource TraceSource { get; set; }
        /// <summary>
        /// Buffers come from a shared pool; anything taken from it is expected to go back.
        /// </summary>
        Pool<AsyncBuffer> AsyncBuffersPool { get; }
    }

    public interface IAuthenticationApp
    {
        void ProcessAuthenticateRequest(IHttpRequest request, SortedDictionary<string, string> commands, string[] parameters);
        /// <summary>
        /// trustedAuthentication lets the check accept the user on outside trust instead of only
        /// the password.
        /// </summary>
        bool AuthenticateUser(object agent, string password, bool trustedAuthentication);
        string EncryptStorage(string userId, string passkey);
    }
}
