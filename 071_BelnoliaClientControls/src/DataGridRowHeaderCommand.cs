/*
 * Implements a command that takes a DataGridRowHeader as its parameter and toggles the details of
 * that header's row. Before toggling, it collapses the row it toggled last, when that row lies in
 * the same DataGrid. Only one previous row is remembered per instance.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Input;

namespace Belnolia.Client.Controls
{
    public class DataGridRowHeaderCommand : System.Windows.Input.ICommand
    {
        private DataGridRow _prevRow;

        public void Execute(object parameter)
        {
            DataGridRowHeader drh = parameter as DataGridRowHeader;
            var r = Helpers.FindTemplatedParent<DataGridRow>(drh);
            // Example: clicking row B's header after row A's in the same grid collapses A, then
            // flips B. If A lies in another grid, it is left alone.
            if (_prevRow != null && _prevRow != r && Helpers.FindVisualParent<DataGrid>(_prevRow) == Helpers.FindVisualParent<DataGrid>(drh))
            {
                _prevRow.DetailsVisibility = Visibility.Collapsed;
            }
            if (r.DetailsVisibility == Visibility.Visible)
                r.DetailsVisibility = Visibility.Collapsed;
            else
                r.DetailsVisibility = Visibility.Visible;
            _prevRow = r;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged
        {
            add { System.Windows.Input.CommandManager.RequerySuggested += value; }
            remove { System.Windows.Input.CommandManager.RequerySuggested -= value; }
        }
    }
}
