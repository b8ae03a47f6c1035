/*
 * Serializable holders with no setters describe a selection: SelectionParameters names a target,
 * the fields to return, a list of conditions and whether duplicates are allowed, while each
 * SelectionParameter is one condition that compares a field through an operator with an operand.
 */
namespace ZalriRex.Admin
{
	using System;
	using System.Collections.Generic;

	[Serializable]
	public sealed class SelectionParameter : ISelectionParameter
	{
		private string m_Field;
		private string m_Operator;
		private object m_Operand;
		private bool m_OperandIsField;

		/// <summary>
		/// The three-argument form treats the operand as a value by passing false for
		/// OperandIsField.
		/// </summary>
		public SelectionParameter(string field, string @operator, object operand)
			: this(field, @operator, operand, false) { }

		public SelectionParameter(string field, string @operator, object operand, bool operandIsField)
		{
			m_Field = field;
			m_Operator = @operator;
			m_Operand = operand;
			m_OperandIsField = operandIsField;
		}

		public string Field { get { return m_Field; } }
		public string Operator { get { return m_Operator; } }
		public object Operand { get { return m_Operand; } }
		public bool OperandIsField { get { return m_OperandIsField; } }
	}

	[Serializable]
	public sealed class SelectionParameters
	{
		private string m_Target;
		private List<string> m_Fields;
		private List<ISelectionParameter> m_Parameters;
		private bool m_AllowDuplicates;

		public SelectionParameters(string target, List<string> fields, List<ISelectionParameter> parameters, bool allowDuplicates)
		{
			m_Target = target;
			// The lists are kept by reference and not copied, so later changes made by the caller
			// or through the getters show up here.
			m_Fields = fields;
			m_Parameters = parameters;
			m_AllowDuplicates = allowDuplicates;
		}

		public string Target { get { return m_Target; } }
		public List<string> Fields { get { return m_Fields; } }
		public List<ISelectionParameter> Parameters { get { return m_Parameters; } }
		public bool AllowDuplicates { get { return m_AllowDuplicates; } }
	}
}
