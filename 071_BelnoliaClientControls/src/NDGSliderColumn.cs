/*
 * Shows a single draggable thumb on a 0–100 track in a DataGrid cell and lets the user drag it to
 * change the row's float value. The column binding feeds both the thumb's label and its
 * Canvas.Left, so a value of 30 puts the thumb 30 pixels along the 100-pixel track. LeftButtonDown
 * records the pointer and starting value and captures the mouse; MouseMove writes a rounded and
 * clamped new value to the bound property by reflection; LeftButtonUp releases capture. The three
 * handlers share the drag fields below.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Input;
using ZalriRex;
using System.Windows.Media;
using System.Reflection;

namespace Belnolia.Client.Controls
{
    public class NDGSliderColumn : DataGridBoundColumn
    {
        /// <summary>
        /// Pointer position, relative to the cell's grid, when the thumb was pressed.
        /// </summary>
        private Point m_Start;
        /// <summary>
        /// Value at press time; each move adds the total pointer offset to it instead of
        /// accumulating small steps.
        /// </summary>
        private float m_InitialValue = 0;
        /// <summary>
        /// Cell holding mouse capture; null means no drag is in progress, which makes MouseMove and
        /// LeftButtonUp do nothing.
        /// </summary>
        private DataGridCell m_InitialCell = null;
        private BindingBase bf;
              
        public BindingBase VisibilityBinding
        {
            get { return bf; }
            set { bf = value; }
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
            // An existing grid is reused, keeping its thumb and bindings.
            Grid myGrid = (cell == null)?null:cell.Content as Grid;
            if (myGrid == null)
            {
                myGrid = new Grid();
                myGrid.ClipToBounds = true;
                myGrid.Margin = new Thickness(1);
                Canvas cSlider = new Canvas();
                myGrid.Children.Add(cSlider);
                // The side margins leave room for half of the 30-pixel thumb at 0 or 100, which
                // the clipping grid would otherwise cut off.
                cSlider.Margin = new Thickness(15, 0, 15, 0);
                cSlider.Height = 16;
                cSlider.Width = 100;
                Rectangle line = new Rectangle();
                line.Height = 4;
                line.Width = 100;
                line.Margin = new Thickness(1);
                line.StrokeThickness = 1;
                line.SetBinding(Shape.StrokeProperty, new Binding() { Source = cell, Path = new PropertyPath("Foreground"), Mode = BindingMode.OneWay });
                line.Opacity = 0.5;
                Canvas.SetTop(line, 4);
                cSlider.Children.Add(line);
                Border sliderObject = new Border();
                sliderObject.CornerRadius = new CornerRadius(3);
                sliderObject.Height = 16;
                sliderObject.Width = 30;
                // The -15 margin centres the thumb on its Canvas.Left position.
                sliderObject.Margin = new Thickness(-15, 0, 0, 0);
                sliderObject.BorderThickness = new Thickness(1);
                sliderObject.SetBinding(Border.BorderBrushProperty, new Binding() { Source = cell, Path = new PropertyPath("Foreground"), Mode = BindingMode.OneWay });
                sliderObject.Background = Belnolia.Client.Controls.Theme.Brushes.Control;
                TextBlock theTextBlock = new TextBlock();
                // The label ignores hit testing so clicks reach the Border that LeftButtonDown
                // compares against the grid's Tag.
                theTextBlock.IsHitTestVisible = false;
                theTextBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                theTextBlock.Foreground = Belnolia.Client.Controls.Theme.Brushes.ControlText;
                // No converter is used here: label and position both come straight from the column
                // binding.
                theTextBlock.SetBinding(TextBlock.TextProperty, Binding);
                sliderObject.Child = theTextBlock;
                sliderObject.SetBinding(Canvas.LeftProperty, Binding);
                myGrid.SetBinding(Grid.VisibilityProperty, VisibilityBinding);
                cSlider.Children.Add(sliderObject);
                myGrid.Tag = sliderObject;
            }
            return myGrid;
        }

        protected override void OnBindingChanged(BindingBase oldBinding, BindingBase newBinding )
        {
            base.OnBindingChanged(oldBinding, newBinding);
            // Sorting uses the same property path as the binding.
            this.SortMemberPath = (newBinding as Binding).Path.Path;
        }

        public void LeftButtonDown(DataGridCell cell, MouseButtonEventArgs e)
        {
            Grid myGrid = cell.Content as Grid;
            if (!myGrid.IsVisible) return;

            // Only a press on the thumb itself starts a drag, and a hidden grid ignores presses.
            if (e.OriginalSource == myGrid.Tag)
            {
                m_Start = e.GetPosition(myGrid);
                m_InitialValue = GetCurrentValue(cell);
                m_InitialCell = cell;
                // Capture keeps move and release events coming while the pointer leaves the cell.
                m_InitialCell.CaptureMouse();
            }
        }

        public void LeftButtonUp(DataGridCell cell, MouseButtonEventArgs e)
        {
            if (m_InitialCell != null)
            {
                m_InitialCell.ReleaseMouseCapture();
                m_InitialCell = null;
            }
        }

        public void MouseMove(DataGridCell cell, MouseEventArgs e)
        {
            if (m_InitialCell != null)
            {
                // Uses the cell captured at press time, since the pointer may be over another cell
                // during the drag.
                Grid myGrid = m_InitialCell.Content as Grid;
                Point p = e.GetPosition(myGrid);
                // One pixel equals one unit, because the track is 100 pixels for a 0–100 range.
                double delta = p.X - m_Start.X;

                Border sliderObject = myGrid.Tag as Border;
                BindingExpression bexpr = sliderObject.GetBindingExpression(Canvas.LeftProperty);
                Type type = bexpr.DataItem.GetType();

                // Walks the binding path: segments before the last are read through getters and
                // must be public instance properties declared on the object's own type; the last
                // segment is then set on the object reached.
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
                // Rounds to a whole number, then clamps to 0–100; a start of 37 dragged 12.6
                // pixels gives 49.6, stored as 50, and dragged 80 pixels gives 117, stored as 100.
                var value = (float)Math.Round(m_InitialValue + delta);
                if (value < 0f) value = 0f;
                if (value > 100f) value = 100f;
                pinfo.GetSetMethod().Invoke(item, new object[] { value });
            }
        }

       


        /// <summary>
        /// Reads the bound float with the same path walk, reaching the row through the thumb's
        /// Canvas.Left binding; the cast needs a float property.
        /// </summary>
        private float GetCurrentValue(DataGridCell cell)
        {
            Grid myGrid = cell.Content as Grid;
            Border sliderObject = myGrid.Tag as Border;
            BindingExpression bexpr = sliderObject.GetBindingExpression(Canvas.LeftProperty);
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
