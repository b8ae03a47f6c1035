using System;

namespace ZalriRex.Data
{
	/// <summary>
	/// Represents an index creation strategy
	/// </summary>
	internal class Index
	{
		private string[] m_Fields;
		private bool[] m_Ascending;
		private bool m_Clustered;
		private string m_Table;
		private string m_Name;

		/// <summary>
		/// Instantiates an Index
		/// </summary>
		/// <param name="fields">The fields to use</param>
		/// <param name="ascending">Whether to sort ascending or descending</param>
		/// <param name="clustered">Whether to set the primary key as clustered</param>
		/// <param name="table">The table the index belongs to</param>
		/// <param name="name">The name of the index</param>
		internal Index( string table, string name, string[] fields, bool[] ascending, bool clustered )
		{
			m_Table = table;
			m_Name = name;
			m_Fields = fields;
			m_Ascending = ascending;
			m_Clustered = clustered;
		}

		private string Columns
		{
			get
			{
				string[] pieces = new string[m_Fields.Length];
				for ( int i = 0; i < pieces.Length; i++ )
					pieces[i] = m_Fields[i] + ( m_Ascending[i] ? " ASC" : " DESC" );
				return String.Join( ",", pieces );
			}
		}

		internal string CreationString
		{
			get
			{
				// An index with no fields produces no statement, so callers must handle null.
				if ( m_Fields.Length == 0 )
					return null;
				return String.Format( "CREATE {0} INDEX {1} ON {2} ({3})", m_Clustered ? "CLUSTERED" : "NONCLUSTERED", m_Name, m_Table, Columns );
			}
		}

		internal string DeletionString
		{
			get
			{
				// The drop is guarded by a name lookup, so it can run when the index does not
				// exist yet.
				return String.Format( "IF EXISTS(SELECT name FROM sysindexes WHERE name = '{0}') DROP INDEX {0} on {1}", m_Name, m_Table );
			}
		}
	}
}
