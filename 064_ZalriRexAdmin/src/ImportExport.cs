/*
 * Defines dialogs and workers for importing and exporting campaign data. A dialog shown over an
 * owner window returns SelectionParameters, the same type IImporter and IExporter take alongside
 * the campaign. ISelectionParameter describes a single field, operator and operand.
 */
using System.Data;
using System.Windows.Forms;

namespace ZalriRex.Admin
{
	public interface ISelectionParameter
	{
		string					Field					{get;}
		string					Operator				{get;}
		object					Operand					{get;}
		bool					OperandIsField			{get;}
	}

	public interface IImportDialog
	{
		SelectionParameters			ShowDialog(IWin32Window owner, Campaign campaign);
	}

	public interface IImporter
	{
		DataSet						ImportDataSet(Campaign campaign, SelectionParameters parameters, bool addData);
	}

	public interface IExportDialog
	{
		SelectionParameters			ShowDialog(IWin32Window owner, Campaign campaign);
	}

	public interface IExporter
	{
		void						ExportDataSet(Campaign campaign, DataSet dataSet, SelectionParameters parameters);
	}
}
