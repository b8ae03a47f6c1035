/*
 * Main window of a translation editor: it loads a .sql file into a TranslateData collection shown
 * in DBGrid, with one text column per language added at runtime, and lets the user edit, filter,
 * auto-fill, merge and save it. A shared Settings resource named "settings" holds one bool per
 * language key, and each language column's Visibility is bound to that key through the
 * visConverter resource. Grid columns, TranslateData languages and settings entries are therefore
 * added and removed together. Settings starts with an "en" entry, which column clearing and saving
 * both skip as the first item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Data;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using System.Threading;
using System.ComponentModel;
using System.Collections.ObjectModel;

/*
 * right-to-left languages:
 * ar-AE	Arabic (U.A.E.)
 * ar-BH	Arabic (Bahrain)
 * ar-DZ	Arabic (Algeria)
 * ar-EG	Arabic (Egypt)
 * ar-IQ	Arabic (Iraq)
 * ar-JO	Arabic (Jordan)
 * ar-KW	Arabic (Kuwait)
 * ar-LB	Arabic (Lebanon)
 * ar-LY	Arabic (Libya)
 * ar-MA	Arabic (Morocco)
 * ar-OM	Arabic (Oman)
 * ar-QA	Arabic (Qatar)
 * ar-SA	Arabic (Saudi Arabia)
 * ar-SY	Arabic (Syria)
 * ar-TN	Arabic (Tunisia)
 * ar-YE	Arabic (Yemen)
 * dv	Divehi
 * he	Hebrew
 * ur	Urdu
 */

namespace TranslateTool
{
    /// <summary>
    /// Observable list of key/bool entries that can also be addressed by key through the string
    /// indexer; binding paths such as [fr] read through that indexer.
    /// </summary>
    public class Settings : ObservableCollection<SettingKeyValue>, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Passing "Item[]" is the WPF convention that makes every indexer-path binding re-read its
        /// value.
        /// </summary>
        public void FirePropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool this[string propName]
        {
            get
            {                
                // Linear scan in which the first entry with a matching key wins; an unknown key
                // reads as true.
                for (int i = 0; i < Count; i++)
                {
                    if (this[i].Key == propName) return this[i].Value;
                }                
                return true;
            }
            set
            {
                // Updates the first matching entry in place and notifies; only when no key matches
                // is a new entry appended, built from the key alone.
                for (int i = 0; i < Count; i++)
                {
                    if (this[i].Key == propName)
                    {
                        this[i].Value = value;
                        FirePropertyChanged("Item[]");
                        return;
                    }
                }

                // No setting found
                Add(new SettingKeyValue(this, propName));
                FirePropertyChanged("Item[]");
            }
        }

