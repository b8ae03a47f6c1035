/*
 * Describes one SQL Server table as fields, indexes, a primary key, grants, a description, and key
 * and version extended properties, and turns that description into scripts and commands. To
 * compare it with a database, a caller sets existence, passes a version to Version, and calls
 * CheckField for each column; the Check* methods then act on the field CheckField selected.
 * ValidityMessage and UpdateCommands report and script the differences. The Prepare* methods read
 * an object's properties through each field's PropertyInfo to build parameterised INSERT, DELETE,
 * UPDATE and SELECT commands, and Retrieve maps a reader row back onto a new object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Text;
using System.Xml;

namespace ZalriRex.Data
{
    class Table
    {
        /// <summary>
        /// Defaults to a new GUID as 32 hex digits with no hyphens. It is written as the 'key'
        /// extended property when the table is created and is passed to the field and primary key
        /// scripts.
        /// </summary>
        private string m_Key = System.Guid.NewGuid().ToString("N");
        /// <summary>
        /// The version given at construction; UpdateCommands writes this value into the 'version'
        /// extended property.
        /// </summary>
        private string m_Version;
        private string m_Name;
        /// <summary>
        /// Starts as a key built from the table name alone and is replaced by AddPrimaryKey.
        /// </summary>
        internal PrimaryKey m_PrimaryKey;
        /// <summary>
        /// Grown by copying into a new array on each AddField, so the order of calls fixes column
        /// order in CREATE TABLE and in every generated command.
        /// </summary>
        internal Field[] m_Fields = new Field[0];
        /// <summary>
        /// Kept in AddIndex call order, which is also the order of the drop and create index
        /// scripts.
        /// </summary>
        private Index[] m_Index = new Index[0];
        private bool m_Exists;
        /// <summary>
        /// Set by the Version setter; true makes Valid false and makes UpdateCommands add a version
        /// update.
        /// </summary>
        private bool m_VersionChanged;
        private string m_Description;
        /// <summary>
        /// Index into m_Fields of the field picked by the last CheckField, or -1 when that call
        /// matched nothing.
        /// </summary>
        private int m_CurrentField = -1;
        /// <summary>
        /// Pairs of (role, permission), one GRANT each, in the order AddSecurity added them.
        /// </summary>
        private List<System.Tuple<string,string>> m_security = new List<System.Tuple<string,string>>();

        internal Table( string name, string description, string version )
        {
            m_PrimaryKey = new PrimaryKey( name );
            m_Name = name;
            m_Description = description;
            m_Version = version;
        }

        internal string Name
        {
            get { return m_Name; }
        }
        internal string Key
        {
            get { return m_Key; }
            set { m_Key = value; }
        }
        internal string Version
        {
            get { return m_Version; }
            // Assigning does not replace m_Version: it only records whether the given value
            // differs from it, so the version scripted by UpdateCommands stays the constructor's.
            // The value must not be null, since Equals is called on it.
            set
            {
                m_VersionChanged = !value.Equals( m_Version );
            }
        }

        internal bool Valid
        {
            // True only if the table exists, its version is unchanged and every field reports
            // itself valid; an empty field list adds no field condition.
            get
            {
                if( !m_Exists )
                    return false;
                if( m_VersionChanged )
                    return false;
                for( int i = 0; i < m_Fields.Length; i++ )
                    if( !m_Fields[i].Valid )
                        return false;
                return true;
            }
            // Sets existence and pushes the same flag to every field. It does not clear
            // m_VersionChanged, so a changed version still reads as invalid after Valid = true.
            set
            {
                m_Exists = value;
                for( int i = 0; i < m_Fields.Length; i++ )
                    m_Fields[i].Valid = value;
            }
        }
        internal bool Exists
        {
            get { return m_Exists; }
            set { m_Exists = value; }
        }

        internal int CurrentField
        {
            get { return m_CurrentField; }
        }

        internal string[] Properties
        {
            get
            {
                // Property names of the fields, one per field, in field order.
                var retval = new string[m_Fields.Length];
                for( int idx = 0; idx < retval.Length; idx++ )
                    retval[idx] = m_Fields[idx].PropertyInfo.Name;
                return retval;
            }
        }

        internal string ValidityMessage
        {
            get
            {
                if( m_Exists )
                {
                    if( Valid )
                        return string.Format( "Table {0} is up to date", m_Name );
                    else
                    {
                        var sb = new StringBuilder();
                        bool found = false;
                        sb.AppendFormat( "Table {0} has the following anomalies:\n", m_Name );
                        for( int i = 0; i < m_Fields.Length; i++ )
                        {
                            if( !m_Fields[i].Valid )
                            {
                                // Field messages are appended as they come, with no separator
                                // added here.
                                sb.Append( m_Fields[i].ValidityMessage );
                                found = true;
                            }
                        }
                        // Every field is valid yet Valid is false, so the only cause left is
                        // m_VersionChanged.
                        if( !found )
                            return "Table version has changed";
                        return sb.ToString();
                    }
                }
                else
                    return string.Format( "Table {0} does not exist", m_Name );
            }
        }

        /// <summary>
        /// For an existing table, this yields the statements of invalid fields plus a version
        /// update. For a missing table, it yields CREATE TABLE, the key and version properties, and
        /// each field's follow-up statements.
        /// </summary>
        internal string[] UpdateCommands
        {
            get
            {
                var retval = new List<string>();
                if( m_Exists )
                {
                    // An up-to-date table yields null rather than an empty array, so callers must
                    // test for null.
                    if( Valid )
                        return null;
                    for( int i = 0; i < m_Fields.Length; i++ )
                    {
                        if( !m_Fields[i].Valid )
                        {
                            // Each invalid field supplies its own statements, given the ALTER
                            // TABLE prefix and the table key.
                            string[] keep = m_Fields[i].UpdateString( string.Format( "ALTER TABLE {0}", m_Name ), m_Key );
                            for( int idx = 0; idx < keep.Length; idx++ )
                                retval.Add( keep[idx] );
                        }
                    }
                    // Runs after the field statements, so the new version is recorded last.
                    if( m_VersionChanged )
                        retval.Add( string.Format( "sp_updateextendedproperty 'version','{0}','user','dbo','table','{1}'", m_Version, m_Name ) );
                }
                else
                {
                    var sb = new StringBuilder( 512 );
                    sb.AppendFormat( "CREATE TABLE {0} (", m_Name);
                    // Columns are joined with commas and the last one closes the list: fields A
                    // and B give CREATE TABLE T (A-def,B-def). With no fields, m_Fields[-1]
                    // throws, which DefinitionValid can be used to rule out.
                    for( int i = 0; i < m_Fields.Length - 1; i++ )
                        sb.AppendFormat( "{0},", m_Fields[i].CreationString );
                    sb.AppendFormat( "{0})", m_Fields[m_Fields.Length - 1].CreationString );

                    retval.Add( sb.ToString() );
                    retval.Add( string.Format( "sp_addextendedproperty 'key','{0}','user','dbo','table','{1}'", m_Key, m_Name ) );
                    retval.Add( string.Format( "sp_addextendedproperty 'version','{0}','user','dbo','table','{1}'", m_Version, m_Name ) );
                    for( int i = 0; i < m_Fields.Length; i++ )
                    {
                        // Each field is marked as existing before its update statements are
                        // requested, so reading this property for a missing table changes field
                        // state.
                        m_Fields[i].Exists = true;
                        var f = m_Fields[i].UpdateString( string.Format( "ALTER TABLE {0}", m_Name ), m_Key );
                        for( int j = 0; j < f.Length; j++ )
                            retval.Add( f[j] );
                    }
                }
                return retval.ToArray();
            }
        }

        internal string[] DropIndexesCommands
        {
            get
            {
                var retval = new List<string>();
                // One DeletionString per index, in the order the indexes were added.
                for( int i = 0; i < m_Index.Length; i++ )
                    retval.Add( m_Index[i].DeletionString );
                return retval.ToArray();
            }
        }

        internal string[] CreateIndexesCommands
        {
            get
            {
                var retval = new List<string>();
                // Creation scripts follow the same index order as the drop scripts.
                for( int i = 0; i < m_Index.Length; i++ )
                    retval.Add( m_Index[i].CreationString );

                return retval.ToArray();
            }
        }

        internal string CreateTableDescriptionCommand
        {
            get
            {
                // No description means no command; callers get null, not an empty string.
                if( string.IsNullOrEmpty( m_Description ) )
                    return null;

                // Single quotes in the description are doubled for the SQL literal, so O'Neil
                // becomes O''Neil. The statement updates MS_Description when
                // fn_listextendedproperty already returns it and adds it otherwise, so it can be
                // run more than once.
                return string.Format( "if exists( select * from ::fn_listextendedproperty (NULL, 'user', 'dbo', 'table', '{1}', null, null) where name='MS_Description') exec sp_updateextendedproperty 'MS_Description', '{0}', 'user', 'dbo', 'table', '{1}' else exec sp_addextendedproperty 'MS_Description', '{0}', 'user', 'dbo', 'table', '{1}'", m_Description.Replace( "'", "''" ), m_Name );
            }
        }

        internal string[] CreateDescriptionCommands
        {
            get
            {
                var retval = new List<string>();
                for( int i = 0; i < m_Fields.Length; i++ )
                {
                    // Fields without a description return null and are left out.
                    string ds = m_Fields[i].DescriptionCommand( m_Name );
                    if( ds != null )
                        retval.Add( ds );
                }

                // The table's own description comes after all field descriptions.
                string td = CreateTableDescriptionCommand;
                if( !string.IsNullOrEmpty( td ) )
                    retval.Add( td );

                return retval.ToArray();
            }
        }

        internal string DropPkCommand
        {
            // Both primary key scripts are built by PrimaryKey from the table key.
            get { return m_PrimaryKey.DeletionString( m_Key ); }
        }

        internal string CreatePkCommand
        {
            get { return m_PrimaryKey.CreationString( m_Key ); }
        }

        internal string[] HandleSecurityCommands
        {
            get
            {
                var retval = new List<string>();
                // Item2 is the permission and Item1 the role, so ("reader", "SELECT") gives GRANT
                // SELECT on [dbo].[T] TO [reader]; duplicate pairs produce duplicate grants.
                foreach( var tp in m_security )
                    retval.Add( string.Format( "GRANT {0} on [dbo].[{1}] TO [{2}]", tp.Item2, m_Name, tp.Item1 ) );
            
                return retval.ToArray();
            }

        }
        internal bool DefinitionValid
        {
            get
            {
                // A table without fields cannot be scripted, since the CREATE TABLE branch of
                // UpdateCommands needs at least one column.
                if( m_Fields.Length == 0 )
                    return false;
                if( string.IsNullOrEmpty( m_Name ) )
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Matches column names with case-sensitive Equals. The first match becomes the current
        /// field and is flagged as existing; otherwise the current field becomes -1.
        /// </summary>
        internal void CheckField( string name )
        {
            for( int i = 0; i < m_Fields.Length; i++ )
                if( m_Fields[i].Name.Equals( name ) )
                {
                    m_CurrentField = i;
                    m_Fields[i].Exists = true;
                    return;
                }
            m_CurrentField = -1;
        }

        internal void CheckDataType( string val )
        {
            // This and the next three Check methods act on m_CurrentField, so each must follow a
            // CheckField that matched; after a miss they index m_Fields[-1] and throw.
            m_Fields[m_CurrentField].CheckDataType( val );
        }

        internal void CheckDefault( string val )
        {
            m_Fields[m_CurrentField].CheckDefault( val );
        }

        internal void CheckNullable( string val )
        {
            m_Fields[m_CurrentField].CheckNullable( val );
        }

        internal void CheckLength( string val )
        {
            m_Fields[m_CurrentField].CheckLength( val );
        }

        internal void AddField( PropertyInfo propInfo, string name, SqlDbType type, int length, bool doNotShrink, bool nullable, string description, string collate, string defValue, string computedExpression, bool persisted, string postUpdate )
        {
            var list = new List<Field>( m_Fields );
            // The table name goes first, and nullable moves after collate in Field's constructor,
            // unlike the order of this method's parameters.
            list.Add( new Field( Name, propInfo, name, type, length, doNotShrink, description, collate, nullable, defValue, computedExpression, persisted, postUpdate ) );
            m_Fields = list.ToArray();
        }

        internal void AddIndex( string name, string[] columns, bool[] ascending, bool clustered )
        {
            var list = new List<Index>( m_Index );
            list.Add( new Index( m_Name, name, columns, ascending, clustered ) );
            m_Index = list.ToArray();
        }

        internal void AddPrimaryKey( string[] columns, bool[] ascending, bool clustered )
        {
            // A second call replaces the earlier primary key.
            m_PrimaryKey = new PrimaryKey( Name, columns, ascending, clustered );
        }

        internal void SetIdentity( string name, decimal seed, decimal increment )
        {
            // Every field with the given column name gets the identity; an unknown name changes
            // nothing and raises no error.
            for( int i = 0; i < m_Fields.Length; i++ )
                if( m_Fields[i].Name.Equals( name ) )
                    m_Fields[i].SetIdentity( seed, increment );
        }

        internal void AddSecurity( string role, string permission )
        {
            m_security.Add( new System.Tuple<string,string>( role, permission ) );
        }

        internal void PrepareAddCommand( SqlCommand command, object obj, string[] ignoreList, bool initialize )
        {
            // With initialize true, the parameters and INSERT text are built from scratch. With
            // false, only the values of parameters already in the command are replaced, so the
            // command must have been initialised by this table with the same ignoreList.
            if( initialize )
            {
                var names = new List<string>();
                var parms = new List<string>();
                string parm;
                object val;
                command.Parameters.Clear();
                for( int idx = 0; idx < m_Fields.Length; idx++ )
                {
                    bool ignore = false;
                    // ignoreList holds property names compared without case, not column names, and
                    // must not be null. Fields Id and Name with ignoreList {"ID"} give INSERT INTO
                    // T (Name) VALUES (@Name).
                    for( int j = 0; j < ignoreList.Length; j++ )
                        if( ignoreList[j].Equals( m_Fields[idx].PropertyInfo.Name, System.StringComparison.OrdinalIgnoreCase ) )
                        {
                            ignore = true;
                            break;
                        }
                    if( ignore )
                        continue;
                    
                    val = m_Fields[idx].PropertyInfo.GetValue( obj, null );
                    // Parameters are named after the column, not the property.
                    parm = "@" + m_Fields[idx].Name;
                    
                    names.Add( m_Fields[idx].Name );
                    parms.Add( parm );
                    SqlParameter sp = new SqlParameter();
                    sp.SqlDbType = m_Fields[idx].DbType;
                    sp.Direction = ParameterDirection.Input;
                    sp.ParameterName = parm;
                    // Size is set only for positive field sizes; otherwise the provider's default
                    // applies.
                    if( m_Fields[idx].Size > 0 )
                        sp.Size = m_Fields[idx].Size;
                    
                    // For Xml columns the property value must be an XmlDocument; its InnerXml is
                    // sent, and null becomes DBNull.
                    if (m_Fields[idx].DbType == SqlDbType.Xml)
                        sp.SqlValue = (val != null)?((XmlDocument)val).InnerXml:(object)DBNull.Value;
                    else
                        sp.SqlValue = (val == null) ? (object)DBNull.Value : val;
                    
                    command.Parameters.Add(sp);
                }
                command.CommandText = string.Format( "INSERT INTO {0} ({1}) VALUES ({2})", m_Name, string.Join( ",", names.ToArray() ), string.Join( ",", parms.ToArray() ) );
                return;
            }

            for( int idx = 0; idx < m_Fields.Length; idx++ )
            {
                bool ignore = false;
                for( int j = 0; j < ignoreList.Length; j++ )
                    if( ignoreList[j].Equals( m_Fields[idx].PropertyInfo.Name, System.StringComparison.OrdinalIgnoreCase ) )
                    {
                        ignore = true;
                        break;
                    }
                if( ignore )
                    continue;

                var val = m_Fields[idx].PropertyInfo.GetValue( obj, null );
                // On reuse a property that is now null sets its parameter to NULL, and Xml
                // columns are sent as InnerXml text as on initialisation.
                {
                    var parm = "@" + m_Fields[idx].Name;
                    if( m_Fields[idx].DbType == SqlDbType.Xml )
                        command.Parameters[parm].SqlValue = (val != null)?((XmlDocument)val).InnerXml:(object)DBNull.Value;
                    else
                        command.Parameters[parm].SqlValue = (val==null)?(object)DBNull.Value:val;
                }
            }

        }

        internal void PrepareDeleteCommand( SqlCommand command, object obj, string[] ignoreList, bool initialize )
        {
            // The command deletes every row whose non-ignored columns all equal obj's values.
            if( initialize )
            {
                var names = new List<string>();
                var parms = new List<string>();
                string s;
                object val;
                command.Parameters.Clear();
                for( int idx = 0; idx < m_Fields.Length; idx++ )
                {
                    bool ignore = false;
                    for( int j = 0; j < ignoreList.Length; j++ )
                        if( ignoreList[j].Equals( m_Fields[idx].PropertyInfo.Name, System.StringComparison.OrdinalIgnoreCase ) )
                        {
                            ignore = true;
                            break;
                        }
                    if( ignore )
                        continue;

                    val = m_Fields[idx].PropertyInfo.GetValue( obj, null );
                    names.Add( m_Fields[idx].Name );
                    // SQL equality never matches NULL. A null property therefore becomes "Col is
                    // null" with no parameter, and any other value becomes "Col=@Col".
                    if( val == null )
                        parms.Add( " is null" );
                    else
                    {
                        SqlParameter sp;
                        s = "@" + m_Fields[idx].Name;
                        parms.Add( "=" + s );
                        sp = new SqlParameter();
                        sp.SqlDbType = m_Fields[idx].DbType;
                        sp.Direction = ParameterDirection.Input;
                        sp.ParameterName = s;
                        if( m_Fields[idx].Size > 0 )
                            sp.Size = m_Fields[idx].Size;
                        sp.SqlValue = val;
                        command.Parameters.Add( sp );
                    }
                }

                // names and parms grow in step, so index i joins a column with its condition,
                // giving for example Id=@Id AND Note is null.
                var expr = names.ToArray();
                for( int idx = 0; idx < expr.Length; idx++ )
                    expr[idx] += parms[idx];
                command.CommandText = string.Format( "DELETE FROM {0} WHERE {1}", m_Name, string.Join( " AND ", expr ) );
                return;
            }

            // On reuse, a field that is null in obj but was not in the object used to initialise
            // (or the other way round) needs the other condition, so the command is rebuilt.
            for( int idx = 0; idx < m_Fields.Length; idx++ )
            {
                bool ignore = false;
                for( int j = 0; j < ignoreList.Length; j++ )
                    if( ignoreList[j].Equals( m_Fields[idx].PropertyInfo.Name, System.StringComparison.OrdinalIgnoreCase ) )
                    {
                        ignore = true;
                        break;
                    }
                if( ignore )
                    continue;

                var val = m_Fields[idx].PropertyInfo.GetValue( obj, null );
                // Whether the value is null must agree with whether a parameter exists for the
                // column.
                if( ( val != null ) != command.Parameters.Contains( "@" + m_Fields[idx].Name ) )
                {
                    PrepareDeleteCommand( command, obj, ignoreList, true );
                    return;
                }
                // Null values already appear as 'is null' in the text and have no parameter to
                // update.
                if( val != null )
                {
                    var parm = "@" + m_Fields[idx].Name;
                    command.Parameters[parm].SqlValue = ( val == null ) ? (object)DBNull.Value : val;
                }
            }
        }

        /// <summary>
        /// pks lists key values in primary key column order and needs at least one entry per key
        /// column; null entries give 'is null' conditions.
        /// </summary>
        internal void PrepareDeleteByPkCommand( SqlCommand command, object[] pks )
        {
            var names = new List<string>();
            var parms = new List<string>();
            command.Parameters.Clear();
            for( int i = 0; i < m_PrimaryKey.Fields.Length; i++ )
                for( int j = 0; j < m_Fields.Length; j++ )
                {
                    // Key columns are matched to fields by column name; a key column with no
                    // matching field is left out of the WHERE clause.
                    if( m_PrimaryKey.Fields[i].Equals( m_Fields[j].Name ) )
                    {
                        SqlParameter sp;
                        string s;
                        names.Add( m_Fields[j].Name );
                        if( pks[i] == null )
                            parms.Add( " is null" );
                        else
                        {
                            s = "@" + m_Fields[j].Name;
                            parms.Add( "=" + s );
                            sp = new SqlParameter();
                            sp.SqlDbType = m_Fields[j].DbType;
                            sp.Direction = ParameterDirection.Input;
                            sp.ParameterName = s;
                            if( m_Fields[j].Size > 0 )
                                sp.Size = m_Fields[j].Size;
                            sp.SqlValue = pks[i];
                            command.Parameters.Add( sp );
                        }
                    }
                }
            var expr = names.ToArray();
            for( int i = 0; i < expr.Length; i++ )
                expr[i] += parms[i];
            command.CommandText = string.Format( "DELETE FROM {0} WHERE {1}", m_Name, string.Join( " AND ", expr ) );
        }

        /// <summary>
        /// Builds the same WHERE clause as the array overload, but each key value is read from the
        /// matching property of pk, so pk must be an object the fields' PropertyInfo can read. An
        /// object[] argument binds to the other overload.
        /// </summary>
        internal void PrepareDeleteByPkCommand( SqlCommand command, object pk )
        {
            var names = new List<string>();
            var parms = new List<string>();
            command.Parameters.Clear();
            for( int i = 0; i < m_PrimaryKey.Fields.Length; i++ )
                for( int j = 0; j < m_Fields.Length; j++ )
                {
                    if( m_PrimaryKey.Fields[i].Equals( m_Fields[j].Name ) )
                    {
                        SqlParameter sp;
                        object val;
                        string s;
                        names.Add( m_Fields[j].Name );
                        val = m_Fields[j].PropertyInfo.GetValue( pk, null );
                        if( val == null )
                            parms.Add( " is null" );
                        else
                        {
                            s = "@" + m_Fields[j].Name;
                            parms.Add( "=" + s );
                            sp = new SqlParameter();
                            sp.SqlDbType = m_Fields[j].DbType;
                            sp.Direction = ParameterDirection.Input;
                            sp.ParameterName = s;
                            if( m_Fields[j].Size > 0 )
                                sp.Size = m_Fields[j].Size;
                            sp.SqlValue = val;
                            command.Parameters.Add( sp );
                        }
                    }
                }
            var expr = names.ToArray();
            for( int i = 0; i < expr.Length; i++ )
                expr[i] += parms[i];
            command.CommandText = string.Format( "DELETE FROM {0} WHERE {1}", m_Name, string.Join( " AND ", expr ) );
        }

        internal void PrepareUpdateCommand( SqlCommand command, object objForPk, object obj, string[] ignoreList )
        {
            object objVal;
            var whereNames = new List<string>();
            var whereParms = new List<string>();
            var names = new List<string>();
            var parms = new List<string>();
            command.Parameters.Clear();
            for( int idx1 = 0; idx1 < m_Fields.Length; idx1++ )
            {
                bool found = false;
                for( int idx2 = 0; idx2 < m_PrimaryKey.Fields.Length; idx2++ )
                    if( m_Fields[idx1].Name.Equals( m_PrimaryKey.Fields[idx2] ) )
                    {
                        found = true;
                        objVal = m_Fields[idx1].PropertyInfo.GetValue( objForPk, null );
                        // A null key value ends the method before CommandText is set, leaving the
                        // earlier text and only the key parameters added so far.
                        if( objVal == null )
                            return;
                        var parm = "@" + m_Fields[idx1].Name;
                        whereNames.Add( m_Fields[idx1].Name );
                        whereParms.Add( "=" + parm );
                        SqlParameter sp = new SqlParameter();
                        sp.SqlDbType = m_Fields[idx1].DbType;
                        sp.Direction = ParameterDirection.Input;
                        sp.ParameterName = parm;
                        if( m_Fields[idx1].Size > 0 )
                            sp.Size = m_Fields[idx1].Size;
                        sp.SqlValue = objVal;
                        command.Parameters.Add( sp );

                        break;
                    }
                if( !found )
                {
                    found = false;
                    for( int idx2 = 0; idx2 < ignoreList.Length; idx2++ )
                        if( ignoreList[idx2].Equals( m_Fields[idx1].PropertyInfo.Name ) )
                        {
                            found = true;
                            break;
                        }
                    if( !found )
                    {
                        objVal = m_Fields[idx1].PropertyInfo.GetValue( obj, null );
                        var parm = "@" + m_Fields[idx1].Name;
                        names.Add( m_Fields[idx1].Name );
                        parms.Add( "=" + parm );
                        SqlParameter sp = new SqlParameter();
                        sp.SqlDbType = m_Fields[idx1].DbType;
                        sp.Direction = ParameterDirection.Input;
                        sp.ParameterName = parm;
                        if( m_Fields[idx1].Size > 0 )
                            sp.Size = m_Fields[idx1].Size;
                        if (m_Fields[idx1].DbType == SqlDbType.Xml)
                            sp.SqlValue = (objVal != null) ? ((XmlDocument)objVal).InnerXml : (object)DBNull.Value;
                        else
                            sp.SqlValue = (objVal == null) ? (object)DBNull.Value : objVal;

                        command.Parameters.Add( sp );
                    }
                }
            }

            var setExpr = names.ToArray();
            for( int i = 0; i < setExpr.Length; i++ )
                setExpr[i] += parms[i];
            var whereExpr = whereNames.ToArray();
            for( int i = 0; i < whereExpr.Length; i++ )
                whereExpr[i] += whereParms[i];

            command.CommandText = string.Format( "UPDATE {0} SET {1} WHERE {2}", m_Name, string.Join( ",", setExpr ), string.Join( " AND ", whereExpr ) );
        }

        internal void PrepareRetrieveCommand( SqlCommand command, int count, object filter, string[] order, bool[] ascending, string[] ignoreList )
        {
            // A non-positive count leaves the command untouched.
            if( count <= 0 )
                return;
            var names = new List<string>();
            var values = new List<string>();
            command.Parameters.Clear();
            string s, orderStm = null;
            object val;
            for( int idx1 = 0; idx1 < m_Fields.Length; idx1++ )
            {
                bool ignore = false;
                // Here ignoreList may be null, and a null filter adds no WHERE conditions.
                if( ignoreList != null )
                    for( int idx2 = 0; idx2 < ignoreList.Length; idx2++ )
                        if( ignoreList[idx2].Equals( m_Fields[idx1].PropertyInfo.Name, System.StringComparison.OrdinalIgnoreCase ) )
                        {
                            ignore = true;
                            break;
                        }
                // Every non-ignored property of filter takes part, null ones as 'is null', so a
                // filter with null properties matches only rows that have NULL in those columns.
                if( !ignore && filter != null )
                {
                    SqlParameter sp;
                    val = m_Fields[idx1].PropertyInfo.GetValue( filter, null );
                    names.Add( m_Fields[idx1].Name );
                    if( val == null )
                        values.Add( " is null" );
                    else
                    {
                        s = "@" + m_Fields[idx1].Name;
                        values.Add( "=" + s );
                        sp = new SqlParameter();
                        sp.SqlDbType = m_Fields[idx1].DbType;
                        sp.Direction = ParameterDirection.Input;
                        sp.ParameterName = s;
                        if( m_Fields[idx1].Size > 0 )
                            sp.Size = m_Fields[idx1].Size;
                        sp.SqlValue = val;
                        command.Parameters.Add( sp );
                    }
                }

                // Order names are property names matched case-sensitively. Columns enter ORDER BY
                // in field order, not in the order of the array. ascending[i] chooses the
                // direction for order[i] and defaults to ASC past its end, so ascending must not
                // be null when order is given.
                if( order != null )
                    for( int i = 0; i < order.Length; i++ )
                        if( order[i].Equals( m_Fields[idx1].PropertyInfo.Name ) )
                        {
                            if( string.IsNullOrEmpty( orderStm ) )
                            {
                                if( i >= ascending.Length || ascending[i] )
                                    orderStm = string.Format( "ORDER BY {0} ASC", m_Fields[idx1].Name );
                                else
                                    orderStm = string.Format( "ORDER BY {0} DESC", m_Fields[idx1].Name );
                            }
                            else
                            {
                                if( i >= ascending.Length || ascending[i] )
                                    orderStm = string.Format( "{0}, {1} ASC", orderStm, m_Fields[idx1].Name );
                                else
                                    orderStm = string.Format( "{0}, {1} DESC", orderStm, m_Fields[idx1].Name );
                            }
                            break;
                        }
            }

            var expr = names.ToArray();
            for( int i = 0; i < expr.Length; i++ )
                expr[i] += values[i];

            // Empty parts leave only extra spaces. Count 10, a filter on Id and order by Name
            // descending give SELECT TOP 10 * FROM T WHERE Id=@Id ORDER BY Name DESC.
            command.CommandText = string.Format( "SELECT TOP {0} * FROM {1} {2} {3} {4}", count, m_Name, ( expr.Length > 0 )?"WHERE":string.Empty, string.Join( " AND ", expr ), orderStm );
        }

        /// <summary>
        /// Reads the reader's current row without advancing it. It copies each column whose name
        /// equals a field's column name into that field's property.
        /// </summary>
        internal object Retrieve( System.Type type, SqlDataReader reader )
        {
            object retVal = null;

            for( int viewPos = 0; viewPos < reader.FieldCount; viewPos++ )
            {
                string s = reader.GetName( viewPos );
                for( int idx = 0; idx < m_Fields.Length; idx++ )
                {
                    if( m_Fields[idx].Name.Equals( s ) )
                    {
                        // The object is created through the parameterless constructor on the first
                        // matching column, so a row with no matching column returns null.
                        if( retVal == null )
                            retVal  = System.Activator.CreateInstance( type );
                        if( reader.IsDBNull( viewPos ) )
                        {
                            // NULL is written only to reference-type properties; value-type
                            // properties keep what the constructor gave them.
                            if( !m_Fields[idx].PropertyInfo.PropertyType.IsValueType )
                                m_Fields[idx].PropertyInfo.SetValue( retVal, null, null );
                        }
                        else
                        {
                            if( m_Fields[idx].PropertyInfo.PropertyType == typeof( System.Xml.XmlDocument ) )
                            {
                                var str = reader.GetString( viewPos );
                                var doc = new System.Xml.XmlDocument();
                                doc.PreserveWhitespace = true;
                                // Text that fails to parse is ignored, and the property gets an
                                // empty document; empty text also gives an empty document.
                                try
                                {
                                    if (!string.IsNullOrEmpty(str))
                                        doc.LoadXml(str);
                                }
                                catch
                                {
                                }
                                m_Fields[idx].PropertyInfo.SetValue( retVal, doc, null );
                            }
                            else if( m_Fields[idx].PropertyInfo.PropertyType.IsGenericType )
                            {
                                // Generic property types such as int? are filled by converting to
                                // their first type argument, so a database long becomes int for an
                                // int? property; Convert.ChangeType throws if the value does not
                                // fit.
                                m_Fields[idx].PropertyInfo.SetValue( retVal, System.Convert.ChangeType( reader.GetValue( viewPos ), m_Fields[idx].PropertyInfo.PropertyType.GetGenericArguments()[0] ), null );
                            }
                            else
                                m_Fields[idx].PropertyInfo.SetValue( retVal, System.Convert.ChangeType( reader.GetValue( viewPos ), m_Fields[idx].PropertyInfo.PropertyType ), null );
                        }
                    }
                }
            }

            return retVal;
        }

        internal object XmlRetrieve( System.Type type, System.Xml.XmlReader reader )
        {
            return null;
        }
    }
}
