/*
 * Shows a float duration in a DataGrid cell as formatted text, with a " ..." marker that appears
 * while the mouse is over the cell and opens a duration dialog when clicked. OnBindingChanged
 * wraps the column binding in a MultiBinding with SpecialDurationConverter, and GeneratedElement
 * binds the cell's first text block to it. LeftButtonDown reads the current value, shows
 * DlgDuration modally and, if the dialog is confirmed, writes the result back to the bound float
 * property by reflection. Zero or negative results are stored as -1, so the cell then shows "-".
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Input;
using ZalriRex;
using System.Globalization;
using System.Reflection;

namespace Belnolia.Client.Controls
{
    public class NDGDurationColumn : DataGridBoundColumn
    {
        /// <summary>
        /// Null until OnBindingChanged runs; GeneratedElement binds the value text to it.
        /// </summary>
        private MultiBinding m_InternalBinding = null;
        private BindingBase bh;
        
        /// <summary>
        /// Turns the bound float into display text, with negative values shown as "-".
        /// </summary>
        public class SpecialDurationConverter : IMultiValueConverter
        {
            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            {
                // The value is unboxed as float, so the bound property must be a float.
                if (values[0] == System.Windows.DependencyProperty.UnsetValue || (float)values[0] < 0) return "-";

                return DurationHelpers.GetDefaultDurationString((decimal)(float)(float)values[0], false);
            }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            {
                // Parses edited text back into a single float for the one wrapped binding.
                float result = -1;
                // Do the conversion from the string to the float.
                float.TryParse((string)value, out result);

                return new object[] { result };
            }
        }

        public BindingBase VisibilityBinding
        {
            get { return bh; }
            set { bh = value; }
        }

        protected override System.Windows.FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            return GeneratedElement(cell);
        }

        protected override System.Windows.FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            return GeneratedElement(cell);
        }

        private FrameworkElement GeneratedElement(DataGridCell cell)
        {
            // An existing grid is reused so the cell keeps its text blocks and bindings.
            Grid myGrid = (cell == null) ? null : (cell.Content as Grid);
            if (myGrid == null)
            {
                myGrid = new Grid();
                myGrid.ColumnDefinitions.Add(new ColumnDefinition());
                myGrid.ColumnDefinitions.Add(new ColumnDefinition());
                myGrid.Margin = new Thickness(1);
                TextBlock theTextBlock = new TextBlock();
                theTextBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                // Added first, so it is Children[0], which is where GetCurrentValue and
                // LeftButtonDown look for the value text.
                myGrid.Children.Add(theTextBlock);
                TextBlock duration = new TextBlock();
                duration.Text = " ...";
                Grid.SetColumn(duration, 1);
                theTextBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                Binding binding = new Binding();
                binding.Source = myGrid;
                binding.Path = new PropertyPath(Grid.IsMouseOverProperty);
                // The marker's visibility follows IsMouseOver of the grid through the converter,
                // so it shows only while the pointer is over the cell.
                binding.Converter = new VisibilityWithCollapseConverter();
                duration.SetBinding(Grid.VisibilityProperty, binding);
                myGrid.Children.Add(duration);
                // Tag holds the marker so LeftButtonDown can tell a click on it from a click on
                // the value text.
                myGrid.Tag = duration;
                theTextBlock.SetBinding(TextBlock.TextProperty, m_InternalBinding);
                myGrid.SetBinding(Grid.VisibilityProperty, VisibilityBinding);
            }
            return myGrid;
        }

        protected override void OnBindingChanged(BindingBase oldBinding, BindingBase newBinding)
        {
            base.OnBindingChanged(oldBinding, newBinding);
            // Sorting follows the same property path; the new binding is cast to Binding to read
            // it.
            this.SortMemberPath = (newBinding as Binding).Path.Path;
            m_InternalBinding = new MultiBinding();
            m_InternalBinding.Bindings.Add(this.Binding);
            m_InternalBinding.Converter = new SpecialDurationConverter();
        }

        /// <summary>
        /// Only a click on the marker opens the dialog, and a hidden grid ignores clicks.
        /// </summary>
        public void LeftButtonDown(DataGridCell cell, MouseButtonEventArgs e)
        {
            Grid myGrid = cell.Content as Grid;
            if (!myGrid.IsVisible) return;

            if (e.OriginalSource == myGrid.Tag)
            {
                DlgDuration dlg = new DlgDuration();
                dlg.Owner = Application.Current.MainWindow;
                dlg.ShowMilliseconds = false;
                dlg.ShowSeconds = true;
                dlg.ShowSign = false;
                // The dialog starts from the stored float, converted to decimal.
                dlg.Duration = (decimal)GetCurrentValue(cell);
                if (dlg.ShowDialog() == true)
                {
                    TextBlock theTextBlock = myGrid.Children[0] as TextBlock;
                    MultiBindingExpression theExpression = BindingOperations.GetMultiBindingExpression(theTextBlock, TextBlock.TextProperty);
                    BindingExpression bexpr = theExpression.BindingExpressions[0] as BindingExpression;
                    Type type = bexpr.DataItem.GetType();

                    // Same path walk as GetCurrentValue: intermediate segments are read through
                    // their getters and the last one is set on the object reached.
                    string[] pathResult = (this.Binding as Binding).Path.Path.Split(new char[] { '.' });
                    object item = bexpr.DataItem;
                    PropertyInfo pinfo = null;
                    for (int i = 0; i < pathResult.Length - 1; i++)
                    {
                        pinfo = type.GetProperty(pathResult[i], BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.GetProperty);
                        item = pinfo.GetGetMethod().Invoke(item, null);
                        type = item.GetType();
                    }
                    pinfo = type.GetProperty(pathResult[pathResult.Length - 1]);
                    var value = (float)(float)dlg.Duration;
                    // A confirmed duration of 0 is stored as -1, which the converter then shows as
                    // "-".
                    if (value <= 0) value = -1f;
                    pinfo.GetSetMethod().Invoke(item, new object[] { value });
                }
                
            }
        }

        /// <summary>
        /// Reads the bound float for the row behind the value text, reaching the row object through
        /// the text block's inner BindingExpression; the cast needs a float property.
        /// </summary>
        private float GetCurrentValue(DataGridCell cell)
        {
            Grid myGrid = cell.Content as Grid;
            TextBlock valueText = myGrid.Children[0] as TextBlock;
            MultiBindingExpression multiExpression = BindingOperations.GetMultiBindingExpression(valueText, TextBlock.TextProperty);
            BindingExpression bexpr = multiExpression.BindingExpressions[0] as BindingExpression;
            Type type = bexpr.DataItem.GetType();

            string[] pathResult = (this.Binding as Binding).Path.Path.Split(new char[] { '.' });
            object item = bexpr.DataItem;
            PropertyInfo pinfo = null;
            for (int i = 0; i < pathResult.Length - 1; i++)
            {
                pinfo = type.GetProperty(pathResult[i], BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.GetProperty);
                item = pinfo.GetGetMethod().Invoke(item, null);
                type = item.GetType();
            }
            pinfo = type.GetProperty(pathResult[pathResult.Length - 1]);
            return (float)pinfo.GetGetMethod().Invoke(item, null);
        }
    }
}
