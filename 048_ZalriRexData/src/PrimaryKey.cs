using System;

namespace ZalriRex.Data
{
	/// <summary>
	/// Represents a primary key for a table
	/// </summary>
	internal class PrimaryKey
	{
		private string[] m_Fields;
		private bool[] m_Ascending;
		private bool m_Clustered;
		private string m_Table;

		/// <summary>
		/// Instantiate a default primary key
		/// </summary>
		internal PrimaryKey( string table )
		{
			// With no fields the key produces no creation statement; CreationString returns null.
			m_Fields = new string[0];
			m_Ascending = new bool[0];
			m_Clustered = false;
			m_Table = table;
		}

		/// <summary>
		/// Instantiate a primary key
		/// </summary>
		/// <param name="fields">The fields to use</param>
		/// <param name="ascending">Whether to sort ascending or descending</param>
		/// <param name="clustered">Whether to set the primary key as clustered</param>
		internal PrimaryKey( string table, string[] fields, bool[] ascending, bool clustered )
		{
			m_Table = table;
			m_Fields = fields;
			m_Ascending = ascending;
			m_Clustered = clustered;
		}

		/// <summary>
		/// Gets the columns string
		/// </summary>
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

		/// <summary>
		/// Gets the fields in the primary key
		/// </summary>
		internal string[] Fields
		{
			get
			{
				return m_Fields;
			}
		}

		/// <summary>
		/// Returns the string to use for creation
		/// </summary>
		internal string CreationString( string key )
		{
			if ( m_Fields.Length == 0 )
				return null;
			// WITH NOCHECK skips validating existing rows when the constraint is added; the
			// constraint name is PK_ followed by the key passed in, which must match the one given
			// to DeletionString.
			return String.Format( "ALTER TABLE {0} WITH NOCHECK ADD CONSTRAINT PK_{1} PRIMARY KEY {2} ({3})", m_Table, key, m_Clustered ? "CLUSTERED" : "NONCLUSTERED", Columns );
		}

		/// <summary>
		/// Returns the string to use for deletion
		/// </summary>
		/// <returns></returns>
		internal string DeletionString( string key )
		{
			// Unguarded, so this fails when PK_ key does not exist on the table.
			return String.Format( "ALTER TABLE {0} DROP CONSTRAINT PK_{1}", m_Table, key );
		}
	}
}
