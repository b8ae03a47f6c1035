/*
 * A WPF window that exposes a DisplayList through Fields, picks its flow direction from the
 * current culture before loading its XAML, and reports success when the wizard control finishes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Belnolia.Client.Controls;

using Belnolia.Client.Reporting;



namespace Belnolia.Client.Reporting
{
	/// <summary>
	/// Interaction logic for DlgSelectColumns.xaml
	/// </summary>
	public partial class DlgSelectColumns : Window
	{
		public DisplayList Fields
		{
			get
			{
				return m_Fields;
			}
			set
			{
				m_Fields = value;
			}
		}


		private static string Translate(string text)
		{
			return m_TranslationContext.Translate(text);
		}

		/// <summary>
		/// One translation context is shared by every instance of the dialog.
		/// </summary>
		private static TranslationContext m_TranslationContext = new TranslationContext("DlgSelectColumns");
		private DisplayList m_Fields = new DisplayList();

		public DlgSelectColumns()
		{
			if (System.Globalization.CultureInfo.CurrentCulture.TextInfo.IsRightToLeft)
				this.FlowDirection = FlowDirection.RightToLeft;
			else
				this.FlowDirection = FlowDirection.LeftToRight;

			
			InitializeComponent();

			
		}


		private void WizControl_WizardFinished(object sender, RoutedEventArgs e)
		{
			// In WPF this ends a ShowDialog call, which then returns true to the caller.
			DialogResult = true;
		}


	}
}
