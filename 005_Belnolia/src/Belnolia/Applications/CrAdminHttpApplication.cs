using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Xml;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.Data;

namespace Belnolia.Applications
{
    /// <summary>
    /// The admin application of a domain (type "BelnoliaAdminApp", the domain's plug-in handler
    /// "admin"). At load it starts the AdminAccess of the admin database of its "connection"
    /// setting, creating or updating its structure, and shares it as Domain["AdminAccess"] (an
    /// AdminAccess already shared there is used instead), and itself as Domain["AdminServer"].
    /// Save applies admin commands to the admin database:
    /// &lt;Admin user="id"&gt;&lt;OutboundActivity operation="add|update|delete" id="..."&gt;&lt;Paused&gt;1&lt;/Paused&gt;...
    /// where each element names an admin object, its attributes the key columns its entity declares
    /// (id, or agentId and teamId for an AgentTeam...) and its children the object's fields, then asks
    /// AdminAccess to refresh. A POST of such a command by a signed-in user does the same, the user's
    /// id standing for {0}. Settings: "connection", "uploadPublicPath" (where uploaded files are
    /// reached from, handed to the calls).
    /// </summary>
    public partial class CrAdminHttpApplication : BaseApplication, IPluginHandler
    {
        private readonly HttpDomainSettings m_DomainSettings;
        private DBConnectionProperties m_ConnectionProperties;
        private AdminAccess m_AdminAccess;
        private bool m_OwnsAdminAccess;

        public CrAdminHttpApplication(IDomain domain, HttpDomainSettings domainSettings)
        {
            m_Domain = domain;
            m_DomainSettings = domainSettings;
        }

        public IApplicationServer CrAppServer { get; set; }

        public AdminAccess AdminAccess { get { return m_AdminAccess; } }

        public string UploadPublicPath { get { return Settings["uploadPublicPath"]; } }

        public override bool Load(string appID, IApplicationDefinition appDefinition)
        {
            if (!base.Load(appID, appDefinition)) return false;
            m_ConnectionProperties = DBConnectionHelper.GetDBConnectionProperties(m_DomainSettings, appDefinition, "connection");
            m_AdminAccess = Domain["AdminAccess"] as AdminAccess;
            if (m_AdminAccess == null)
            {
                m_AdminAccess = new AdminAccess(m_DomainSettings.DbManagementAddon, m_ConnectionProperties, Domain.DomainId);
                m_AdminAccess.Start(true, true);
                m_OwnsAdminAccess = true;
                Domain["AdminAccess"] = m_AdminAccess;
            }
            Domain["AdminServer"] = this;
            return true;
        }

        /// <summary>
        /// Registers the admin extension function with the domain's agent session manager
        /// (ClientApp), when there is one.
        /// </summary>
        public override bool Start()
        {
            if (!base.Start()) return false;
            Belnolia.Applications.AgentExtensions.IAgentExtensionRegistrar registrar = Domain["AgentSessionManager"] as Belnolia.Applications.AgentExtensions.IAgentExtensionRegistrar;
            if (registrar != null)
            {
                AdminExtensionFunction function = new AdminExtensionFunction(this);
                if (registrar.IsExtensionFunctionRegistered(function))
                    registrar.UnregisterExtensionFunction(function);
                registrar.RegisterExtensionFunction(function);
            }
            return true;
        }

        public override bool Unload()
        {
            if (m_OwnsAdminAccess)
            {
                m_AdminAccess.Stop();
                Domain.Remove("AdminAccess");
            }
            Domain.Remove("AdminServer");
            return base.Unload();
        }

        public override void ProcessRequest(IHttpRequest request)
        {
            if (request.Verb != "POST")
            {
                request.Reject(405);
                return;
            }
            if (request.User == null)
            {
                request.Reject(401);
                return;
            }
            try
            {
                if (!request.WaitForCompletion(5000) || request.RawData == null)
                {
                    request.Reject(400);
                    return;
                }
                XmlDocument document = new XmlDocument();
                document.LoadXml(string.Format(Encoding.UTF8.GetString(request.RawData), request.User.UserId));
                Save(document);
                request.Response.SendText(document.EncapsulateIn("Admin").OuterXml, ".xml");
            }
            catch (Exception e) when (e is XmlException || e is FormatException || e is ArgumentException || e is SqlException)
            {
                request.Reject(400, e.Message);
            }
        }

