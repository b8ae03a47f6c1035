using System;
using System.Activities;
using System.Activities.XamlIntegration;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Belnolia.Api
{
    /// <summary>
    /// A workflow of the API application: the manifest ("manifest.xml") of a folder under the application's
    /// "workflows" setting, with the assemblies of that folder. Invoke runs the manifest's handler of an event
    /// through BelnoliaWorkflowExecutionInstance. The agent sessions and the dialer reach a workflow by its id
    /// (GetEngineById), the routes by its name or id (GetEngine).
    /// </summary>
    public class BelnoliaWorkflowEngine
    {
        public const string ManifestFileName = "manifest.xml";

        private static readonly ConcurrentDictionary<Guid, BelnoliaWorkflowEngine> s_ById = new ConcurrentDictionary<Guid, BelnoliaWorkflowEngine>();
        private static readonly ConcurrentDictionary<string, Assembly> s_Assemblies = new ConcurrentDictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);
        private readonly WorkflowManifest m_Manifest;

        static BelnoliaWorkflowEngine()
        {
            // Handler types name the workflow assemblies, which are loaded from the workflow folders.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                Assembly assembly;
                return s_Assemblies.TryGetValue(new AssemblyName(args.Name).Name, out assembly) ? assembly : null;
            };
        }

        private BelnoliaWorkflowEngine(ApiApplication application, WorkflowManifest manifest)
        {
            Application = application;
            m_Manifest = manifest;
        }

        [JsonIgnore]
        public ApiApplication Application { get; private set; }

        public Guid Id { get { return m_Manifest.Id; } }
        public string Name { get { return m_Manifest.Name; } }
        public string Editor { get { return m_Manifest.Editor; } }

        /// <summary>The events the workflow handles, with how.</summary>
        public IEnumerable<object> Handlers
        {
            get { return m_Manifest.Handlers.Select(h => new { Event = h.EventCode.ToString(), Mode = h.ExecutionMode.ToString(), h.Target }); }
        }

        /// <summary>
        /// Loads the workflows of the folders under the given folder (relative to the server's folder);
        /// a manifest that cannot be read is logged and left out.
        /// </summary>
        public static void Load(ApiApplication application, string folder)
        {
            if (string.IsNullOrEmpty(folder))
                return;
            folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder);
            if (!Directory.Exists(folder))
                return;
            foreach (string file in Directory.GetFiles(folder, ManifestFileName, SearchOption.AllDirectories))
            {
                try
                {
                    foreach (string dll in Directory.GetFiles(Path.GetDirectoryName(file), "*.dll"))
                    {
                        Assembly assembly = Assembly.LoadFrom(dll);
                        s_Assemblies[assembly.GetName().Name] = assembly;
                    }
                    var engine = new BelnoliaWorkflowEngine(application, new WorkflowManifest(file));
                    s_ById[engine.Id] = engine;
                }
                catch (Exception ex)
                {
                    ApiAddOn.Monitoring?.Log(file + ": " + ex.Message, "ApiProcessor");
                }
            }
        }

        /// <summary>The workflow of the application named key (its name or its id); null when there is none.</summary>
        public static BelnoliaWorkflowEngine GetEngine(ApiApplication application, string key)
        {
            return s_ById.Values.FirstOrDefault(e => e.Application == application
                && (string.Equals(e.Name, key, StringComparison.OrdinalIgnoreCase) || string.Equals(e.Id.ToString(), key, StringComparison.OrdinalIgnoreCase)));
        }

        public static BelnoliaWorkflowEngine GetEngineById(Guid workflowId)
        {
            BelnoliaWorkflowEngine engine;
            return s_ById.TryGetValue(workflowId, out engine) ? engine : null;
        }

        /// <summary>
        /// Runs the workflow's handler of an event ("Agent.Qualification", "OnQualificationDone"...) with the
        /// given parameters and returns its results by argument name (null when the workflow does not handle
        /// the event). A posted JSON body gives the values of the activity's arguments of the same names.
        /// </summary>
        public IDictionary<string, object> Invoke(string workflowEvent, params object[] parameters)
        {
            var values = new List<object>();
            foreach (object parameter in parameters ?? new object[0])
            {
                if (parameter is JObject body)
                    values.AddRange(BindBody(workflowEvent, body));
                else
                    values.Add(parameter);
            }
            return new BelnoliaWorkflowExecutionInstance().Execute(m_Manifest, workflowEvent, values.ToArray());
        }

        private IEnumerable<object> BindBody(string workflowEvent, JObject body)
        {
            var code = (WorkflowEventCodes)Enum.Parse(typeof(WorkflowEventCodes), workflowEvent.Replace('.', '_'), true);
            WorkflowHandler handler = m_Manifest.Handlers.FirstOrDefault(h => h.EventCode == code);
            if (handler == null)
                yield break;
            Type activity = handler.ExecutionMode == WorkflowExecutionModes.XamlSource
                ? ActivityXamlServices.Load(Path.Combine(m_Manifest.Path, handler.Target)).GetType()
                : Type.GetType(handler.Target, true);
            foreach (PropertyInfo property in activity.GetProperties())
            {
                if (!property.PropertyType.IsGenericType)
                    continue;
                Type argument = property.PropertyType.GetGenericTypeDefinition();
                JToken token = body.GetValue(property.Name, StringComparison.OrdinalIgnoreCase);
                if (token != null && (argument == typeof(InArgument<>) || argument == typeof(InOutArgument<>)))
                    yield return token.ToObject(property.PropertyType.GetGenericArguments()[0]);
            }
        }
    }
}
