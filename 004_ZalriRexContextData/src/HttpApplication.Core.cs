using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.Dynamic;
using System.Xml;
using Belnolia.Api.Models.ContextData;
using ZalriRex.Admin;
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Configuration;
using ZalriRex.Data;

namespace ZalriRex.ContextData
{
    /// <summary>
    /// The members of the context data service that its other pieces call: construction and load,
    /// the identities of the context data database (table Identities: InternalID and one column
    /// per external application), the helper assemblies, the campaign data read and update, the
    /// qualifications.
    /// </summary>
    public partial class HttpApplication
    {
        private static char[] QuerySeparator = new char[] { '&' };
        private static char[] ValueSeparator = new char[] { '=' };

        private HttpDomainSettings m_DomainSettings;
        private IApplicationDefinition m_ApplicationDefinition;
        private ZalriRex.Dispatcher.DispatcherClient m_Dispatcher;

        public HttpApplication(IDomain domain, HttpDomainSettings domainSettings)
        {
            m_DomainSettings = domainSettings;
        }

        /// <summary>
        /// Shares the service as the domain's "ContextDataAccessor", where ClientApp reads its
        /// contacts' context data, and brings the context data database up (setting connectionString).
        /// </summary>
        public override bool Load(string appID, IApplicationDefinition appDefinition)
        {
            if (!base.Load(appID, appDefinition)) return false;
            m_ApplicationDefinition = appDefinition;
            if (Domain["ContextDataAccessor"] == null)
                Domain.Add("ContextDataAccessor", this);
            try { VerifyIdentities(); }
            catch (Exception e) { Monitoring.Log(e, "ContextData"); }
            return true;
        }

        private DBConnectionProperties IdentitiesConnection
        {
            get { return DBConnectionHelper.GetDBConnectionProperties(m_DomainSettings, m_ApplicationDefinition, "connectionString"); }
        }

        /// <summary>The context data database and its Identities table, with a column per helper.</summary>
        private void VerifyIdentities()
        {
            DBConnectionProperties properties = IdentitiesConnection;
            string database = properties.GetInitialCatalog();
            if (string.IsNullOrEmpty(database)) return;
            using (SqlConnection connection = properties.CreateConnectionNoInitialCatalog())
            {
                connection.Open();
                SqlCommand command = connection.CreateCommand();
                command.CommandText = string.Format("if db_id(@db) is null create database [{0}]", database.Replace("]", "]]"));
                command.Parameters.AddWithValue("@db", database);
                command.ExecuteNonQuery();
                connection.ChangeDatabase(database);
                new SqlCommand("if object_id('Identities') is null create table Identities (InternalID char(32) not null primary key)", connection).ExecuteNonQuery();
                foreach (string app in ListHelperAssemblies().Keys)
                {
                    command = new SqlCommand(string.Format("if not exists (select * from information_schema.columns where table_name = 'Identities' and column_name = @app) alter table Identities add [{0}] nvarchar(255) null", app.Replace("]", "]]")), connection);
                    command.Parameters.AddWithValue("@app", app);
                    command.ExecuteNonQuery();
                }
            }
        }

