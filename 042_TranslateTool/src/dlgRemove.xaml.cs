using System.Collections.Generic;
using System.Windows;

namespace TranslateTool
{
    /// <summary>
    /// "Remove language": picks one of the columns given.
    /// </summary>
    public partial class dlgRemove : Window
    {
        public dlgRemove(IEnumerable<string> columns)
        {
            InitializeComponent();
            cboLanguage.ItemsSource = columns;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            if (cboLanguage.SelectedValue as string != null)
                DialogResult = true;
        }
    }
}
