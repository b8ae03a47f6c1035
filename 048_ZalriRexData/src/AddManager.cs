/*
 * Collects the columns of one INSERT in three sorted lists keyed by property name, holding the
 * column name, the parameter name and the SqlParameter; Command joins the first two in key order
 * so each column lines up with its value. Adding or removing fields clears m_Prepared so the text
 * is rebuilt, while value changes only touch parameters and keep the cached text. Execute passes
 * the builder to the DataManager.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Xml;

namespace ZalriRex.Data
{
	/// <summary>
	/// Builds an INSERT from the chosen fields. When CheckPKBeforeInsert is set and the table has a
	/// key among the chosen fields, the insert is guarded by an existence test on that key.
	/// </summary>
	public class AddManager : AccessManager
	{
		internal AddManager(DataManager manager, Table table)
		{
			Initialize(manager, table);
		}

		SortedList<string, SqlParameter> m_FieldParams = new SortedList<string, SqlParameter>();
		SortedList<string, string> m_FieldsPart = new SortedList<string, string>();
		SortedList<string, string> m_ValuesPart = new SortedList<string, string>();

		public bool CheckPKBeforeInsert { get; set; }
		internal override SqlCommand Command {
			get {
				if (m_Prepared) {
					return m_Command;
				}

				// Both arrays take m_FieldsPart's size; m_ValuesPart always holds the same keys,
				// so its values copy into the same slots.
				string[] strFields = new string[m_FieldsPart.Count];
				string[] strValues = new string[m_FieldsPart.Count];

				// Without the pk test, without existing pk, or with a pk not among the fields (an identity).
				if (CheckPKBeforeInsert == false || m_Table.m_PrimaryKey == null || m_Table.m_PrimaryKey.Fields == null || m_Table.m_PrimaryKey.Fields.Length == 0 || !Array.TrueForAll(m_Table.m_PrimaryKey.Fields, m_FieldsPart.ContainsKey)) {
					m_FieldsPart.Values.CopyTo(strFields, 0);
					m_ValuesPart.Values.CopyTo(strValues, 0);
					m_Command.CommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", m_Table.Name, string.Join(",", strFields), string.Join(",", strValues));
					m_Prepared = true;
					return m_Command;
				}

				// With the pk test.
				m_FieldsPart.Values.CopyTo(strFields, 0);
				m_ValuesPart.Values.CopyTo(strValues, 0);
				// The guarded form is reached only when every key column name is also a key of
				// m_FieldsPart, which is keyed by property name, so those names can be looked up
				// in both lists directly.
				string[] strPkName = new string[m_Table.m_PrimaryKey.Fields.Length];
				m_Table.m_PrimaryKey.Fields.CopyTo(strPkName, 0);
				for (int i = 0; i < strPkName.Length; ++i) {
					// Each key becomes column=parameter; with key columns Id and Code added as
					// @Id0 and @Code1 the test reads Id=@Id0 AND Code=@Code1.
					strPkName[i] = string.Format("{0}={1}", m_FieldsPart[strPkName[i]], m_ValuesPart[strPkName[i]]);
				}
				m_Command.CommandText = string.Format("IF(NOT EXISTS(SELECT * FROM {0} where {3})) INSERT INTO {0} ({1}) VALUES ({2})", m_Table.Name,
								string.Join(",", strFields), string.Join(",", strValues), string.Join(" AND ", strPkName));
				m_Prepared = true;
				return m_Command;
			}
		}

		public void AddField(string propertyName, object value)
		{
			// A property already chosen only gets its value replaced, so the INSERT never lists a
			// column twice.
			if (m_FieldParams.ContainsKey(propertyName)) {
				SetFieldValue(propertyName, value);
				return;
			}

			m_Prepared = false;
			foreach (Field f in m_Table.m_Fields) {
				if (f.PropertyInfo.Name.Equals(propertyName)) {
					SqlParameter p = new SqlParameter();
					// The suffix is the command's current parameter count, so a column Price added
					// after two parameters becomes @Price2 and names stay unique.
					p.ParameterName = string.Format("@{0}{1}", f.Name, m_Command.Parameters.Count);
					p.SqlDbType = f.DbType;
					if (f.Size > 0) {
						p.Size = f.Size;
					}
					p.Direction = ParameterDirection.Input;
					if (value != null) {
						// Xml columns expect an XmlDocument and send its InnerXml string.
						if (f.DbType == SqlDbType.Xml) {
							p.SqlValue = (value as XmlDocument).InnerXml;
						} else {
							p.SqlValue = value;
						}
					} else {
						p.SqlValue = DBNull.Value;
					}
					m_Command.Parameters.Add(p);
					m_FieldsPart.Add(propertyName, f.Name);
					m_ValuesPart.Add(propertyName, p.ParameterName);
					m_FieldParams.Add(propertyName, p);
				}
			}
		}

		/// <summary>
		/// Drops the property from the three lists so it leaves the INSERT text; a name never added
		/// changes nothing but the flag.
		/// </summary>
		public void RemoveField(string propertyName)
		{
			m_FieldsPart.Remove(propertyName);
			m_FieldParams.Remove(propertyName);
			m_ValuesPart.Remove(propertyName);
			m_Prepared = false;
		}

		public void RemoveAllFields()
		{
			m_ValuesPart.Clear();
			m_FieldsPart.Clear();
			while (m_FieldParams.Count > 0) {
				m_Command.Parameters.Remove(m_FieldParams.Values[0]);
				m_FieldParams.RemoveAt(0);
			}
			m_Prepared = false;
		}

		public void AddAllFields()
		{
			RemoveAllFields();

			foreach (Field f in m_Table.m_Fields) {
				// Computed, identity and timestamp columns are left out because the database fills
				// them; the new parameters carry no value until SetObject or SetFieldValue sets
				// one.
				if (f.IsComputed == false && f.IsIdentity == false && f.DbType != SqlDbType.Timestamp) {
					SqlParameter p = new SqlParameter();
					p.ParameterName = string.Format("@{0}{1}", f.Name, m_Command.Parameters.Count);
					p.SqlDbType = f.DbType;
					if (f.Size > 0) {
						p.Size = f.Size;
					}
					p.Direction = ParameterDirection.Input;
					m_Command.Parameters.Add(p);
					m_FieldsPart.Add(f.PropertyInfo.Name, f.Name);
					m_ValuesPart.Add(f.PropertyInfo.Name, p.ParameterName);
					m_FieldParams.Add(f.PropertyInfo.Name, p);
				}
			}
		}

		public void SetObject(object obj)
		{
			foreach (Field f in m_Table.m_Fields) {
				if (f.IsComputed == false && f.IsIdentity == false) {
					SqlParameter p;
					// Fields not chosen yield a null parameter here and are skipped, so an object
					// fills only the columns already in the INSERT.
					m_FieldParams.TryGetValue(f.PropertyInfo.Name, out p);
					if (p != null) {
						object value = f.PropertyInfo.GetValue(obj, null);
						if (value == null) {
							p.SqlValue = DBNull.Value;
						} else {
							if (f.DbType == SqlDbType.Xml) {
								p.SqlValue = (value as XmlDocument).InnerXml;
							} else {
								p.SqlValue = value;
							}
						}
					}
				}
			}
		}

		public void SetFieldValue(string propertyName, object value)
		{
			// An unknown property goes to AddField, which builds its parameter; AddField sends a
			// known one back here, so neither calls the other twice.
			if (!m_FieldParams.ContainsKey(propertyName)) {
				AddField(propertyName, value);
			} else {
				if (value == null) {
					m_FieldParams[propertyName].SqlValue = DBNull.Value;
				} else if (m_FieldParams[propertyName].SqlDbType == SqlDbType.Xml) {
					m_FieldParams[propertyName].SqlValue = (value as XmlDocument).InnerXml;
				} else {
					m_FieldParams[propertyName].SqlValue = value;
				}
			}
		}

		public int Execute()
		{
			return m_Manager.Add(this);
		}
	}
}
