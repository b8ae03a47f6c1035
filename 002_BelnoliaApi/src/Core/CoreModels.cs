using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace Belnolia.Api.Core
{
    /// <summary>
    /// Invalid model state response object
    /// </summary>
    [Serializable]
    [System.ComponentModel.Description("Invalid model state")]
    public class InvalidModelStateModel
    {
        /// <summary>
        /// Error message
        /// </summary>
        [DataMember]
#pragma warning disable 1591
        public string Message { get; set; }
        /// <summary>
        /// Model validation error
        /// </summary>
        [DataMember]
        public Dictionary<string, string[]> ModelState { get; set; }
#pragma warning restore 1591
    }


    /// <summary>
    /// Mmpty response for request that does not require response data
    /// </summary>
    [Serializable]
    [System.ComponentModel.Description("No content")]
    public class EmptyModel
    {
    }

    /// <summary>
    /// Error response object, this object is used along with Http status InternalServerError (500)
    /// </summary>
    [Serializable]
    [System.ComponentModel.Description("Error")]
    public class ErrorModel
    {
        /// <summary>
        /// Error message
        /// </summary>
        [DataMember]
        public string Message;
    }

    /// <summary>
    /// Current api status object
    /// </summary>
    [Serializable]
    public class CoreVersionModel
    {
        /// <summary>
        /// Version of the server on which the gateway is currently running
        /// </summary>
        [DataMember]
        public string ServerVersion;

        /// <summary>
        /// Version of the gateway
        /// </summary>
        [DataMember]
        public string GatewayVersion;

        /// <summary>
        /// Default constructor
        /// </summary>
        public CoreVersionModel()
            : base()
        {
            // The executing assembly is the gateway itself, while the entry assembly is the host
            // process, which is why the two versions can differ.
            System.Version gatewayAssemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // GetEntryAssembly returns null when the host is not a managed executable, and this
            // line then throws.
            System.Version serverAssemblyVersion = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;

            this.GatewayVersion = string.Format("{0}", gatewayAssemblyVersion.Revision);
            this.ServerVersion = string.Format("{0}.{1}.{2}", serverAssemblyVersion.Major, serverAssemblyVersion.Minor, serverAssemblyVersion.Build);
        }
    }

    public class CoreModuleInfo
    {
        public string id;
        public string version;
    }

    public class CoreApiInfo
    {
        public CoreVersionModel version;
        /// <summary>
        /// The capacity of 50 is only an initial size; the list grows past it.
        /// </summary>
        public List<CoreModuleInfo> modules = new List<CoreModuleInfo>(50);
        public CoreApiInfo()
        {
            version = new CoreVersionModel();

            // Get all controllers

            foreach(System.Reflection.Assembly a in System.AppDomain.CurrentDomain.GetAssemblies())
            {
                // Some loaded assemblies throw from GetExportedTypes, dynamic ones for example, so
                // each assembly is tried on its own and failures are skipped silently.
                try
                {
                    foreach (System.Reflection.TypeInfo ti in a.GetExportedTypes())
                    {
                        // Any exported type carrying VersionAttribute is listed as a module,
                        // controller or not.
                        Attribute version = ti.GetCustomAttribute(typeof(VersionAttribute));
                        if (version != null)
                        {
                            // The id is the type name with every "Controller" removed and
                            // lowercased, so WorkflowController becomes "workflow", matching its
                            // route prefix.
                            modules.Add(new CoreModuleInfo()
                            {
                                id = ti.Name.Replace("Controller", "").ToLower(),
                                version = ((VersionAttribute)version).VersionString
                            }); 
                        }
                    }
                }
                catch
                {
                }
            }
        }
    }

    /// <summary>
    /// Approval callback basic information
    /// </summary>
    [Serializable]
    public class CoreAuthorization
    {
        /// <summary>
        /// Authorization mode
        /// </summary>
        public enum CoreAuthorizationMode
        {
            /// <summary>
            /// Bearer Authorization
            /// </summary>
            bearerToken = 0
        }

        /// <summary>
        /// Callback authorization type, always bearer
        /// </summary>
        [DataMember]
        public CoreAuthorizationMode mode;

        /// <summary>
        /// Authorization code
        /// </summary>
        [DataMember]
        public string token;
    }
}
