/*
 * A DataGrid column that shows its bound value as centred text in a Grid and, when that text is
 * clicked, opens a Window of a configured type as a modal dialog. The same Grid serves both modes
 * and is reused when the cell already holds one. Its Tag keeps the TextBlock, so LeftButtonDown
 * can check the click target and reach the data item of the text binding. Callers pass
 * LeftButtonDown the cell and its mouse event. GetValue follows the binding's dotted path through
 * reflection and sets the value it ends on as the dialog's DataContext.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using DataGridCheckBoxColumn = System.Windows.Controls.DataGridCheckBoxColumn;
using System.Windows.Input;
using System.Windows.Media.Animation;


namespace Belnolia.Client.Controls
{
    public class NDGDialogEditableColumn : DataGridBoundColumn
    {
        /// <summary>
        /// Must name a Window type with a public parameterless constructor, because LeftButtonDown
        /// creates it through Activator.
        /// </summary>
        private System.Type m_EditorDialog;

        private BindingBase m_VisibilityBinding;
        public BindingBase VisibilityBinding { get => m_VisibilityBinding; set => m_VisibilityBinding = value; }

        /// <summary>
        /// Follows a dotted path one property at a time; for "Customer.Address.City" it reads
        /// Customer on the item, then Address, then returns City. A null at any intermediate step
        /// returns null.
        /// </summary>
        private static object GetValue(Object acli, string path)
        {
            
            System.Type t = acli.GetType();

            string[] splitPath = path.Split('.');
            object nextObj = acli;

            System.Reflection.PropertyInfo pi = null;
            for (int i = 0; i < splitPath.Length - 1; i++)
            {

                // Intermediate steps use DeclaredOnly, so only properties declared on the runtime
                // type itself are found, not inherited ones.
                pi = t.GetProperty(splitPath[i], System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetProperty);
                nextObj = pi.GetGetMethod().Invoke(nextObj, null);
                if (nextObj == null)
                {
                    return null;
                }
                t = nextObj.GetType();
            }

            // The last segment uses the default lookup, which also finds inherited public
            // properties.
            pi = t.GetProperty(splitPath[splitPath.Length - 1]);

            return pi.GetGetMethod().Invoke(nextObj, null);
        }
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            return GeneratedElement(cell);
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            return GeneratedElement(cell);
        }

        private FrameworkElement GeneratedElement(DataGridCell cell)
        {
            // A null cell or content that is not a Grid leads to a fresh Grid; otherwise the
            // existing one and its bindings are reused unchanged.
            Grid g = cell?.Content as Grid;

            if (g == null)
            {
                g = new Grid();
                g.Margin = new Thickness(1.0);

                TextBlock tb = new TextBlock() { HorizontalAlignment = HorizontalAlignment.Center };


                g.Children.Add(tb);
                // Tag holds the TextBlock, so LeftButtonDown can compare the click source with it
                // and read its binding.
                g.Tag = tb;

                var b = new Binding()
                {
                    Source = g,
                    Path = new PropertyPath("IsMouseOver"),
                Converter = new VisibilityWithCollapseConverter()
                };
                
                System.Windows.Data.BindingOperations.SetBinding(tb, TextBlock.TextProperty, Binding);
                // Hiding the Grid through this binding also disables the dialog, because
                // LeftButtonDown ignores invisible grids.
                System.Windows.Data.BindingOperations.SetBinding(g, Grid.VisibilityProperty, VisibilityBinding);
                
            }


            return g;

        }
        public Type EditorDialog
        {
            get { return m_EditorDialog; }
            set { m_EditorDialog = value; }
        }

        public void LeftButtonDown(DataGridCell cell, MouseButtonEventArgs e)
        {
            Grid g = cell.Content as Grid;
            // Assumes the cell content is the Grid built above; clicks on a hidden cell do
            // nothing.
            if (!g.IsVisible)
                return;

            // Only a click that lands directly on the text counts; clicks on the margin or empty
            // grid area are ignored.
            if (e.OriginalSource != g.Tag)
                return;

            if (EditorDialog != null) {
                Window d = Activator.CreateInstance(EditorDialog) as Window;
                // Owning the dialog by the main window keeps it above that window while it is
                // open.
                d.Owner = Application.Current.MainWindow;
                // DataItem is the row object the text binding resolved against. The column binding
                // must be a Binding, and its path is walked again to get the value the text shows.
                d.DataContext = GetValue((g.Tag as TextBlock).GetBindingExpression(TextBlock.TextProperty).DataItem, ((Binding)Binding).Path.Path);

                // ShowDialog blocks until the dialog closes; a null result counts as false.
                if (d.ShowDialog().GetValueOrDefault())
                {
                }
            }

        }
    }
}
