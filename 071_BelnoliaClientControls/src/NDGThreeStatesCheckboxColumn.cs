/*
 * Defines a DataGrid column that draws a three-state check box for a bool? property, using the
 * same elements for display and editing. The box has two frame rectangles, a filled square and a
 * check mark Path. OnBindingChanged derives the sort path and two MultiBindings over the column
 * Binding: VisibilityWithCollapseMultiConverter drives the mark and
 * NullVisibilityWithCollapseMultiConverter drives the square. An optional VisibilityBinding can
 * hide the whole box. LeftButtonDown, when called for a cell, cycles the bound value through
 * reflection on the row item.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;
using System.Reflection;

namespace Belnolia.Client.Controls
{
    public class NDGThreeStatesCheckboxColumn: DataGridBoundColumn
    {
        #region Properties and fields

        /// <summary>
        /// Optional. It is bound to the Visibility of the cell's Grid, and LeftButtonDown ignores
        /// clicks on a grid that is not visible.
        /// </summary>
        private BindingBase bd;
        public BindingBase VisibilityBinding
        {
            get
            {
                return bd;
            }
            set
            {
                bd = value;
            }
        }        

        #endregion
        #region Methods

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
            // A cell that already holds a Grid gets it back unchanged, so display and editing
            // share the drawn box. Only a cell without a Grid gets a new one built.
            Grid grid = cell?.Content as Grid;
            if(grid == null)
            {
                grid = new Grid();
                Rectangle bSelectionRectangle1 = new Rectangle();
                {
                    bSelectionRectangle1.Height = 16;
                    bSelectionRectangle1.Width = 16;
                    bSelectionRectangle1.Margin = new Thickness(1);
                    bSelectionRectangle1.StrokeThickness = 2;
                    // The outer frame is dark and the inner frame light, the reverse of
                    // NDGCheckboxColumn. No shape here reacts to IsEnabled.
                    bSelectionRectangle1.Stroke = Belnolia.Client.Controls.Theme.Brushes.ControlDarkDark;
                    grid.Children.Add(bSelectionRectangle1);

                    Rectangle bSelectionRectangle2 = new Rectangle();
                    {
                        bSelectionRectangle2.Height = 16;
                        bSelectionRectangle2.Width = 16;
                        bSelectionRectangle2.Margin = new Thickness(1);
                        bSelectionRectangle2.StrokeThickness = 1;
                        bSelectionRectangle2.Stroke = Belnolia.Client.Controls.Theme.Brushes.ControlLightLight;
                        grid.Children.Add(bSelectionRectangle2);
                    }

                    Rectangle bSelectionRectangle3 = new Rectangle();
                    {
                        bSelectionRectangle3.Height = 10;
                        bSelectionRectangle3.Width = 10;
                        bSelectionRectangle3.Margin = new Thickness(3);
                        // The square and the check mark both take their fill from the cell
                        // Foreground, so they change whenever it changes.
                        bSelectionRectangle3.SetBinding(Rectangle.FillProperty, new Binding() { Source = cell, Path = new PropertyPath("Foreground") });
                        grid.Children.Add(bSelectionRectangle3);
            }

                    Path bSelectionPath = new Path();
                    {
                        bSelectionPath.Height = 10;
                        bSelectionPath.Width = 10.5;
                        bSelectionPath.Stretch = Stretch.Fill;
                        bSelectionPath.Margin = new Thickness(1, 1, 0, 1.5);
                        // Rectangle.FillProperty is the inherited Shape.FillProperty, so it
                        // applies to the Path as well.
                        bSelectionPath.SetBinding(Rectangle.FillProperty, new Binding() {Source = cell, Path = new PropertyPath("Foreground") });
                        bSelectionPath.Data = Geometry.Parse(@"M102.03442,598.79645 L105.22962,597.78918 L106.78825,600.42358 C106.78825,600.42358 108.51028,595.74304 110.21724,593.60419 C112.00967,591.35822 114.89314,591.42316 114.89314,591.42316 C114.89314,591.42316 112.67844,593.42645 111.93174,594.44464 C110.7449,596.06293 107.15683,604.13837 107.15683,604.13837 z");
                        // Both visibility MultiBindings are null until OnBindingChanged has run,
                        // so Binding must be set before cells are generated. The square and the
                        // mark read the same value through different converters.
                        bSelectionRectangle3.SetBinding(UIElement.VisibilityProperty, m_InternalBinding2);
                        bSelectionPath.SetBinding(UIElement.VisibilityProperty, m_InternalBinding);
                        if(VisibilityBinding != null)
                            grid.SetBinding(UIElement.VisibilityProperty, VisibilityBinding);

                        grid.Children.Add(bSelectionPath);
                    }
                }
            }
            return grid;
        }

        protected override void OnBindingChanged(BindingBase oldBinding, BindingBase newBinding)
        {
            base.OnBindingChanged(oldBinding, newBinding);
            // newBinding must be a Binding with a Path, so that sorting uses the same property the
            // cell shows.
            SortMemberPath = (newBinding as Binding).Path.Path;

            // Both MultiBindings are rebuilt on every binding change. Cells generated earlier keep
            // bindings created from the previous ones.
            m_InternalBinding = new MultiBinding();
            m_InternalBinding.Bindings.Add(Binding);
            m_InternalBinding.Converter = new VisibilityWithCollapseMultiConverter();

            m_InternalBinding2 = new MultiBinding();
            m_InternalBinding2.Bindings.Add(Binding);
            m_InternalBinding2.Converter = new NullVisibilityWithCollapseMultiConverter();
        }

        MultiBinding m_InternalBinding = null;
        MultiBinding m_InternalBinding2 = null;

        public void LeftButtonDown(DataGridCell cell, MouseButtonEventArgs e)
        {
            // cell.Content must be the Grid built by GeneratedElement. Only the grid's visibility
            // gates the click; IsEnabled is not checked.
            Grid grid = cell.Content as Grid;
            if(!grid.IsVisible)
                return;
            foreach (object o in grid.Children)
            {
                if(o is Path)
                {
                    Path path = (Path)o;

                    
                    MultiBindingExpression multiBindingExpression = BindingOperations.GetMultiBindingExpression(path, UIElement.VisibilityProperty);
                    // The first inner expression comes from the column Binding, and its DataItem
                    // is the row item.
                    BindingExpression bindingExpression = multiBindingExpression.BindingExpressions[0] as BindingExpression;

                    // Cycle the bound three-state value: true -> false -> null -> true
                    Type dataItemType = bindingExpression.DataItem.GetType();
                    // The Binding path is looked up as a single public property name on the item's
                    // type. Its value must be a bool or a bool? for the cast to succeed.
                    PropertyInfo dataItemProperty = dataItemType.GetProperty((Binding as Binding).Path.Path);
                    bool? visibilityProperty = (bool?)dataItemProperty.GetGetMethod().Invoke(bindingExpression.DataItem, null);
                    // Example: true becomes false, false becomes null and null becomes true. The
                    // new value is then written back through the property's setter.
                    if (visibilityProperty.HasValue)
                    {
                        if (visibilityProperty.Value)
                            visibilityProperty = false;
                        else
                            visibilityProperty = null;
                    }
                    else
                        visibilityProperty = true;
                    dataItemProperty.GetSetMethod().Invoke(bindingExpression.DataItem, new object[] { visibilityProperty});
                }
            }
        }

        #endregion
    }
}
