/*
 * Pairs a select builder and an update builder on one table and DataManager: filter, sort and
 * limit calls shape the select, update field calls fill the SET list, and the update's WHERE comes
 * only from SetLock, one Equal filter per primary key column. Execute hands the pair to
 * DataManager.RetrieveAndLock through the select builder's manager reference.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Data;
using System.Data.SqlClient;

namespace ZalriRex.Data {
	public class RetrieveAndLockManager {
		RetrieveManager	m_RetrieveManager;
		UpdateManager	m_UpdateManager;
		bool			m_UpdatePrepared;
		List<Field>		m_PkProperties = new List<Field>();

		internal RetrieveAndLockManager(DataManager manager, Table table) {
			m_RetrieveManager = new RetrieveManager(manager, table);
			m_UpdateManager = new UpdateManager(manager, table);

			// Key fields follow m_Fields order, not key order; that order fixes the filter indexes
			// SetLock reuses, and m_PrimaryKey must be set since it is read without a check.
			for (int i = 0; i < table.m_Fields.Length; ++i) {
				bool isPkField = false;
				for (int j = 0; j < table.m_PrimaryKey.Fields.Length; ++j) {
					if (table.m_Fields[i].Name.Equals(table.m_PrimaryKey.Fields[j])) {
						isPkField = true;
						m_PkProperties.Add(table.m_Fields[i]);
						break;
					}
				}
			}
		}

		internal SqlCommand RetrieveCommand {
			get {
				return m_RetrieveManager.Command;
			}
		}

		internal SqlCommand UpdateCommand {
			get {
				return m_UpdateManager.Command;
			}
		}

		/// <summary>
		/// On the first call this adds one Equal filter per entry in m_PkProperties, joined by AND,
		/// using obj's values. Later calls only replace those values by index. That depends on the update
		/// manager's filters being added nowhere but here, which keeps their indexes at 0, 1, and
		/// so on.
		/// </summary>
		internal void SetLock(object obj) {
			if (m_UpdatePrepared) {
				for (int i = 0; i < m_PkProperties.Count; ++i) {
					m_UpdateManager.SetFilterValue(i, m_PkProperties[i].PropertyInfo.GetValue(obj, null));
				}
			} else {
				for (int i = 0; i < m_PkProperties.Count; ++i) {
					if (i > 0) {
						m_UpdateManager.AddBoolOperation(BoolOperation.AND);
					}
					m_UpdateManager.AddFilter(m_PkProperties[i].PropertyInfo.Name, m_PkProperties[i].PropertyInfo.GetValue(obj, null), SelectionOperation.Equal);
				}
				m_UpdatePrepared = true;
			}
		}

		///-------------------------------------------------------
		/// Retrieve and Lock functions
		///-------------------------------------------------------

		public int MaxRecords {
			// The TOP limit set here reaches only the select builder.
			get {
				return m_RetrieveManager.MaxRecords;
			}
			set {
				m_RetrieveManager.MaxRecords = value;
			}
		}

		public void BeginGroup() {
			m_RetrieveManager.BeginGroup();
		}

		public void EndGroup() {
			m_RetrieveManager.EndGroup();
		}

		public void AddBoolOperation(BoolOperation operation) {
			m_RetrieveManager.AddBoolOperation(operation);
		}

		public void AddNullFilter(string propertyName) {
			m_RetrieveManager.AddNullFilter(propertyName);
		}

		public void AddNotNullFilter(string propertyName) {
			m_RetrieveManager.AddNotNullFilter(propertyName);
		}

		/// <summary>
		/// Returned indexes refer to the select builder's filters, separate from the update
		/// builder's key filters.
		/// </summary>
		public int AddFilter(string propertyName, SelectionOperation operation) {
			return m_RetrieveManager.AddFilter(propertyName, operation);
		}

		public int AddFilter(string propertyName, object value, SelectionOperation operation) {
			return m_RetrieveManager.AddFilter(propertyName, value, operation);
		}

		public void SetFilterValue(int index, object value) {
			m_RetrieveManager.SetFilterValue(index, value);
		}

		/// <summary>
		/// Clears only the select filters; the key filters on the update builder stay.
		/// </summary>
		public void ResetFilters() {
			m_RetrieveManager.ResetFilters();
		}

		public void AddSort(string property, bool ascending) {
			m_RetrieveManager.AddSort(property, ascending);
		}

		public void ResetSort() {
			m_RetrieveManager.ResetSort();
		}

		///-------------------------------------------------------
		/// Update functions
		///-------------------------------------------------------

		public void AddUpdateField(string propertyName, object value) {
			// The value goes into the update's SET list; calling again for the same property only
			// replaces the value.
			m_UpdateManager.AddUpdateField(propertyName, value);
		}

		public void SetUpdateFieldValue(string propertyName, object value) {
			m_UpdateManager.SetUpdateFieldValue(propertyName, value);
		}

		/// <summary>
		/// Drops the SET items and their parameters but keeps the key filters, so SetLock can still
		/// reuse them by index.
		/// </summary>
		public void ResetUpdateFields() {
			m_UpdateManager.ResetUpdateFields();
		}

		///-------------------------------------------------------
		/// Execute
		///-------------------------------------------------------

		public object[] Execute() {
			return m_RetrieveManager.m_Manager.RetrieveAndLock(this);
		}
	}
}