        /// <summary>
        /// Applies the admin command to the admin database in one transaction, then asks AdminAccess
        /// to refresh. Unknown objects or fields are refused (ArgumentException) before anything is
        /// written.
        /// </summary>
        public void Save(XmlDocument document)
        {
            string user = document.DocumentElement.GetAttributeValue("user");
            List<SqlCommand> commands = new List<SqlCommand>();
            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                if (node.NodeType != XmlNodeType.Element) continue;
                Type type = typeof(AdminAccess).Assembly.GetType("ZalriRex.Admin." + node.Name);
                DBSerializableAttribute table = type == null ? null : (DBSerializableAttribute)Attribute.GetCustomAttribute(type, typeof(DBSerializableAttribute));
                string operation = node.GetAttributeValue("operation");
                // The key columns the entity declares (Id, or AgentId and TeamId for AgentTeam...), each an
                // attribute named after its column, first letter in lower case (id, agentId, teamId).
                List<string> keys = table == null ? new List<string>() : new List<PropertyInfo>(type.GetProperties()).FindAll(p => Attribute.IsDefined(p, typeof(DBPrimaryKeyFieldAttribute))).ConvertAll(p => p.Name);
                if (keys.Count == 0)
                    throw new ArgumentException("Unknown admin object " + node.Name);
                SqlCommand command = new SqlCommand();
                foreach (string key in keys)
                {
                    string attribute = char.ToLowerInvariant(key[0]) + key.Substring(1), value = node.GetAttributeValue(attribute);
                    if (string.IsNullOrEmpty(value))
                        throw new ArgumentException("Missing " + attribute + " of " + node.Name);
                    command.Parameters.AddWithValue("@" + key, Value(type.GetProperty(key).PropertyType, value));
                }
                command.Parameters.AddWithValue("@LastModifiedBy", (object)user ?? DBNull.Value);
                List<string> fields = new List<string>();
                foreach (XmlNode field in node.ChildNodes)
                {
                    if (field.NodeType != XmlNodeType.Element) continue;
                    PropertyInfo property = type.GetProperty(field.Name);
                    if (property == null || keys.Contains(field.Name) || !Attribute.IsDefined(property, typeof(DBSerializableFieldAttribute)))
                        throw new ArgumentException("Unknown field " + node.Name + "." + field.Name);
                    fields.Add(field.Name);
                    command.Parameters.AddWithValue("@" + field.Name, field.IsNull() ? DBNull.Value : Value(property.PropertyType, field.InnerText));
                }
                string where = string.Join(" AND ", keys.ConvertAll(k => "[" + k + "] = @" + k));
                switch (operation)
                {
                    case "add":
                        command.CommandText = string.Format("INSERT INTO [{0}] ({3}LastModifiedBy{1}) VALUES ({4}@LastModifiedBy{2})", table.TableName,
                            string.Concat(fields.ConvertAll(f => ", [" + f + "]")), string.Concat(fields.ConvertAll(f => ", @" + f)),
                            string.Concat(keys.ConvertAll(k => "[" + k + "], ")), string.Concat(keys.ConvertAll(k => "@" + k + ", ")));
                        break;
                    case "update":
                        command.CommandText = string.Format("UPDATE [{0}] SET LastModifiedBy = @LastModifiedBy, LastModification = getdate(){1} WHERE {2}", table.TableName,
                            string.Concat(fields.ConvertAll(f => ", [" + f + "] = @" + f)), where);
                        break;
                    case "delete":
                        command.CommandText = string.Format("DELETE FROM [{0}] WHERE {1}", table.TableName, where);
                        break;
                    default:
                        throw new ArgumentException("Unknown operation " + operation + " on " + node.Name);
                }
                commands.Add(command);
            }
            using (SqlConnection connection = m_ConnectionProperties.CreateConnection())
            {
                connection.Open();
                using (SqlTransaction transaction = connection.BeginTransaction())
                {
                    foreach (SqlCommand command in commands)
                    {
                        command.Connection = connection;
                        command.Transaction = transaction;
                        command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
            }
            m_AdminAccess.EnqueueUpdate();
        }

        private static object Value(Type type, string text)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(bool))
                return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
            if (type.IsEnum)
                return Convert.ToInt32(Enum.Parse(type, text, true));
            if (type == typeof(DateTime))
                return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
            if (type == typeof(byte[]))
                return Convert.FromBase64String(text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
