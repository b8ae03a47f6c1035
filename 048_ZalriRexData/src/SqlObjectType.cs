/*
 * A fixed set of thirteen values, each pairing a general kind (function, procedure, trigger, table
 * or view) with a short type code; the private constructor means no other instances can be made,
 * so values can be compared by reference.
 */
namespace ZalriRex.Data
{
	public class SqlObjectType
	{
		string m_GlobalType;
		string m_ShortType;

		/// <summary>
		/// Private, so only the static fields below create values.
		/// </summary>
		SqlObjectType(string globalType, string shortType)
		{
			m_GlobalType = globalType;
			m_ShortType = shortType;
		}

		/// <summary>
		/// The general kind is shared: six values are functions, three procedures and two triggers,
		/// so only ShortName tells them apart.
		/// </summary>
		static SqlObjectType m_AggregateFunction = new SqlObjectType("function", "AF");
		static SqlObjectType m_SqlStoredProcedure = new SqlObjectType("procedure", "P");
		static SqlObjectType m_AssemblyStoredProcedure = new SqlObjectType("procedure", "PC");
		static SqlObjectType m_SqlScalarFunction = new SqlObjectType("function", "FN");
		static SqlObjectType m_AssemblyScalarFunction = new SqlObjectType("function", "FS");
		static SqlObjectType m_AssemblyTableValuedFunction = new SqlObjectType("function", "FT");
		static SqlObjectType m_AssemblyDmlTrigger = new SqlObjectType("trigger", "TA");
		static SqlObjectType m_SqlDmlTrigger = new SqlObjectType("trigger", "TR");
		static SqlObjectType m_SqlInlineTableValuedFunction = new SqlObjectType("function", "IF");
		static SqlObjectType m_SqlTableValuedFunction = new SqlObjectType("function", "TF");
		static SqlObjectType m_Table = new SqlObjectType("table", "U");
		static SqlObjectType m_View = new SqlObjectType("view", "V");
		static SqlObjectType m_ExtendedStoredProcedure = new SqlObjectType("procedure", "X");

		/// <summary>
		/// GlobalName groups values by kind and is not unique; ShortName differs for each of the
		/// thirteen.
		/// </summary>
		public string GlobalName {
			get {
				return m_GlobalType;
			}
		}


		public string ShortName {
			get {
				return m_ShortType;
			}
		}

		/// <summary>
		/// Each static property returns the same instance on every call, created once with the
		/// type.
		/// </summary>
		public static SqlObjectType AggregateFunction {
			get {
				return m_AggregateFunction;
			}
		}

		public static SqlObjectType SqlStoredProcedure {
			get {
				return m_SqlStoredProcedure;
			}
		}

		public static SqlObjectType AssemblyStoredProcedure {
			get {
				return m_AssemblyStoredProcedure;
			}
		}

		public static SqlObjectType SqlScalarFunction {
			get {
				return m_SqlScalarFunction;
			}
		}

		public static SqlObjectType AssemblyScalarFunction {
			get {
				return m_AssemblyScalarFunction;
			}
		}

		public static SqlObjectType AssemblyTableValuedFunction {
			get {
				return m_AssemblyTableValuedFunction;
			}
		}

		public static SqlObjectType AssemblyDmlTrigger {
			get {
				return m_AssemblyDmlTrigger;
			}
		}

		public static SqlObjectType SqlDmlTrigger {
			get {
				return m_SqlDmlTrigger;
			}
		}

		public static SqlObjectType SqlInlineTableValuedFunction {
			get {
				return m_SqlInlineTableValuedFunction;
			}
		}

		public static SqlObjectType SqlTableValuedFunction {
			get {
				return m_SqlTableValuedFunction;
			}
		}

		public static SqlObjectType Table {
			get {
				return m_Table;
			}
		}

		public static SqlObjectType View {
			get {
				return m_View;
			}
		}

		public static SqlObjectType ExtendedStoredProcedure {
			get {
				return m_ExtendedStoredProcedure;
			}
		}
	}
}
