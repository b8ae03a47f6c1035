/*
 * Maps a report type, stored as the primary key Id, to the path of that report. Both columns of
 * the ReportsSettings table are declared through attributes.
 */
using ZalriRex.Data;
using System;

namespace ZalriRex.Admin
{
    [DBSerializableAttribute(Description = "Defines the administrative reports.", TableName = "ReportsSettings")]
    public class ReportSettings
    {
        private string m_ReportType;
        private string m_ReportPath;

        public ReportSettings()
        {

        }

        [DBPrimaryKeyField]
        [DBSerializableField(Length = 50, Description = "Report type", Nullable = false, FieldType=System.Data.SqlDbType.VarChar)]
        public string Id
        {
            // Id is backed by m_ReportType, so the report type is the record key, declared as a
            // varchar column of 50 characters.
            get { return m_ReportType; }
            set { m_ReportType = value; }
        }

        [DBSerializableField(Length = 250, Description = "Report type", Nullable = false, FieldType=System.Data.SqlDbType.VarChar)]
        public string ReportPath
        {
            get { return m_ReportPath; }
            set { m_ReportPath = value; }
        }
    }
}
