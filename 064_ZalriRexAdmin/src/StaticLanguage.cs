/*
 * Describes one row of the EnumLanguages lookup table: an ISO language code as the key, the
 * language's full name and a topic group key. Each of these is declared as a column through
 * attributes.
 */
using ZalriRex;
using ZalriRex.Data;
using System;
using System.Data;

namespace ZalriRex.Admin
{
    [Serializable]
    [DBSerializableAttribute(Description = "Static definition tanle. Defines the iso language codes.", TableName = "EnumLanguages")]
    public class StaticLanguage
    {
        private string m_Id;
        private string m_Description;
        private string m_GroupKey;

        /// <summary>
        /// Latin1_General_BIN is a binary collation, so in the database the codes compare by exact
        /// characters, case- and accent-sensitively.
        /// </summary>
        [DBPrimaryKeyField]
        [DBSerializableField(Length = 10, Collate = "Latin1_General_BIN", Nullable = false, FieldType = System.Data.SqlDbType.VarChar, Description = "The language iso code.")]
        public string Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        [DBSerializableField(Length = 250, Description = "The language full name.")]
        public string Description
        {
            get { return m_Description; }
            set { m_Description = value; }
        }

        [DBSerializableField(Length = 250, Description = "Topic group key")]
        public string GroupKey
        {
            get { return m_GroupKey; }
            set { m_GroupKey = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public StaticLanguage(string id, string description, string groupKey)
        {
            // This is the only constructor, and it has no parameterless form, so every instance is
            // built with all three values.
            m_Id = id;
            m_Description = description;
            m_GroupKey = groupKey;
        }
    }
}
