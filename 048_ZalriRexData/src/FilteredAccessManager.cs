/*
 * Builds a WHERE clause as text in call order: the caller supplies groups and AND/OR between
 * filters, nothing is inserted automatically, and each valued filter adds a parameter to the
 * shared SqlCommand. Parameters made by filters are kept in m_WhereParams, whose index AddFilter
 * returns so SetFilterValue can change a value later without rebuilding the text. For example,
 * with columns named like their properties and an empty command, AddFilter("A", 1, Equal),
 * AddBoolOperation(AND), AddFilter("B", 2, Greater) gives WHERE A=@A0 AND B>@B1.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace ZalriRex.Data
{
	public abstract class FilteredAccessManager : AccessManager
	{
		string m_WherePart = string.Empty;
		protected List<SqlParameter> m_WhereParams = new List<SqlParameter>();

		protected FilteredAccessManager()
		{
		}

		protected string WherePart {
			get {
				return m_WherePart;
			}
		}

		public void BeginGroup()
		{
			// The first piece of the clause, whether a group or a filter, carries the WHERE
			// keyword.
			if (string.IsNullOrEmpty(m_WherePart)) {
				m_WherePart = "WHERE (";
			} else {
				m_WherePart += "(";
			}
		}

		public void EndGroup()
		{
			// Only appends the bracket; matching it with BeginGroup is up to the caller.
			m_WherePart += ")";
		}

		public void AddBoolOperation(BoolOperation operation)
		{
			switch (operation) {
				case BoolOperation.AND:
					m_WherePart += " AND";
					break;
				// Any value other than AND yields OR.
				default:
					m_WherePart += " OR";
					break;
			}
		}

		public void AddNullFilter(string propertyName)
		{
			m_Prepared = false;
			// Null tests need no parameter; a property with no matching field leaves the clause
			// unchanged.
			foreach (Field f in m_Table.m_Fields) {
				if (f.PropertyInfo.Name.Equals(propertyName)) {
					if (string.IsNullOrEmpty(m_WherePart)) {
						m_WherePart = string.Format("WHERE {0} IS null", f.Name);
					} else {
						m_WherePart = string.Format("{0} {1} IS null", m_WherePart, f.Name);
					}
					break;
				}
			}
		}

		public void AddNotNullFilter(string propertyName)
		{
			m_Prepared = false;
			foreach (Field f in m_Table.m_Fields) {
				if (f.PropertyInfo.Name.Equals(propertyName)) {
					if (string.IsNullOrEmpty(m_WherePart)) {
						m_WherePart = string.Format("WHERE {0} IS NOT null", f.Name);
					} else {
						m_WherePart = string.Format("{0} {1} IS NOT null", m_WherePart, f.Name);
					}
					break;
				}
			}
		}

		public int AddFilter(string propertyName, SelectionOperation operation)
		{
			m_Prepared = false;
			foreach (Field f in m_Table.m_Fields) {
				if (f.PropertyInfo.Name.Equals(propertyName)) {
					SqlParameter p = new SqlParameter();
					// Named after the column and the command's parameter count, so names stay
					// unique among all parameters of this command.
					p.ParameterName = string.Format("@{0}{1}", f.Name, m_Command.Parameters.Count);
					p.SqlDbType = f.DbType;
					if (f.Size > 0) {
						p.Size = f.Size;
					}
					p.Direction = ParameterDirection.Input;
					m_Command.Parameters.Add(p);
					if (string.IsNullOrEmpty(m_WherePart)) {
						m_WherePart = string.Format("WHERE {0}{1}{2}", f.Name, Operation(operation), p.ParameterName);
					} else {
						m_WherePart = string.Format("{0} {1}{2}{3}", m_WherePart, f.Name, Operation(operation), p.ParameterName);
					}
					m_WhereParams.Add(p);
					// The index returned is the filter's place in m_WhereParams and is what
					// SetFilterValue takes; -1 below means no field matched.
					return m_WhereParams.Count - 1;
				}
			}
			return -1;
		}

		public int AddFilter(string propertyName, object value, SelectionOperation operation)
		{
			m_Prepared = false;
			foreach (Field f in m_Table.m_Fields) {
				if (f.PropertyInfo.Name.Equals(propertyName)) {
					if (value != null) {
						SqlParameter p = new SqlParameter();
						p.ParameterName = string.Format("@{0}{1}", f.Name, m_Command.Parameters.Count);
						p.SqlDbType = f.DbType;
						if (f.Size > 0) {
							p.Size = f.Size;
						}
						p.Direction = ParameterDirection.Input;
						p.SqlValue = value;
						m_Command.Parameters.Add(p);
						if (string.IsNullOrEmpty(m_WherePart)) {
							m_WherePart = string.Format("WHERE {0}{1}{2}", f.Name, Operation(operation), p.ParameterName);
						} else {
							m_WherePart = string.Format("{0} {1}{2}{3}", m_WherePart, f.Name, Operation(operation), p.ParameterName);
						}
						m_WhereParams.Add(p);
						return m_WhereParams.Count - 1;
					} else {
						// A null value becomes IS null with no parameter, so -1 is returned and
						// this filter cannot be changed later.
						if (string.IsNullOrEmpty(m_WherePart)) {
							m_WherePart = string.Format("WHERE {0} IS null", f.Name);
						} else {
							m_WherePart = string.Format("{0} {1} IS null", m_WherePart, f.Name);
						}
						return -1;
					}
				}
			}
			return -1;
		}

		public void SetFilterValue(int index, object value)
		{
			// The value is stored as given, without the null or Xml conversion the insert and
			// update paths apply.
			m_WhereParams[index].SqlValue = value;
		}

		public void ResetFilters()
		{
			m_WherePart = string.Empty;
			// Removes only filter parameters, so update parameters on the same command stay.
			while (m_WhereParams.Count > 0) {
				m_Command.Parameters.Remove(m_WhereParams[0]);
				m_WhereParams.RemoveAt(0);
			}
			m_Prepared = false;
		}
	}
}
