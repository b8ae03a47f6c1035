/*
 * Pairs a select builder and a delete builder on one table and DataManager: every public filter,
 * sort and limit method forwards to the select side only, while the delete side gets its filters
 * solely from SetLock, one per primary key column. Execute hands the pair to
 * DataManager.RetrieveAndDelete through the select builder's manager reference.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace ZalriRex.Data
{
	public class RetrieveAndDeleteManager
	{
		RetrieveManager	m_RetrieveManager;
		DeleteManager	m_DeleteManager;
		bool			m_DeletePrepared;
		List<Field>		m_PkProperties = new List<Field>();

		internal RetrieveAndDeleteManager(DataManager manager, Table table) {
			m_RetrieveManager = new RetrieveManager(manager, table);
			m_DeleteManager = new DeleteManager(manager, table);

			// The key fields are kept in m_Fields order, not key order, and that order fixes the
			// filter indexes SetLock reuses; m_PrimaryKey is read without a null check, so the
			// table must have one.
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

		internal SqlCommand DeleteCommand {
			get {
				return m_DeleteManager.Command;
			}
		}

		/// <summary>
		/// On the first call this adds one Equal filter per entry in m_PkProperties, joined by AND,
		/// using obj's values. Later calls only replace those values by index, which relies on the delete
		/// manager receiving filters nowhere but here.
		/// </summary>
		internal void SetLock(object obj) {
			if (m_DeletePrepared) {
				for (int i = 0; i < m_PkProperties.Count; ++i) {
					m_DeleteManager.SetFilterValue(i, m_PkProperties[i].PropertyInfo.GetValue(obj, null));
				}
			} else {
				for (int i = 0; i < m_PkProperties.Count; ++i) {
					if (i > 0) {
						m_DeleteManager.AddBoolOperation(BoolOperation.AND);
					}
					m_DeleteManager.AddFilter(m_PkProperties[i].PropertyInfo.Name, m_PkProperties[i].PropertyInfo.GetValue(obj, null), SelectionOperation.Equal);
				}
				m_DeletePrepared = true;
			}
		}

		///-------------------------------------------------------
		/// Retrieve functions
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
		/// Returned indexes refer to the select builder's filters and are separate from the key
		/// filters of the delete builder.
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

		public void ResetFilters() {
			// Clears only the select filters; the key filters SetLock gave the delete builder
			// remain.
			m_RetrieveManager.ResetFilters();
		}

		public void AddSort(string property, bool ascending) {
			m_RetrieveManager.AddSort(property, ascending);
		}

		public void ResetSort() {
			m_RetrieveManager.ResetSort();
		}

		///-------------------------------------------------------
		/// Execute
		///-------------------------------------------------------

		public object[] Execute() {
			return m_RetrieveManager.m_Manager.RetrieveAndDelete(this);
		}
	}
}
