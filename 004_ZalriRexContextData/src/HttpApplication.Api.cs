using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Xml;
using Belnolia.Api.Models.ContextData;
using ZalriRex.Admin;

namespace ZalriRex.ContextData
{
    /// <summary>
    /// The Web API's services of the context data service: IContextDataApi (records of a context,
    /// a campaign or one of its activities) and IBelnoliaDirectDataApi (the /api/directdata routes:
    /// the campaigns' contact tables, their columns, qualifications and records).
    /// </summary>
    public partial class HttpApplication
    {
        /// <summary>The campaign of the id, or of the activity of the id.</summary>
        private Campaign FindCampaign(string contextId, out IActivity activity)
        {
            activity = null;
            Campaign campaign = m_AdminAccess.GetCampaign(contextId);
            if (campaign == null)
            {
                activity = m_AdminAccess.GetActivity(contextId);
                if (activity != null)
                    campaign = m_AdminAccess.GetCampaign(activity.CampaignId);
            }
            return campaign;
        }

        private DataRecord LoadRecord(Campaign campaign, string internalId)
        {
            using (SqlConnection connection = OpenConnection(campaign.ConnectionProperties))
            {
                return LoadRecord(connection, campaign, internalId);
            }
        }

        /// <summary>
        /// The records whose Fields (or, for PhoneNumbers, whose phone fields) hold one of Values,
        /// at most Limit (100 when not positive).
        /// </summary>
        public SearchResult Search(string contextId, SearchFilter filter, DataOptions options = DataOptions.Data | DataOptions.SystemData)
        {
            IActivity activity;
            Campaign campaign = FindCampaign(contextId, out activity);
            if (campaign == null) return null;
            List<string> fields = new List<string>();
            if (filter.FilterType == FilterTypes.PhoneNumbers)
            {
                foreach (DataFieldsConfiguration.FieldConfig field in campaign.DataFieldsConfiguration.Fields)
                {
                    if (field.FieldMeaning == FieldMeanings.HomePhoneNumber || field.FieldMeaning == FieldMeanings.BusinessPhoneNumber || field.FieldMeaning == FieldMeanings.HomeMobileNumber || field.FieldMeaning == FieldMeanings.BusinessMobileNumber || field.FieldMeaning == FieldMeanings.MobileNumber)
                        fields.Add(field.Name);
                }
            }
            else if (filter.Fields != null)
            {
                fields.AddRange(filter.Fields);
            }
            List<string> values = filter.Values == null ? new List<string>() : filter.Values.ToList();
            List<DataRecord> records = new List<DataRecord>();
            if (fields.Count > 0 && values.Count > 0)
            {
                using (SqlConnection connection = OpenConnection(campaign.ConnectionProperties))
                {
                    SqlCommand command = connection.CreateCommand();
                    StringBuilder where = new StringBuilder();
                    for (int i = 0; i < values.Count; i++)
                        command.Parameters.AddWithValue("@Value" + i, values[i]);
                    foreach (string field in fields)
                    {
                        for (int i = 0; i < values.Count; i++)
                            where.Append(where.Length == 0 ? "" : " OR ").Append(Column(field)).Append("=@Value").Append(i);
                    }
                    command.CommandText = string.Format("SELECT TOP {0} Internal__Id__ FROM {1} WHERE {2}", filter.Limit > 0 ? filter.Limit : 100, Column(campaign.UserTable ?? "Data"), where);
                    List<string> ids = new List<string>();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                            ids.Add(reader.GetValue(0).ToString().Trim());
                    }
                    foreach (string id in ids)
                    {
                        DataRecord record = LoadRecord(connection, campaign, id);
                        if ((options & DataOptions.UserData) == 0) record.UserData = null;
                        if ((options & DataOptions.SystemData) == 0) record.SystemData = null;
                        records.Add(record);
                    }
                }
            }
            return new SearchResult { Records = records };
        }

        /// <summary>A new record: the configured fields of userData and the system fields of systemData.</summary>
        public DataRecord Add(string contextId, object userData, object systemData = null)
        {
            IActivity activity;
            Campaign campaign = FindCampaign(contextId, out activity);
            if (campaign == null) return null;
            string internalId = Guid.NewGuid().ToString("N");
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<contextdata/>");
            using (XmlWriter writer = doc.DocumentElement.CreateNavigator().AppendChild())
            {
                WriteData(writer, "campaigndata", userData);
                WriteData(writer, "systemdata", systemData);
            }
            CreateCampaignData(campaign, activity, null, "Internal__Id__", internalId, doc);
            return LoadRecord(campaign, internalId);
        }

        public Belnolia.Api.DirectDataSourcesDefinition GetDataSources()
        {
            List<Belnolia.Api.DirectDataSourcesDefinition.DirectDataSourceDefinition> sources = new List<Belnolia.Api.DirectDataSourcesDefinition.DirectDataSourceDefinition>();
            foreach (Campaign campaign in m_AdminAccess.Campaigns)
            {
                if (campaign.Active)
                    sources.Add(new Belnolia.Api.DirectDataSourcesDefinition.DirectDataSourceDefinition { CampaignId = campaign.Id, DatabaseName = campaign.ConnectionProperties.GetInitialCatalog(), TableName = campaign.UserTable ?? "Data", Description = campaign.Description });
            }
            return new DirectDataSourcesDefinition(sources);
        }

