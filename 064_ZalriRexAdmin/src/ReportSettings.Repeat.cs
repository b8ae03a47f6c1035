using System;
using System.Data;

namespace ZalriRex.Admin
{
#if false // Repeats ReportSettings.cs's class; kept out of the build.
    /// <summary>
    /// Defines the administeativ report settings.
    /// </summary>
    [ZalriRex.Data.DBSerializable(Description = "Defines the administrative reports.", TableName = "ReportsSettings")]
    public class ReportSettings
    {
        /// <summary>
        /// Instanciates a new report setting.
        /// </summary>
        public ReportSettings() { }

        #region Properties

        /// <summary>
        /// Report type, used as the primary key. It is a varchar of at most 50 characters.
        /// </summary>
        private string m_Id;
        /// <summary>
        /// Gets or sets the report type.
        /// </summary>
        [ZalriRex.Data.DBPrimaryKeyField]
        [ZalriRex.Data.DBSerializableField(Description = "Report type", Length = 50, Nullable = false, FieldType = System.Data.SqlDbType.VarChar)]
        public string  Id
        {
            get { return this.m_Id; }
            set { this.m_Id = value; }
        }

        /// <summary>
        /// Not nullable, so every stored setting needs a path of at most 250 characters.
        /// </summary>
        private string m_ReportPath;
        /// <summary>
        /// Gets or sets the report path.
        /// </summary>
        [ZalriRex.Data.DBSerializableField(Description = "Report type", Length = 250, Nullable = false, FieldType = System.Data.SqlDbType.VarChar)]
        public string ReportPath
        {
            get { return this.m_ReportPath; }
            set { this.m_ReportPath = value; }
        }
        #endregion
    }
#endif
}
