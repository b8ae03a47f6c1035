using System.Globalization;
using System.Linq;
using System.Windows;

namespace TranslateTool
{
    /// <summary>
    /// "Add language": picks the culture name of the language column to add.
    /// </summary>
    public partial class dlgAdd : Window
    {
        public dlgAdd()
        {
            InitializeComponent();
            cboLanguage.ItemsSource = CultureInfo.GetCultures(CultureTypes.AllCultures).Select(c => c.Name).Where(n => n.Length > 0).OrderBy(n => n).ToList();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            if (cboLanguage.SelectedValue as string != null)
                DialogResult = true;
        }
    }
}
