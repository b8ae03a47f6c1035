using System;
using System.Data.SqlClient;

namespace ZalriRex.Data
{
	/// <summary>
	/// Builds "DELETE FROM table WHERE ..." from the filters. With no filters the statement has no
	/// WHERE and removes every row.
	/// </summary>
	public class DeleteManager : FilteredAccessManager
	{
		internal DeleteManager(DataManager manager, Table table)
		{
			Initialize(manager, table);
		}

		internal override SqlCommand Command {
			get {
				if (m_Prepared) {
					return m_Command;
				}
				m_Command.CommandText = string.Format("DELETE FROM {0} {1}", m_Table.Name, WherePart);
				m_Prepared = true;
				return m_Command;
			}
		}

		public int Execute()
		{
			return m_Manager.Delete(this);
		}
	}
}