        /// <summary>The columns of the campaign's contact table; null for an unknown campaign.</summary>
        public Belnolia.Api.DirectDataSchemaDefinition GetDataSchema(string campaignId)
        {
            Campaign campaign = m_AdminAccess.GetCampaign(campaignId);
            if (campaign == null) return null;
            List<Belnolia.Api.DirectDataSchemaDefinition.DirectDataColumnDefinition> columns = new List<Belnolia.Api.DirectDataSchemaDefinition.DirectDataColumnDefinition>();
            using (SqlConnection connection = OpenConnection(campaign.ConnectionProperties))
            {
                SqlCommand command = new SqlCommand("SELECT COLUMN_NAME, DATA_TYPE, IS_NULLABLE, CHARACTER_MAXIMUM_LENGTH, COLUMN_DEFAULT FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @table ORDER BY ORDINAL_POSITION", connection);
                command.Parameters.AddWithValue("@table", campaign.UserTable ?? "Data");
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        columns.Add(new Belnolia.Api.DirectDataSchemaDefinition.DirectDataColumnDefinition
                        {
                            ColumnName = reader.GetString(0),
                            DataType = reader.GetString(1),
                            IsNullable = "YES".Equals(reader.GetValue(2) as string, StringComparison.OrdinalIgnoreCase),
                            MaxLength = reader.IsDBNull(3) ? 0 : Convert.ToInt32(reader.GetValue(3)),
                            DefaultValue = reader.IsDBNull(4) ? null : reader.GetValue(4).ToString(),
                            IsUnique = reader.GetString(0).Equals("Internal__Id__", StringComparison.OrdinalIgnoreCase)
                        });
                }
            }
            return new DirectDataSchemaDefinition(campaign.UserTable ?? "Data", columns);
        }

        /// <summary>The qualifications of the campaign's activities, each once; null for an unknown campaign.</summary>
        public Belnolia.Api.DirectDataQualificationsDefinition GetQualifications(string campaignId)
        {
            Campaign campaign = m_AdminAccess.GetCampaign(campaignId);
            if (campaign == null) return null;
            Dictionary<string, Belnolia.Api.DirectDataQualificationsDefinition.DirectDataQualificationDefinition> qualifications = new Dictionary<string, Belnolia.Api.DirectDataQualificationsDefinition.DirectDataQualificationDefinition>();
            Action<Qualification[]> add = null;
            add = list =>
            {
                foreach (Qualification q in list ?? new Qualification[0])
                {
                    if (q == null || qualifications.ContainsKey(q.Id)) continue;
                    qualifications.Add(q.Id, new Belnolia.Api.DirectDataQualificationsDefinition.DirectDataQualificationDefinition { QualificationId = q.Id, ParentId = q.Parent, Description = q.Description, Positive = q.Positive, Argued = q.Argued });
                    add(q.Children);
                }
            };
            foreach (IActivity activity in campaign.InboundActivities.Cast<IActivity>().Concat(campaign.OutboundActivities.Cast<IActivity>()))
            {
                if (activity.Qualification != null)
                    add(activity.Qualification.Children);
            }
            return new DirectDataQualificationsDefinition(campaign.UserTable ?? "Data", qualifications.Values);
        }

        /// <summary>The record's fields; null when the campaign or the record is unknown.</summary>
        public object GetDataRecord(string campaignId, string internalId)
        {
            Campaign campaign = m_AdminAccess.GetCampaign(campaignId);
            return campaign == null ? null : LoadRecord(campaign, internalId).UserData;
        }

        public object UpdateDataRecord(string campaignId, string internalId, object data)
        {
            DataRecord record = Update(campaignId, internalId, data);
            return record == null ? null : record.UserData;
        }

        public object CreateDataRecord(string campaignId, out string internalId, object data)
        {
            DataRecord record = Add(campaignId, data);
            internalId = record == null ? null : record.InternalId;
            return record == null ? null : record.UserData;
        }

        /// <summary>The records (the columns asked, or all) whose fields hold every value of the filter, at most 100.</summary>
        public object SearchDataRecord(string campaignId, object filter, string[] columns = null)
        {
            Campaign campaign = m_AdminAccess.GetCampaign(campaignId);
            if (campaign == null) return null;
            List<object> records = new List<object>();
            using (SqlConnection connection = OpenConnection(campaign.ConnectionProperties))
            {
                SqlCommand command = connection.CreateCommand();
                StringBuilder where = new StringBuilder();
                if (filter != null)
                {
                    foreach (KeyValuePair<string, object> field in (IDictionary<string, object>)filter)
                    {
                        where.Append(where.Length == 0 ? " WHERE " : " AND ").Append(Column(field.Key)).Append("=@Value").Append(command.Parameters.Count);
                        command.Parameters.AddWithValue("@Value" + command.Parameters.Count, field.Value ?? DBNull.Value);
                    }
                }
                command.CommandText = string.Format("SELECT TOP 100 {0} FROM {1}{2}", columns == null || columns.Length == 0 ? "*" : string.Join(",", columns.Select(Column)), Column(campaign.UserTable ?? "Data"), where);
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        IDictionary<string, object> record = new ExpandoObject();
                        for (int i = 0; i < reader.FieldCount; i++)
                            record[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        records.Add(record);
                    }
                }
            }
            return records;
        }
    }
}
