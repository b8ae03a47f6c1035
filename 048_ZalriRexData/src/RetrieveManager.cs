/*
 * Builds SELECT [TOP n] * FROM table with the inherited WHERE text and an ORDER BY list, caching
 * the text until MaxRecords, a filter or a sort changes.
 */
using System;

namespace ZalriRex.Data
{
	public class RetrieveManager : FilteredAccessManager
	{
		internal RetrieveManager(DataManager manager, Table table)
		{
			Initialize(manager, table);
		}

		int m_MaxRecords;
		string m_SortPart = string.Empty;

		public int MaxRecords {
			get {
				return m_MaxRecords;
			}
			set {
				m_MaxRecords = value;
				m_Prepared = false;
			}
		}

		internal override System.Data.SqlClient.SqlCommand Command {
			get {
				if (m_Prepared) {
					return m_Command;
				}
				// A limit of zero or less leaves out TOP; with MaxRecords 10, table Orders, no
				// filter and one descending sort on column Date the text is SELECT TOP 10 * FROM
				// Orders  ORDER BY Date DESC.
				m_Command.CommandText = string.Format("SELECT {0} * FROM {1} {2} {3}", m_MaxRecords > 0 ? string.Format("TOP {0}", m_MaxRecords) : string.Empty, m_Table.Name, WherePart, m_SortPart);
				m_Prepared = true;
				return m_Command;
			}
		}

		public void AddSort(string property, bool ascending)
		{
			m_Prepared = false;
			// The first sort starts ORDER BY and later ones append after a comma; an unknown
			// property changes nothing.
			if (string.IsNullOrEmpty(m_SortPart)) {
				for (int i = 0; i < m_Table.m_Fields.Length; ++i) {
					if (m_Table.m_Fields[i].m_PropertyInfo.Name.Equals(property)) {
						m_SortPart = string.Format("ORDER BY {0} {1}", m_Table.m_Fields[i].Name, ascending ? "ASC" : "DESC");
						break;
					}
				}
			} else {
				for (int i = 0; i < m_Table.m_Fields.Length; ++i) {
					if (m_Table.m_Fields[i].m_PropertyInfo.Name.Equals(property)) {
						m_SortPart = string.Format("{0}, {1} {2}", m_SortPart, m_Table.m_Fields[i].Name, ascending ? "ASC" : "DESC");
						break;
					}
				}
			}
		}

		public void ResetSort()
		{
			m_Prepared = false;
			m_SortPart = string.Empty;
		}

		public object[] Execute()
		{
			return m_Manager.Retrieve(this);
		}
	}
}
