/*
 * Describes one desired SQL Server column and turns it into DDL text. CreationString gives the
 * column clause for a new table. UpdateString gives the commands that bring an existing table up
 * to date. The caller first sets Exists (or Valid) and runs the Check methods against the column's
 * reported attributes. These set five flags that start false, and Valid, ValidityMessage and
 * UpdateString all depend on them, so the checks must run before those members are read.
 * SetIdentity must likewise be called before CreationString or UpdateString if the column is an
 * identity.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

using System.Data;

namespace ZalriRex.Data
{
	/// <summary>
	/// Represents a field in a database table
	/// </summary>
	internal class Field
	{
		internal PropertyInfo m_PropertyInfo;
		private string m_Name;
		private string m_Collate;
		private SqlDbType m_Type;
		private int m_Length;
		/// <summary>
		/// When true, CheckLength also accepts an existing column that is longer than m_Length, so
		/// a wider column is never reported as wrong.
		/// </summary>
		private bool m_DoNotShrink;
		private bool m_Nullable;
		/// <summary>
		/// Null means no default. A leading '#' marks a raw SQL expression that is used without
		/// quoting.
		/// </summary>
		private string m_Default;
		private bool m_Identity;
		private decimal m_IdentitySeed;
		/// <summary>
		/// Seed and increment are used only once SetIdentity has set m_Identity, which is the only
		/// place that sets it.
		/// </summary>
		private decimal m_IdentityIncrement = 1;
		private string m_Description;
		/// <summary>
		/// A non-null expression makes the column computed: every type check passes, and
		/// UpdateString emits no ALTER commands for an existing computed column.
		/// </summary>
		private string m_ComputedExpression;
		private bool m_Persisted;
		/// <summary>
		/// Raw SQL appended as the last command of every UpdateString result when not empty.
		/// </summary>
		private string m_PostUpdate;
		private string m_TableName;

		/// <summary>
		/// These flags stay false until Exists, Valid or a Check method sets them.
		/// </summary>
		private bool m_Exists;
		private bool m_TypeOk;
		private bool m_LengthOk;
		private bool m_NullableOk;
		private bool m_DefaultOk;

		internal Field( string tableName, PropertyInfo propertyInfo, string name, SqlDbType type, int length, bool doNotShrink, string description, string collate, bool nullable, string defValue, string computedExpression, bool persisted, string postUpdate)
		{
			m_TableName = tableName;
			m_PropertyInfo = propertyInfo;
			m_Name = name;
			m_Type = type;
			m_Length = length;
			m_DoNotShrink = doNotShrink;
			m_Nullable = nullable;
			m_Default = defValue;
			m_Collate = collate;
			m_Description = description;
			m_ComputedExpression = computedExpression;
			m_Persisted = persisted;
			m_PostUpdate = postUpdate;
		}

		/// <summary>
		/// The default clause for the field
		/// </summary>
		private string DefaultString
		{
			get
			{
				// Examples: "#getdate()" gives "DEFAULT (getdate())"; "abc" on NVarChar gives
				// "DEFAULT ('abc')"; "0" on Int gives "DEFAULT (0)".
				if ( m_Default == null )
					return String.Empty;
				//Just add it if starts with #
				if ( m_Default.StartsWith( "#" ) )
					return String.Format( "DEFAULT ({0})", m_Default.Substring( 1 ) );
				//Quote it if it's a string
				if ( (m_Type == SqlDbType.Char || m_Type == SqlDbType.VarChar || m_Type == SqlDbType.NChar || m_Type == SqlDbType.NVarChar) )
					return String.Format( "DEFAULT ('{0}')", m_Default );
				//Otherwise just the straight default
				return String.Format( "DEFAULT ({0})", m_Default );
			}
		}

		/// <summary>
		/// The string to use for collation
		/// </summary>
		private string CollateString
		{
			get
			{
				if ( String.IsNullOrEmpty( m_Collate ) )
					return String.Empty;
				return String.Format( "COLLATE {0}", m_Collate );
			}
		}

		/// <summary>
		/// The string to use for nullable
		/// </summary>
		private string NullableString
		{
			get
			{
				if ( m_Nullable )
					return "NULL";
				return "NOT NULL";
			}
		}

		/// <summary>
		/// The string to use for length
		/// </summary>
		private string TypeLengthString
		{
			get
			{
				// Only these types carry a length; a length of -1 means MAX. VarChar with -1 gives
				// "VarChar(MAX)", and NVarChar with 50 gives "NVarChar(50)".
				if ( (m_Type == SqlDbType.Char || m_Type == SqlDbType.VarChar || m_Type == SqlDbType.NVarChar || m_Type == SqlDbType.NChar || m_Type == SqlDbType.VarBinary) )
				{
					if ( m_Length == -1 )
						return m_Type.ToString() + "(MAX)";
					return m_Type.ToString() + "(" + m_Length + ")";
				}
				return m_Type.ToString();
			}
		}

		internal bool IsIdentity
		{
			get
			{
				return m_Identity;
			}
		}

		internal bool IsComputed
		{
			get
			{
				return ( m_ComputedExpression != null );
			}
		}

		/// <summary>
		/// Whether the field is valid
		/// </summary>
		internal bool Valid
		{
			get
			{
				return m_Exists && m_TypeOk && m_LengthOk && m_NullableOk && m_DefaultOk;
			}
			// Setting Valid writes all five flags at once, so Valid = true marks the column as
			// matching without running any check.
			set
			{
				m_Exists = value;
				m_TypeOk = value;
				m_LengthOk = value;
				m_NullableOk = value;
				m_DefaultOk = value;
			}
		}

		internal PropertyInfo PropertyInfo
		{
			get
			{
				return m_PropertyInfo;
			}
		}

		internal string Name
		{
			get
			{
				return m_Name;
			}
		}

		internal bool Exists
		{
			get
			{
				return m_Exists;
			}
			set
			{
				m_Exists = value;
			}
		}

		internal int Size
		{
			get
			{
				return m_Length;
			}
		}

		internal SqlDbType DbType
		{
			get
			{
				return m_Type;
			}
		}

		internal string ValidityMessage
		{
			get
			{
				// A column that does not exist gets only the "does not exist" message, whatever
				// the other flags say.
				if ( m_Exists )
				{
					if ( Valid )
						return String.Format( "Field {0} is up to date", m_Name );
					StringBuilder builder = new StringBuilder();
					builder.AppendFormat( "Field {0} is invalid because:\n", m_Name );
					if ( !m_TypeOk )
						builder.AppendLine( "\ttype is incorrect" );
					if ( !m_LengthOk )
						builder.AppendLine( "\tlength is incorrect" );
					if ( !m_NullableOk )
						builder.AppendLine( "\tnullable attribute is incorrect" );
					if ( !m_DefaultOk )
						builder.AppendLine( "\tdefault is incorrect" );
					return builder.ToString();
				}
				return String.Format( "Field {0} does not exist", m_Name );
			}
		}

		/// <summary>
		/// Returns the string to use for creation
		/// </summary>
		internal string CreationString
		{
			// Identity takes precedence over a computed expression, and no default clause is
			// included. For example, Id as Int with no collation gives "Id Int  NOT NULL IDENTITY
			// (1, 1)", with a double space where the collation would go.
			get
			{
				//Create identity
				if ( m_Identity )
					return String.Format( "{0} {1} {2} {3} IDENTITY ({4}, {5})", m_Name, TypeLengthString, CollateString, NullableString, m_IdentitySeed, m_IdentityIncrement );
				//Not identity
				if (m_ComputedExpression == null)
					return String.Format("{0} {1} {2} {3}", m_Name, TypeLengthString, CollateString, NullableString);
				//It's a computed expression
				return String.Format("{0} as {1} {2}", m_Name, m_ComputedExpression, m_Persisted ? "PERSISTED" : String.Empty);
			}
		}

		/// <summary>
		/// Returns the string to use for updating
		/// </summary>
		/// <param name="prefix">The beginning string (ALTER MYTABLE ) </param>
		internal string[] UpdateString(string prefix, string tablekey)
		{
			// Default constraints are named DF_{tablekey}_{column}. Any old constraint is dropped
			// before the column changes and the new one is added afterwards, because SQL Server
			// refuses ALTER COLUMN on a column that a default constraint depends on.
			List<string> updateCommands = new List<string>();
			// A missing column is added whatever the flags say. Its default is attached as a
			// separately named constraint rather than inline.
			if ( !m_Exists )
			{
				//Not exisiting, just alter table
				if ( m_Identity )
					updateCommands.Add( String.Format( "{0} ADD {1} {2} {3} {4} IDENTITY ({5}, {6})", prefix, m_Name, TypeLengthString, CollateString, NullableString, m_IdentitySeed, m_IdentityIncrement ) );
				else if ( m_ComputedExpression == null )
					updateCommands.Add( String.Format( "{0} ADD {1} {2} {3} {4}", prefix, m_Name, TypeLengthString, CollateString, NullableString ) );
				else
					updateCommands.Add( String.Format( "{0} ADD {1} as {2} {3}", prefix, m_Name, m_ComputedExpression, m_Persisted ? "PERSISTED" : String.Empty ) );
				//Drop the constraint if it exists
				updateCommands.Add( String.Format( "IF EXISTS(SELECT name FROM sysobjects WHERE name = 'DF_{2}_{1}' AND type='D') {0} DROP CONSTRAINT DF_{2}_{1}", prefix, m_Name, tablekey ) );
				//Add the default
				if ( m_Default != null )
					updateCommands.Add( String.Format( "{0} ADD CONSTRAINT DF_{3}_{1} {2} FOR {1}", prefix, m_Name, DefaultString, tablekey ) );
			}
			else
			{
				//Change column and drop default
				if ( m_ComputedExpression == null )
				{
					//If type is not timestamp, nullable is not ok, length is not OK
					if ( (!m_TypeOk || !m_LengthOk || !m_NullableOk) )
					{
						// Timestamp columns are never altered, even when type, length or
						// nullability are flagged wrong.
						if ( m_Type != SqlDbType.Timestamp )
						{
							//Drop the constraint if it exists
							updateCommands.Add( String.Format( "IF EXISTS(SELECT name FROM sysobjects WHERE name = 'DF_{2}_{1}' AND type='D') {0} DROP CONSTRAINT DF_{2}_{1}", prefix, m_Name, tablekey ) );
							// The ALTER COLUMN runs only when no syscomments text of an object
							// named after the table contains the column name.
							updateCommands.Add( String.Format( "IF NOT EXISTS(SELECT name FROM syscomments c JOIN sysobjects o ON c.id = o.id WHERE name='{5}' AND text LIKE '%{1}%') {0} ALTER COLUMN {1} {2} {3} {4}", prefix, m_Name, TypeLengthString, CollateString, NullableString, m_TableName ) );
							if ( m_Default != null )
								updateCommands.Add( String.Format( "{0} ADD CONSTRAINT DF_{3}_{1} {2} FOR {1}", prefix, m_Name, DefaultString, tablekey ) );
						}
					}
					//Add new default if not right
					if ( !m_DefaultOk )
					{
						// This path repairs the default alone, so a column whose type and length
						// match still gets its default constraint replaced.
						updateCommands.Add( String.Format( "IF EXISTS(SELECT name FROM sysobjects WHERE name = 'DF_{2}_{1}' AND type='D') {0} DROP CONSTRAINT DF_{2}_{1}", prefix, m_Name, tablekey ) );
						if ( m_Default != null )
							updateCommands.Add( String.Format( "{0} ADD CONSTRAINT DF_{3}_{1} {2} FOR {1}", prefix, m_Name, DefaultString, tablekey ) );
					}
				}
			}
			//PostUpdate
			if ( !String.IsNullOrEmpty( m_PostUpdate ) )
				updateCommands.Add( m_PostUpdate );
			// The result can be empty when the column matches and there is no PostUpdate.
			return updateCommands.ToArray();
		}

		internal void SetIdentity( decimal seed, decimal increment )
		{
			m_Identity = true;
			m_IdentitySeed = seed;
			m_IdentityIncrement = increment;
		}

		/// <summary>
		/// Returns the description string
		/// </summary>
		/// <param name="tableName">The database table the description belongs to</param>
		/// <returns></returns>
		internal string DescriptionCommand( string tableName )
		{
			// Returns null when there is no description. Single quotes are doubled only in the
			// description, while the table and column names go in unchanged. The property is
			// updated if it exists and added otherwise.
			if ( String.IsNullOrEmpty( m_Description ) )
				return null;
			return String.Format( "if exists( select * from ::fn_listextendedproperty (NULL, 'user', 'dbo', 'table', '{1}', 'column', '{2}') where name='MS_Description') exec sp_updateextendedproperty 'MS_Description', '{0}', 'user', 'dbo', 'table', '{1}', 'column', '{2}' else exec sp_addextendedproperty 'MS_Description', '{0}', 'user', 'dbo', 'table', '{1}', 'column', '{2}'", m_Description.Replace( "'", "''" ), tableName, m_Name );
		}

		internal void CheckDataType( string val )
		{
			//Change VarChar to NVarChar
			SqlDbType valType = (SqlDbType) Enum.Parse( typeof( SqlDbType ), val, true );
			if ( valType == SqlDbType.NVarChar )
			{
				m_TypeOk = ( m_Type == SqlDbType.NVarChar || m_ComputedExpression != null );
				return;
			}
			if ( valType == SqlDbType.VarChar )
			{
				m_TypeOk = ( m_Type == SqlDbType.VarChar || m_ComputedExpression != null );
				return;
			}
			m_TypeOk = ( m_Type == valType || m_ComputedExpression != null );
		}

		/// <summary>
		/// val is the default text the database reports, wrapped in one pair of parentheses, and
		/// its first and last characters are always stripped. Examples: "#getdate()" against
		/// "(getdate())" leaves "getdate()", which matches. Char "abc" against "('abc')" compares
		/// "'abc'". Int "0" against "((0))" leaves "(0)", which the final Trim turns into "0".
		/// </summary>
		internal void CheckDefault( string val )
		{
			if ( m_Default == null )
			{
				m_DefaultOk = String.IsNullOrEmpty( val );
				return;
			}
			if ( String.IsNullOrEmpty( val ) && m_Default != null )
			{
				m_DefaultOk = false;
				return;
			}
			val = val.Substring( 1, val.Length - 2 );
			//Exact match
			if ( m_Default.StartsWith( "#" ) )
			{
				m_DefaultOk = m_Default.Substring( 1 ).Equals( val );
				return;
			}
			//Character
			if ( (m_Type == SqlDbType.Char || m_Type == SqlDbType.VarChar || m_Type == SqlDbType.NChar || m_Type == SqlDbType.NVarChar) )
			{
				m_DefaultOk = String.Format( "'{0}'", m_Default ).Equals( val );
				return;
			}
			//DateTime
			if ( m_Type == SqlDbType.DateTime )
			{
				m_DefaultOk = m_Default.Equals( val );
				return;
			}
			m_DefaultOk = m_Default.Equals( val.Trim( new char[] { '(', ')' } ) );
		}

		internal void CheckNullable( string val )
		{
			// val must be non-null. Only "YES", in any case, counts as nullable; any other value
			// counts as NOT NULL.
			m_NullableOk = ( m_Nullable && val.Equals( "YES", StringComparison.OrdinalIgnoreCase ) ) || ( !m_Nullable && !val.Equals( "YES", StringComparison.OrdinalIgnoreCase ) );
		}

		internal void CheckLength( string val )
		{
			// A length of -10 or lower is accepted without looking at val.
			if (m_Length <= -10)
			{
				m_LengthOk = true;
				return;
			}
			if ( String.IsNullOrEmpty( val ) )
			{
				m_LengthOk = false;
				return;
			}
			// Int32.Parse throws on non-numeric text. Example: with m_Length 50 and an existing
			// length of 100, the check passes only when m_DoNotShrink is set.
			m_LengthOk = ( m_Length == Int32.Parse( val ) || ( m_DoNotShrink && m_Length < Int32.Parse( val ) ) );
		}
	}
}
