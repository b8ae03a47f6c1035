/*
 * A serializable description of one table's qualification entries: a table name plus a list that
 * is set when the object is built. The parameterless constructor is private, so only derived types
 * can create one, and they must use the protected constructor.
 */
using System;
using System.Collections.Generic;

namespace Belnolia.Api
{
    [Serializable]
    public class DirectDataQualificationsDefinition
    {
        private DirectDataQualificationsDefinition()
        {
        }

        /// <summary>
        /// Copies the sequence into a new list, so later changes to the caller's collection are not
        /// seen here. A null sequence makes the List constructor throw ArgumentNullException.
        /// </summary>
        protected DirectDataQualificationsDefinition(string tableName, IEnumerable<DirectDataQualificationDefinition> qualifications)
        {
            TableName = tableName;
            m_Qualifications = new List<DirectDataQualificationDefinition>(qualifications);
        }

        public string TableName { get; set; }

        public IEnumerable<DirectDataQualificationDefinition> Qualifications
        {
            get
            {
                return m_Qualifications;
            }
        }

        [Serializable]
        public class DirectDataQualificationDefinition
        {
            public string QualificationId { get; set; }
            public string ParentId { get; set; }
            public string Description { get; set; }
            public int Positive { get; set; }
            public bool Argued { get; set; }
        }

        /// <summary>
        /// Only the protected constructor assigns this. If the private constructor is used it stays
        /// null, and Qualifications then returns null.
        /// </summary>
        private List<DirectDataQualificationDefinition> m_Qualifications;
    }
}
