using System;
using System.Collections.Generic;
using Belnolia.Applications.AgentExtensions;
using ZalriRex.ApplicationServer;

namespace ZalriRex.ContextData
{
    /// <summary>
    /// The agent function ContextDataExecute(Source, Exec, Parameters): runs stored procedure Exec
    /// on the connection of setting Source, as /APP/SOURCE/EXEC?PARAMETERS does, and answers the
    /// agent's request itself (Parameters: "@name=t,value&amp;...&amp;output=csv").
    /// </summary>
    public class ContextDataExecute : IExtensionFunction2
    {
        private readonly HttpApplication m_App;

        public ContextDataExecute(HttpApplication app)
        {
            m_App = app;
        }

        public string Name { get { return "ContextDataExecute"; } }

        public ExtensionParameter[] Parameters
        {
            get { return new ExtensionParameter[] { new ExtensionParameter(SimpleDataType.String, "Source"), new ExtensionParameter(SimpleDataType.String, "Exec"), new ExtensionParameter(SimpleDataType.String, "Parameters") }; }
        }

        public bool IsRequestProcessor { get { return true; } }

        public object Invoke(IHttpSession session, IAgentInfo agentInfo, object[] parameters)
        {
            return null;
        }

        public object Invoke(IHttpSession session, IHttpRequest request, IAgentInfo agentInfo, object[] parameters)
        {
            SortedDictionary<string, string> commands = ContextDataListMatching.Split(parameters[2] as string);
            commands["source"] = parameters[0] as string;
            commands["exec"] = parameters[1] as string;
            m_App.ProcessRemoteDataRequest(request, commands, null, null, null);
            return null;
        }
    }

    /// <summary>
    /// The agent function ContextDataListMatching(Context, Activity, Contact, XApp, Filters): the
    /// records of the helper assembly XApp that match Filters ("name=value&amp;..."), as XML.
    /// </summary>
    public class ContextDataListMatching : IExtensionFunction
    {
        private readonly HttpApplication m_App;

        public ContextDataListMatching(HttpApplication app)
        {
            m_App = app;
        }

        public string Name { get { return "ContextDataListMatching"; } }

        public ExtensionParameter[] Parameters
        {
            get { return new ExtensionParameter[] { new ExtensionParameter(SimpleDataType.String, "Context"), new ExtensionParameter(SimpleDataType.String, "Activity"), new ExtensionParameter(SimpleDataType.String, "Contact"), new ExtensionParameter(SimpleDataType.String, "XApp"), new ExtensionParameter(SimpleDataType.String, "Filters") }; }
        }

        public object Invoke(IHttpSession session, IAgentInfo agentInfo, object[] parameters)
        {
            SortedDictionary<string, string> filters = Split(parameters[4] as string);
            return m_App.ListMatchingData(parameters[0] as string, parameters[1] as string, parameters[2] as string, parameters[3] as string,
                new List<string>(filters.Keys).ToArray(), new List<string>(filters.Values).ToArray()).OuterXml;
        }

        /// <summary>"a=1&amp;b=2" as names (lower case, as the query of a request) and unescaped values.</summary>
        internal static SortedDictionary<string, string> Split(string query)
        {
            SortedDictionary<string, string> values = new SortedDictionary<string, string>();
            foreach (string pair in (query ?? string.Empty).Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] nameValue = pair.Split(new char[] { '=' }, 2);
                values[nameValue[0].ToLowerInvariant()] = nameValue.Length < 2 ? null : Uri.UnescapeDataString(nameValue[1]);
            }
            return values;
        }
    }
}