        public Settings()
        {
            // Adds "en" as the first item, which Open_Click keeps and Save_Click starts after.
            this["en"] = true;
        }
    }
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The collection shown in DBGrid; its filtered default view is set up again on each open.
        /// </summary>
        public TranslateData TranslateData = new TranslateData();

        #region General functions
        public MainWindow()
        {
            InitializeComponent();

            TranslateData d = new TranslateData();
        }
        #endregion

        #region File open
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = ".sql";
            dlg.Filter = "SQL files|*.sql|All files|*.*";
            dlg.Multiselect = false;

            // Show open file dialog box
            if (dlg.ShowDialog() == true)
            {
                // Open document
                TranslateData.Clear();
                // Only the columns beyond the first three, which are the ones AddLanguage appends,
                // are removed before loading.
                while (DBGrid.Columns.Count > 3)
                {
                    DBGrid.Columns.RemoveAt(DBGrid.Columns.Count - 1);
                }

                // Remove columns from settings
                Settings settings = FindResource("settings") as Settings;
                // Drops every settings entry except the first, matching the columns just removed,
                // so AddLanguage can add fresh entries for the new file.
                while (settings.Count > 1)
                {
                    settings.RemoveAt(settings.Count - 1);
                }                
                
                // AddLanguage is handed to Load as its callback for registering languages, so each
                // one also gets a grid column and a settings entry.
                TranslateData.Load(dlg.FileName, AddLanguage);
                DBGrid.ItemsSource = TranslateData;
                SearchBox.Text = string.Empty;
                // Filter datagrid source collection                
                ICollectionView view = CollectionViewSource.GetDefaultView(DBGrid.ItemsSource);
                // The filter must be set after ItemsSource because the default view belongs to
                // that source; the search box was cleared first, so every row passes at the start.
                view.Filter = ContainsText;
            }
        }

        /// <summary>
        /// Filter predicate for the grid view: an empty search passes every row, records are
        /// matched by TranslateRecord.Find, and items of any other type pass.
        /// </summary>
        public bool ContainsText(object de)
        {
            if (string.IsNullOrEmpty(SearchBox.Text)) return true;
            TranslateRecord record = de as TranslateRecord;
            if (record != null)
            {
                return record.Find(SearchBox.Text);
            }
            return true;
        }
        #endregion

        #region File save
        private void DBGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // The row key is read from the displayed text of the first two columns, which must
            // render as TextBlocks, and the language from the edited column's header. The new text
            // comes from the editing TextBox, because the binding has not yet written it back when
            // this event fires.
            TranslateData.Update((DBGrid.Columns[0].GetCellContent(e.Row) as TextBlock).Text,
                (DBGrid.Columns[1].GetCellContent(e.Row) as TextBlock).Text,
                e.Column.Header as string, (e.EditingElement as TextBox).Text);
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.DefaultExt = ".sql";
            dlg.Filter = "SQL files|*.sql|All files|*.*";
            dlg.CheckFileExists = false;
            dlg.AddExtension = true;

            // Show save file dialog box
            if (dlg.ShowDialog() == true)
            {
                // Save document
                Settings settings = FindResource("settings") as Settings;
                List<string> enabledColumns = new List<string>();
                // Starts at 1 to leave out the first settings entry; every later key is collected
                // whatever its bool value.
                for (int i = 1; i < settings.Count; i++)
                {
                    enabledColumns.Add(settings[i].Key);
                }
                TranslateData.Save(dlg.FileName, enabledColumns);
            }
        }

        #endregion
        #region Datagrid control
        private void AutoFill_Click(object sender, RoutedEventArgs e)
        {
            // AutoFill returns how many fields it changed, and FireReload is then needed so the
            // grid shows the new values.
            int res = TranslateData.AutoFill();
            TranslateData.FireReload();
            MessageBox.Show(string.Format("{0} fields have been updated.", res), "Auto fill", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void AddColumn_Click(object sender, RoutedEventArgs e)
        {
            dlgAdd dlg = new dlgAdd();
            dlg.Owner = this;
            if (dlg.ShowDialog() == true)
            {
                AddLanguage(dlg.cboLanguage.SelectedValue as string);
            }
        }

        /// <summary>
        /// Returns -1 and changes nothing when the language is already known. Otherwise it returns
        /// the index from TranslateData.AddLanguage, after adding a 100-wide column and a settings
        /// entry; for example, adding "de" twice leaves one column and returns -1 on the second
        /// call.
        /// </summary>
        public int AddLanguage(string strLanguage)
        {
            int res = -1;
            if (TranslateData.IndexOfLanguage(strLanguage) < 0)
            {                
                // Add language to list of languages
                res = TranslateData.AddLanguage(strLanguage);

                // Add column to table
                DataGridTextColumn col = new DataGridTextColumn();
                col.Header = strLanguage;
                col.Width = 100;

                // Add binding visibility to column
                Binding vis = new Binding();
                // For language "de" the column's visibility follows settings["de"], turned into a
                // Visibility by visConverter. Source must be set because a grid column has no data
                // context of its own.
                vis.Path = new PropertyPath("[" + strLanguage + "]");
                vis.Source = FindResource("settings");
                vis.Converter = FindResource("visConverter") as IValueConverter;
                BindingOperations.SetBinding(col, DataGridColumn.VisibilityProperty, vis);

                // Add binding to text in grid
                Binding bind = new Binding();
                // With no Source, the cell text binds to the row item's indexer for this language.
                bind.Path = new PropertyPath("[" + strLanguage + "]");
                col.Binding = bind;
                DBGrid.Columns.Add(col);

                // Add binding to settings
                Settings settings = FindResource("settings") as Settings;
                settings.Add(new SettingKeyValue(settings, strLanguage));
            }
            return res;
        }

        public void RemoveLanguage(string strLanguage)
        {
            TranslateData.RemoveLanguage(strLanguage);
            
            // remove column from grid            
            foreach (DataGridColumn dataColumn in DBGrid.Columns)
            {
                // Only the first column whose header matches is removed; the break is needed
                // because changing a collection while a foreach enumerates it throws.
                if (dataColumn.Header.ToString() == strLanguage)
                {                    
                    DBGrid.Columns.Remove(dataColumn);
                    break;
                }
            }

            // remove column from settings
            Settings settings = FindResource("settings") as Settings;
            foreach (var keyValue in settings)
            {
                // Same first-match removal, with a break for the same reason.
                if (keyValue.Key == strLanguage)
                {
                    settings.Remove(keyValue);
                    break;
                }
            }
        }

        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Refresh collection
            ICollectionView view = CollectionViewSource.GetDefaultView(DBGrid.ItemsSource);
            // ItemsSource is null until a file has been opened, so there is no view to refresh.
            if (view != null) view.Refresh();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SearchBox.Text = string.Empty;
        }

        private void RemoveColumn_Click(object sender, RoutedEventArgs e)
        {
            // Offers the header of every grid column as a choice.
            dlgRemove dlg = new dlgRemove(from DataGridColumn a in DBGrid.Columns select a.Header.ToString());            
            dlg.Owner = this;
            if (dlg.ShowDialog() == true)
            {
                RemoveLanguage(dlg.cboLanguage.SelectedValue as string);
            }
        }


        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire before DBGrid is assigned, and the handler then does
            // nothing.
            if (DBGrid == null) return;
            ComboBox cbo = sender as ComboBox;
            string language = cbo.SelectedValue as string;
            try
            {
                // An unknown or null culture name throws and is swallowed, leaving the previous
                // cultures in place. The finally block still sets the grid direction from
                // whichever culture is current; for example, "he" gives RightToLeft.
                Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(language);
                Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo(language);
            }
            catch
            {
            }
            finally
            {
                if (CultureInfo.CurrentCulture.TextInfo.IsRightToLeft) DBGrid.FlowDirection = FlowDirection.RightToLeft;
                else DBGrid.FlowDirection = FlowDirection.LeftToRight;
            }
            
        }
        #endregion

        #region Merging
        private void AddColumnFromFile_Click(object sender, RoutedEventArgs e)
        {
            // Show load dialog
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = ".sql";
            dlg.Filter = "SQL files|*.sql|All files|*.*";
            dlg.Multiselect = false;

            // Show open file dialog box
            if (dlg.ShowDialog() == true)
            {
                // The file is loaded into a separate TranslateData whose callback only registers
                // languages, so no grid columns or settings entries are created for it.
                TranslateData newTD = new TranslateData();
                List<string> languages = newTD.Load(dlg.FileName,
                    strLanguage =>
                    {
                        int res = -1;
                        if (newTD.IndexOfLanguage(strLanguage) < 0)
                        {
                            // Add language to list of languages
                            res = newTD.AddLanguage(strLanguage);
                        }
                        return res;
                    });

                // Now add the columns to the target data
                foreach (string language in languages)
                {
                    // A language is added to the open data only if neither its exact name nor its
                    // lowercase form is there; for example, "FR" is skipped when "fr" exists.
                    if (TranslateData.IndexOfLanguage(language) < 0 && TranslateData.IndexOfLanguage(language.ToLower()) < 0)
                    {
                        AddLanguage(language);
                    }
                }

                // Merge receives the full language list from the file, including languages that
                // were already present.
                TranslateData.Merge(newTD, languages);
            }

        }
        #endregion
    }
}
