/*
 * Defines a DataGrid column that draws, for a bool? property, a box of two frame rectangles with a
 * check mark Path, using the same elements for display and editing. OnBindingChanged derives the
 * sort path and a MultiBinding over the column Binding, which drives the check mark's Visibility.
 * An optional EnabledBinding disables the cell, dims its shapes and greys the mark. No mouse
 * handler is attached here; LeftButtonDown, when called for a cell, flips the bound property
 * through reflection on the row item.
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
    public class NDGCheckboxColumn: DataGridBoundColumn
    {
        #region Properties and fields

        /// <summary>
        /// Optional. While it is null, the cell stays enabled and the mark always uses the cell
        /// Foreground. The same instance is applied both to the fill MultiBinding and to the grid's
        /// IsEnabled.
        /// </summary>
        private BindingBase be;
        public BindingBase EnabledBinding
        {
            get
            {
                return be;
            }
            set
            {
                be = value;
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
            // A cell that already holds a Grid gets it back unchanged, so switching between
            // display and editing reuses the drawn box. Only a cell without a Grid gets a new one
            // built.
            Grid grid = cell?.Content as Grid;
            if (grid == null)
            { 
                grid = new Grid();
                Rectangle bSelectionRectangle1 = new Rectangle();
                {
                    bSelectionRectangle1.Height = 16;
                    bSelectionRectangle1.Width = 16;
                    bSelectionRectangle1.Margin = new Thickness(1);
                    bSelectionRectangle1.StrokeThickness = 2;
                    // Each shape reads IsEnabled of its own grid through
                    // EnabledToOpacityConverter, so it is drawn at half opacity while the grid is
                    // disabled.
                    bSelectionRectangle1.SetBinding(UIElement.OpacityProperty, new Binding() {Source = grid, Path = new PropertyPath("IsEnabled"), Converter=new EnabledToOpacityConverter() });
                    bSelectionRectangle1.Stroke = Belnolia.Client.Controls.Theme.Brushes.ControlLightLight;
                    grid.Children.Add(bSelectionRectangle1);

                    Rectangle bSelectionRectangle2 = new Rectangle();
                    {
                        bSelectionRectangle2.SetBinding(UIElement.OpacityProperty, new Binding() { Source = grid, Path = new PropertyPath("IsEnabled"), Converter = new EnabledToOpacityConverter() });
                        bSelectionRectangle2.Height = 16;
                        bSelectionRectangle2.Width = 16;
                        bSelectionRectangle2.Margin = new Thickness(1);
                        bSelectionRectangle2.StrokeThickness = 1;
                        bSelectionRectangle2.Stroke = Belnolia.Client.Controls.Theme.Brushes.ControlDarkDark;
                        grid.Children.Add(bSelectionRectangle2);
                    }

                    Path bSelectionPath = new Path();
                    {
                        bSelectionPath.SetBinding(UIElement.OpacityProperty, new Binding() { Source = grid, Path = new PropertyPath("IsEnabled"), Converter = new EnabledToOpacityConverter() });
                        bSelectionPath.Height = 10;
                        bSelectionPath.Width = 10.5;
                        bSelectionPath.Stretch = Stretch.Fill;
                        bSelectionPath.Margin = new Thickness(1, 1, 0, 1.5);

                        // The fill is the cell Foreground, or ControlDisabledText when
                        // EnabledBinding yields false. Without EnabledBinding the converter
                        // receives one value and always passes the Foreground through.
                        MultiBinding mb = new MultiBinding();
                        mb.Converter = new EnabledToColorConverter(Belnolia.Client.Controls.Theme.Brushes.ControlDisabledText);
                        mb.Bindings.Add(new Binding() {Source = cell, Path = new PropertyPath("Foreground") });

                        if (EnabledBinding != null)
                            mb.Bindings.Add(EnabledBinding);

                        // Rectangle.FillProperty is the inherited Shape.FillProperty, so it
                        // applies to the Path as well.
                        bSelectionPath.SetBinding(Rectangle.FillProperty, mb);
                        bSelectionPath.Data = Geometry.Parse(@"M102.03442,598.79645 L105.22962,597.78918 L106.78825,600.42358 C106.78825,600.42358 108.51028,595.74304 110.21724,593.60419 C112.00967,591.35822 114.89314,591.42316 114.89314,591.42316 C114.89314,591.42316 112.67844,593.42645 111.93174,594.44464 C110.7449,596.06293 107.15683,604.13837 107.15683,604.13837 z");

                        // m_InternalBinding exists only after OnBindingChanged has run, so the
                        // column's Binding must be set before cells are generated.
                        bSelectionPath.SetBinding(UIElement.VisibilityProperty, m_InternalBinding);
                        if (EnabledBinding != null)
                            grid.SetBinding(UIElement.IsEnabledProperty, EnabledBinding);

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
            // Replaced on every binding change. Cells generated earlier keep the bindings created
            // from the previous MultiBinding.
            m_InternalBinding = new MultiBinding();
            m_InternalBinding.Bindings.Add(Binding);
            m_InternalBinding.Converter = new VisibilityWithCollapseMultiConverter();
        }

        MultiBinding m_InternalBinding = null;

        public void LeftButtonDown(DataGridCell cell, MouseButtonEventArgs e)
        {
            // cell.Content must be the Grid built by GeneratedElement. A click on a hidden or
            // disabled grid is ignored.
            Grid grid = cell.Content as Grid;
            if (!grid.IsVisible || !grid.IsEnabled)
                return;
            foreach (object o in grid.Children)
            {
                if (o is Path)
                {
                    Path path = (Path)o;

                    MultiBindingExpression multiBindingExpression = BindingOperations.GetMultiBindingExpression(path, UIElement.VisibilityProperty);
                    // The first inner expression comes from the column Binding, and its DataItem
                    // is the row item.
                    BindingExpression bindingExpression = multiBindingExpression.BindingExpressions[0] as BindingExpression;

                    // Toggle the bound value; an unset value becomes true
                    Type dataItemType = bindingExpression.DataItem.GetType();
                    // The Binding path is looked up as a single public property name on the item's
                    // type. The value it returns must be a bool or a bool? for the cast to
                    // succeed.
                    PropertyInfo dataItemProperty = dataItemType.GetProperty((Binding as Binding).Path.Path);
                    bool? visibilityProperty = (bool?)dataItemProperty.GetGetMethod().Invoke(bindingExpression.DataItem, null);
                    // Example: true becomes false, false becomes true and null becomes true. The
                    // result is then written back through the property's setter.
                    if (visibilityProperty.HasValue)
                        visibilityProperty = !visibilityProperty.Value;
                    else
                        visibilityProperty = true;
                    dataItemProperty.GetSetMethod().Invoke(bindingExpression.DataItem, new object[] { visibilityProperty });
                }
            }
        }

        #endregion
    }
}
