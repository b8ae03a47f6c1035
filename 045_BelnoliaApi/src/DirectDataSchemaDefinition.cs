/*
 * A serializable description of one table's columns: a table name paired with a column list.
 * Derived types supply the list once through the protected constructor. The list has no setter,
 * but TableName stays writable afterwards.
 */
using System;
using System.Collections.Generic;

namespace Belnolia.Api
{
    [Serializable]
    public class DirectDataSchemaDefinition
    {
        private DirectDataSchemaDefinition()
        {            
        }

        protected DirectDataSchemaDefinition(string tableName, IEnumerable<DirectDataColumnDefinition> columns)
        {
            TableName = tableName;
            // Takes a snapshot copy of the caller's columns. Null throws ArgumentNullException,
            // while an empty sequence gives an empty, non-null list.
            m_Columns = new List<DirectDataColumnDefinition>(columns);
        }

        public string TableName { get; set; }

        public IEnumerable<DirectDataColumnDefinition> Columns
        {
            get
            {
                return m_Columns;
            }
        }

        [Serializable]
        public class DirectDataColumnDefinition
        {
            public string ColumnName { get; set; }
            public string DataType { get; set; }
            public bool IsNullable { get; set; }
            public int MaxLength { get; set; }
            public string DefaultValue { get; set; }
            public bool IsUnique { get; set; }
        }

        private List<DirectDataColumnDefinition> m_Columns;
    }
}
