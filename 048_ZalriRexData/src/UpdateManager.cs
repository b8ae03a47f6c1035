/*
 * Builds UPDATE table SET ... with the inherited WHERE text, keeping the SET items as text in
 * m_UpdatePart and their parameters in m_UpdateParams keyed by property name. Adding or resetting
 * fields marks the text stale; changing a value touches only the parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Xml;

namespace ZalriRex.Data
{
	public class UpdateManager : FilteredAccessManager
	{
		internal UpdateManager(DataManager manager, Table table)
		{
			Initialize(manager, table);
		}
		/// <summary>
		/// Starts null; IsNullOrEmpty below treats that like the empty string ResetUpdateFields
		/// leaves.
		/// </summary>
		string m_UpdatePart;
		SortedList<string, SqlParameter> m_UpdateParams = new SortedList<string, SqlParameter>();

		internal override SqlCommand Command {
			get {
				if (m_Prepared) {
					return m_Command;
				}
				m_Command.CommandText = string.Format("UPDATE {0} {1} {2}", m_Table.Name, m_UpdatePart, WherePart);
				m_Prepared = true;
				return m_Command;
			}
		}

		public void AddUpdateField(string propertyName, object value)
		{
			if (m_UpdateParams.ContainsKey(propertyName)) {
				SetUpdateFieldValue(propertyName, value);
				return;
			}

			m_Prepared = false;
			foreach (Field f in m_Table.m_Fields) {
				if (f.PropertyInfo.Name.Equals(propertyName)) {
					SqlParameter p = new SqlParameter();
					// Counting every parameter on the command keeps SET names apart from filter
					// names, e.g. a filter @Id0 then field Name gives @Name1.
					p.ParameterName = string.Format("@{0}{1}", f.Name, m_Command.Parameters.Count);
					p.SqlDbType = f.DbType;
					if (f.Size > 0) {
						p.Size = f.Size;
					}
					p.Direction = ParameterDirection.Input;
					if (f.DbType == SqlDbType.Xml) {
						if (value != null) {
							p.SqlValue = (value as XmlDocument).InnerXml;
						} else {
							p.SqlValue = DBNull.Value;
						}
					} else if (value != null) {
						p.SqlValue = value;
					} else {
						p.SqlValue = DBNull.Value;
					}
					m_Command.Parameters.Add(p);
					if (string.IsNullOrEmpty(m_UpdatePart)) {
						m_UpdatePart = string.Format("SET {0}={1}", f.Name, p.ParameterName);
					} else {
						// Later fields append after a comma, as in SET Name=@Name1, Price=@Price2.
						m_UpdatePart = string.Format("{0}, {1}={2}", m_UpdatePart, f.Name, p.ParameterName);
					}
					m_UpdateParams.Add(propertyName, p);
				}
			}
		}

		public void SetUpdateFieldValue(string propertyName, object value)
		{
			// Unknown properties go to AddUpdateField, which sends known ones back here, so
			// neither calls the other twice.
			if (!m_UpdateParams.ContainsKey(propertyName)) {
				AddUpdateField(propertyName, value);
			} else {
				if (value == null) {
					m_UpdateParams[propertyName].SqlValue = DBNull.Value;
				} else if (m_UpdateParams[propertyName].SqlDbType == SqlDbType.Xml) {
					m_UpdateParams[propertyName].SqlValue = (value as XmlDocument).InnerXml;
				} else {
					m_UpdateParams[propertyName].SqlValue = value;
				}
			}
		}

		public void ResetUpdateFields()
		{
			m_UpdatePart = string.Empty;
			// Removes only SET parameters; filter parameters and the WHERE text stay.
			while (m_UpdateParams.Count > 0) {
				m_Command.Parameters.Remove(m_UpdateParams.Values[0]);
				m_UpdateParams.RemoveAt(0);
			}
			m_Prepared = false;
		}

		public int Execute()
		{
			return m_Manager.Update(this);
		}
	}
}