        private static string Column(string name)
        {
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>The key of the external application tapp for the identity whose xapp key is xkey.</summary>
        private string GetExternalIdentity(string xapp, string xkey, string tapp)
        {
            using (SqlConnection connection = OpenConnection(IdentitiesConnection))
            {
                SqlCommand command = new SqlCommand(string.Format("SELECT {0} FROM Identities WHERE {1} = @key", Column(tapp), Column(xapp)), connection);
                command.Parameters.AddWithValue("@key", xkey ?? string.Empty);
                return command.ExecuteScalar() as string;
            }
        }

        /// <summary>The internal id of the identity whose xapp key is xkey, or null.</summary>
        private string GetInternalIdentity(string xapp, string xkey)
        {
            string internalId;
            ListExternalIdentities(xapp, xkey, out internalId);
            return internalId;
        }

        /// <summary>The keys of every external application of the identity whose xapp key is xkey.</summary>
        private NameValueCollection ListExternalIdentities(string xapp, string xkey, out string internalId)
        {
            NameValueCollection ids = new NameValueCollection();
            internalId = null;
            using (SqlConnection connection = OpenConnection(IdentitiesConnection))
            {
                SqlCommand command = new SqlCommand(string.Format("SELECT * FROM Identities WHERE {0} = @key", Column(xapp)), connection);
                command.Parameters.AddWithValue("@key", xkey ?? string.Empty);
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            if (reader.GetName(i).Equals("InternalID", StringComparison.OrdinalIgnoreCase))
                                internalId = reader[i].ToString().Trim();
                            else if (!reader.IsDBNull(i))
                                ids.Add(reader.GetName(i), reader[i].ToString());
                        }
                    }
                }
            }
            return ids;
        }

        /// <summary>Gives the xapp key an identity of its own unless one holds it already.</summary>
        private void AddInternalIdentity(string xapp, string xkey)
        {
            if (GetInternalIdentity(xapp, xkey) != null) return;
            using (SqlConnection connection = OpenConnection(IdentitiesConnection))
            {
                SqlCommand command = new SqlCommand(string.Format("INSERT INTO Identities (InternalID, {0}) VALUES (@id, @key)", Column(xapp)), connection);
                command.Parameters.AddWithValue("@id", Guid.NewGuid().ToString("N"));
                command.Parameters.AddWithValue("@key", xkey);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>The type name of a helper assembly (an IContextDataAccessor) and the settings its accessor gets.</summary>
        internal class AssemblyData
        {
            public string Name;
            public string Settings;
        }

        /// <summary>
        /// The helper assemblies by external application id: the settings "helper.APPID" (the
        /// accessor's type name) and "helper.APPID.settings".
        /// </summary>
        private SortedList<string, AssemblyData> ListHelperAssemblies()
        {
            SortedList<string, AssemblyData> list = new SortedList<string, AssemblyData>(StringComparer.OrdinalIgnoreCase);
            foreach (string key in Settings.AllKeys)
            {
                if (key != null && key.StartsWith("helper.", StringComparison.OrdinalIgnoreCase) && !key.EndsWith(".settings", StringComparison.OrdinalIgnoreCase))
                    list[key.Substring("helper.".Length)] = new AssemblyData { Name = Settings[key], Settings = Settings[key + ".settings"] };
            }
            return list;
        }

        private IElementData GetHelperAccessor(string xapp)
        {
            AssemblyData data;
            if (!ListHelperAssemblies().TryGetValue(xapp, out data))
                throw new ArgumentException("No helper assembly for " + xapp);
            return ((IContextDataAccessor)Activator.CreateInstance(Type.GetType(data.Name, true, true))).GetElementAccessor(data.Settings);
        }

        private string GetExternalData(string xapp, string xkey)
        {
            return GetHelperAccessor(xapp).Load(xkey);
        }

        private string CreateExternalData(string xapp, XmlDocument data)
        {
            return GetHelperAccessor(xapp).Create(data);
        }

        private void UpdateExternalData(string xapp, string xkey, XmlDocument data)
        {
            GetHelperAccessor(xapp).UpdateXml(xkey, data);
        }

        /// <summary>
        /// The internal id of a record: the value itself for no filter or Internal__Id__, else the
        /// first record whose column (or, for "_Meaning", the column of that meaning) holds it.
        /// </summary>
        private string ResolveInternalId(Campaign campaign, string filterName, string filterValue)
        {
            if (string.IsNullOrEmpty(filterName)) return filterValue;
            if (filterName.StartsWith("_") && !filterName.StartsWith("__"))
            {
                FieldMeanings meaning;
                if (Enum.TryParse(filterName.Substring(1), true, out meaning))
                {
                    foreach (XmlNode field in campaign.FieldsConfig.SelectNodes("FieldsConfig/FieldConfig"))
                    {
                        FieldMeanings fieldMeaning;
                        if (Enum.TryParse(field["Meaning"].InnerText, true, out fieldMeaning) && fieldMeaning == meaning)
                            return GetInternalIdentityDirect(campaign, field["NewFieldName"].InnerText, filterValue);
                    }
                    return null;
                }
            }
            return GetInternalIdentityDirect(campaign, filterName, filterValue);
        }

        private void ReadCampaignData(Campaign campaign, string internalId, bool includeSystemData, XmlWriter writer)
        {
            ReadCampaignData(campaign, null, internalId, includeSystemData, writer);
        }

        /// <summary>The record as &lt;campaigndata&gt; (its user table) and &lt;systemdata&gt; (its system table), one element a column.</summary>
        private void ReadCampaignData(Campaign campaign, string filterName, string filterValue, bool includeSystemData, XmlWriter writer)
        {
            string internalId = ResolveInternalId(campaign, filterName, filterValue);
            if (string.IsNullOrEmpty(internalId)) return;
            DataRecord record;
            using (SqlConnection connection = OpenConnection(campaign.ConnectionProperties))
            {
                record = LoadRecord(connection, campaign, internalId);
            }
            WriteData(writer, "campaigndata", record.UserData);
            if (includeSystemData)
                WriteData(writer, "systemdata", record.SystemData);
        }

        private static void WriteData(XmlWriter writer, string name, object data)
        {
            if (data == null) return;
            writer.WriteStartElement(name);
            foreach (KeyValuePair<string, object> field in (IDictionary<string, object>)data)
            {
                writer.WriteStartElement(XmlConvert.EncodeLocalName(field.Key));
                if (field.Value is DateTime)
                    writer.WriteString(XmlConvert.ToString((DateTime)field.Value, XmlDateTimeSerializationMode.Unspecified));
                else if (field.Value is bool)
                    writer.WriteString((bool)field.Value ? "true" : "false");
                else if (field.Value != null && field.Value != DBNull.Value)
                    writer.WriteString(Convert.ToString(field.Value, System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private void UpdateCampaignData(Campaign campaign, string internalId, XmlDocument data)
        {
            UpdateCampaignData(campaign, null, internalId, data);
        }

        /// <summary>
        /// Writes the elements of contextdata/campaigndata (the configured fields) and
        /// contextdata/systemdata of the document to the record; an empty element writes NULL.
        /// </summary>
        private void UpdateCampaignData(Campaign campaign, string filterName, string filterValue, XmlDocument data)
        {
            string internalId = ResolveInternalId(campaign, filterName, filterValue);
            if (string.IsNullOrEmpty(internalId) || data == null) return;
            Update(campaign.Id, internalId, ReadData(data.SelectSingleNode("contextdata/campaigndata")), ReadData(data.SelectSingleNode("contextdata/systemdata")));
        }

        private static ExpandoObject ReadData(XmlNode node)
        {
            if (node == null) return null;
            ExpandoObject data = new ExpandoObject();
            foreach (XmlNode field in node.ChildNodes)
            {
                if (field.NodeType == XmlNodeType.Element)
                    ((IDictionary<string, object>)data)[XmlConvert.DecodeName(field.Name)] = field.InnerText.Length == 0 ? (object)DBNull.Value : field.InnerText;
            }
            return data;
        }

        /// <summary>The activity's qualifications (below parentId when given), each with its path of descriptions.</summary>
        private void GetQualifications(IActivity activity, string parentId, string path, XmlWriter writer)
        {
            if (activity.Qualification == null) return;
            WriteQualifications(activity.Qualification.Children, parentId, path, string.IsNullOrEmpty(parentId), writer);
        }

        private static void WriteQualifications(Qualification[] qualifications, string parentId, string path, bool inside, XmlWriter writer)
        {
            if (qualifications == null) return;
            foreach (Qualification qualification in qualifications)
            {
                if (qualification == null || !qualification.Active) continue;
                string qualificationPath = string.IsNullOrEmpty(path) ? qualification.Description : path + "/" + qualification.Description;
                if (inside)
                {
                    writer.WriteStartElement("qualification");
                    writer.WriteAttributeString("id", qualification.Id);
                    writer.WriteAttributeString("parentid", qualification.Parent);
                    writer.WriteAttributeString("description", qualification.Description);
                    writer.WriteAttributeString("path", qualificationPath);
                    writer.WriteAttributeString("positive", qualification.Positive.ToString());
                    writer.WriteAttributeString("argued", qualification.Argued ? "true" : "false");
                    writer.WriteAttributeString("action", qualification.ActionValue.ToString());
                    writer.WriteEndElement();
                }
                WriteQualifications(qualification.Children, parentId, qualificationPath, inside || qualification.Id == parentId, writer);
            }
        }
    }
}
