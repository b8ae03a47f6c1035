using System;
using System.Data;

namespace ZalriRex.Admin
{
#if false // Repeats StaticLanguage.cs's class; kept out of the build.
    /// <summary>
    /// Static definition table. Defines language identifiers.
    /// </summary>
    [Serializable]
    [ZalriRex.Data.DBSerializable(Description = "Static definition tanle. Defines the iso language codes.", TableName = "EnumLanguages")]
    public class StaticLanguage
    {
        /// <summary>
        /// Instanciates a new language.
        /// </summary>
        /// <param name="id">Iso language code</param>
        /// <param name="description">Language full name</param>
        /// <param name="groupKey">Topic group key</param>
        public StaticLanguage(
            string id,
            string description,
            string groupKey)
        {
            // The id is the table's primary key. It is stored as a binary-collated varchar of at
            // most 10 characters, so comparisons are case-sensitive.
            this.m_Id = id;
            // The description and group key are stored as given. Their columns allow 250
            // characters each and are nullable.
            this.m_Description = description;
            this.m_GroupKey = groupKey;
        }

        #region Properties

        /// <summary>
        /// Because of the binary collation, differently cased codes are separate rows.
        /// </summary>
        private string m_Id;
        /// <summary>
        /// Gets or sets the language identifier.
        /// </summary>
        [ZalriRex.Data.DBPrimaryKeyField]
        [ZalriRex.Data.DBSerializableField(Length = 10, Collate = "Latin1_General_BIN", Nullable = false, FieldType = SqlDbType.VarChar, Description = "The language iso code.")]
        public string Id
        {
            get { return this.m_Id; }
            set { this.m_Id = value; }
        }

        private string m_Description;
        /// <summary>
        /// Gets or sets the language full name.
        /// </summary>
        [ZalriRex.Data.DBSerializableField(Length = 250, Description = "The language full name.")]
        public string Description
        {
            get { return this.m_Description; }
            set { this.m_Description = value; }
        }

        /// <summary>
        /// Key of the topic group this language belongs to.
        /// </summary>
        private string m_GroupKey;
        /// <summary>
        /// Gets or sets the topic group key.
        /// </summary>
        [ZalriRex.Data.DBSerializableField(Length = 250, Description = "Topic group key")]
        public string GroupKey
        {
            get { return this.m_GroupKey; }
            set { this.m_GroupKey = value; }
        }

        #endregion
    }
#endif
}
