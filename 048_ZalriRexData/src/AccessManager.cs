/*
 * Base of the SQL builders: each holds its DataManager, its Table, one reused SqlCommand and a
 * flag saying whether that command's text still matches the builder's state. Subclasses rebuild
 * the text in Command.
 */
using System.Data.SqlClient;

namespace ZalriRex.Data
{
	public abstract class AccessManager
	{
		internal DataManager m_Manager;
		internal Table m_Table;
		protected SqlCommand m_Command = new SqlCommand();
		protected bool m_Prepared;

		protected AccessManager()
		{
		}

		internal static string Operation(SelectionOperation operation)
		{
			// " LIKE " keeps its spaces because callers join column, operator and parameter with
			// no gaps, as in Name LIKE @Name0; an unknown value gives an empty string.
			switch (operation) {
				case SelectionOperation.Equal:
					return "=";
				case SelectionOperation.NotEqual:
					return "<>";
				case SelectionOperation.Greater:
					return ">";
				case SelectionOperation.GreaterOrEqual:
					return ">=";
				case SelectionOperation.Inferior:
					return "<";
				case SelectionOperation.InferiorOrEqual:
					return "<=";
				case SelectionOperation.Like:
					return " LIKE ";
				default:
					return string.Empty;
			}
		}

		internal abstract SqlCommand Command {
			get;
		}

		internal void Initialize(DataManager manager, Table table)
		{
			m_Manager = manager;
			m_Table = table;
		}

		public bool ErrorHasOccured {
			get {
				return m_Manager.ErrorHasOccured;
			}
		}
	}
}
