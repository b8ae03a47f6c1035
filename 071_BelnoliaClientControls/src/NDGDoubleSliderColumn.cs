/*
 * Renders a DataGrid column whose cells show a two-thumb range slider over a 0–100 track and lets
 * the user drag either thumb to change the row's DoubleRange. OnBindingChanged wraps the column
 * binding in two MultiBindings whose converter picks out the range start or end. GeneratedElement
 * uses each one for a thumb's label and for its Canvas.Left, so a value of 40 puts a thumb 40
 * pixels along the 100-pixel track. The public LeftButtonDown, MouseMove and LeftButtonUp handlers
 * share the drag fields below, and MouseMove only acts after LeftButtonDown has started a drag.
 * New values are written to the bound property by reflection rather than through the bindings.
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
using System.Globalization;

namespace Belnolia.Client.Controls
{
    public class NDGDoubleSliderColumn : DataGridBoundColumn
    {
        /// <summary>
        /// Pointer position, relative to the cell's grid, at the moment a thumb was pressed;
        /// MouseMove measures the drag from here.
        /// </summary>
        private Point m_Start;
        /// <summary>
        /// Range read when the drag started; each move recomputes from this plus the total offset,
        /// so the result does not drift across many move events.
        /// </summary>
        private DoubleRange m_InitialValue;
        /// <summary>
        /// Cell holding mouse capture during a drag; null means no drag is in progress, which makes
        /// MouseMove and LeftButtonUp do nothing.
        /// </summary>
        private DataGridCell m_InitialCell = null;
        private BindingBase bg;
        /// <summary>
        /// Both are null until OnBindingChanged runs, and GeneratedElement binds thumbs and labels
        /// to them.
        /// </summary>
        private MultiBinding m_InternalBindingMin = null;
        private MultiBinding m_InternalBindingMax = null;
        /// <summary>
        /// Index into the Border array stored in the grid's Tag: 0 is the start thumb, 1 the end
        /// thumb, and -1 until a thumb is first pressed.
        /// </summary>
        private int m_SelectedThumb = -1;

        /// <summary>
        /// Picks one end of a DoubleRange for display: integer text when the target is a string (a
        /// TextBlock label), a double otherwise (Canvas.Left). Only the first value of the
        /// multi-binding is read.
        /// </summary>
        public class DoubleRangeMultiConverter : IMultiValueConverter
        {
            public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                var param = parameter as string;

                if (targetType == typeof(string))
                {
                    // With no value yet the thumbs fall back to the full range, 0 and 100.
                    if (values[0] == DependencyProperty.UnsetValue)
                    {
                        if (param == "start") return "0";
                        else return "100";
                    }
                    else
                    {
                        // Casting to int truncates, so a start of 42.7 shows as "42" while the
                        // thumb itself sits at 42.7; any parameter other than "start" yields the
                        // end.
                        if (param == "start") return ((int)(values[0] as DoubleRange).Start).ToString();
                        else return ((int)(values[0] as DoubleRange).End).ToString();
                    }
                }
                else
                {
                    if (values[0] == DependencyProperty.UnsetValue)
                    {
                        if (param == "start") return 0d;
                        else return 100d;
                    }
                    else
                    {
                        if (param == "start") return (values[0] as DoubleRange).Start;
                        else return (values[0] as DoubleRange).End;
                    }
                }
           }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
            {
                // Conversion runs one way only; MouseMove writes new ranges with the property
                // setter instead.
                throw new NotSupportedException();
            }
        }

        public BindingBase VisibilityBinding
        {
            get { return bg; }
            set { bg = value; }
        }
        

        /// <summary>
        /// Editing and display modes share the same element, so the slider looks and behaves the
        /// same whether or not the cell is being edited.
        /// </summary>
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
            // A grid already in the cell is reused as it is, keeping its thumbs and bindings
            // instead of rebuilding them.
            Grid myGrid = (cell == null) ? null : (cell.Content as Grid);
            if (myGrid == null)
            {
                myGrid = new Grid();
                myGrid.ClipToBounds = true;
                myGrid.Margin = new Thickness(1);
                Canvas cSlider = new Canvas();
                myGrid.Children.Add(cSlider);
                // The 15-pixel side margins leave room for the half of a 30-pixel thumb that
                // overhangs the track at 0 or 100, which the clipping grid would otherwise cut
                // off.
                cSlider.Margin = new Thickness(15, 0, 15, 0);
                cSlider.Height = 16;
                cSlider.Width = 100;
                Rectangle line = new Rectangle();
                line.Height = 4;
                line.Width = 100;
                line.Margin = new Thickness(1);
                line.StrokeThickness = 1;
                // Track and thumb outlines follow the cell's Foreground.
                line.SetBinding(Shape.StrokeProperty, new Binding() { Source = cell, Path = new PropertyPath("Foreground"), Mode = BindingMode.OneWay });
                line.Opacity = 0.5;
                Canvas.SetTop(line, 4);
                cSlider.Children.Add(line);
                Border startObject = new Border();
                startObject.CornerRadius = new CornerRadius(3);
                startObject.Height = 16;
                startObject.Width = 30;
                // The -15 left margin centres the 30-pixel thumb on its Canvas.Left position
                // instead of starting it there.
                startObject.Margin = new Thickness(-15, 0, 0, 0);
                startObject.BorderThickness = new Thickness(1);
                startObject.SetBinding(Border.BorderBrushProperty, new Binding() { Source = cell, Path = new PropertyPath("Foreground"), Mode = BindingMode.OneWay });
                startObject.Background = Belnolia.Client.Controls.Theme.Brushes.Control;
                TextBlock startTextBlock = new TextBlock();
                // The label ignores hit testing so a click on the text reaches the Border, which
                // is what LeftButtonDown compares the event source against.
                startTextBlock.IsHitTestVisible = false;
                startTextBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                startTextBlock.Foreground = Belnolia.Client.Controls.Theme.Brushes.ControlText;
                startTextBlock.SetBinding(TextBlock.TextProperty, m_InternalBindingMin);
                startObject.Child = startTextBlock;
                Border endObject = new Border();
                endObject.CornerRadius = new CornerRadius(3);
                endObject.Height = 16;
                endObject.Width = 30;
                endObject.Margin = new Thickness(-15, 0, 0, 0);
                endObject.BorderThickness = new Thickness(1);
                endObject.SetBinding(Border.BorderBrushProperty, new Binding() { Source = cell, Path = new PropertyPath("Foreground"), Mode = BindingMode.OneWay });
                endObject.Background = Belnolia.Client.Controls.Theme.Brushes.Control;
                TextBlock endTextBlock = new TextBlock();
                endTextBlock.IsHitTestVisible = false;
                endTextBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                endTextBlock.Foreground = Belnolia.Client.Controls.Theme.Brushes.ControlText;
                endTextBlock.SetBinding(TextBlock.TextProperty, m_InternalBindingMax);
                endObject.Child = endTextBlock;
                startObject.SetBinding(Canvas.LeftProperty, m_InternalBindingMin);
                endObject.SetBinding(Canvas.LeftProperty, m_InternalBindingMax);
                // When VisibilityBinding hides the grid, LeftButtonDown ignores presses on it.
                myGrid.SetBinding(Grid.VisibilityProperty, VisibilityBinding);
                cSlider.Children.Add(startObject);
                cSlider.Children.Add(endObject);
                // The handlers find the thumbs here by index, matching m_SelectedThumb.
                myGrid.Tag = new Border[] { startObject, endObject };
            }
            return myGrid;
        }

        protected override void OnBindingChanged(BindingBase oldBinding, BindingBase newBinding)
        {
            base.OnBindingChanged(oldBinding, newBinding);
            // Sorting uses the same property path; the new binding is cast to Binding to read it.
            this.SortMemberPath = (newBinding as Binding).Path.Path;
            // Both MultiBindings wrap the same column binding and differ only in the converter
            // parameter.
            m_InternalBindingMin = new MultiBinding();
            m_InternalBindingMin.Bindings.Add(this.Binding);
            m_InternalBindingMin.Converter = new DoubleRangeMultiConverter();
            m_InternalBindingMin.ConverterParameter = "start";
            m_InternalBindingMax = new MultiBinding();
            m_InternalBindingMax.Bindings.Add(this.Binding);
            m_InternalBindingMax.Converter = new DoubleRangeMultiConverter();
            m_InternalBindingMax.ConverterParameter = "end";
        }

        /// <summary>
        /// Starts a drag when the press lands on a thumb: raises that thumb above the other,
        /// records the pointer and the current range, and captures the mouse so moves outside the
        /// cell still arrive.
        /// </summary>
        public void LeftButtonDown(DataGridCell cell, MouseButtonEventArgs e)
        {
            Grid myGrid = cell.Content as Grid;
            if (!myGrid.IsVisible) return;

            Border[] sliderObjects = myGrid.Tag as Border[];

            if (e.OriginalSource == sliderObjects[0])
            {
                // Putting the pressed thumb on top matters when the two overlap, for example at
                // 50–50, because the one drawn on top is the one the next press hits.
                Panel.SetZIndex(sliderObjects[0], 2);
                Panel.SetZIndex(sliderObjects[1], 1);
                m_SelectedThumb = 0;
                m_Start = e.GetPosition(myGrid);
                m_InitialValue = GetCurrentValue(cell);
                m_InitialCell = cell;
                m_InitialCell.CaptureMouse();
            }

            if (e.OriginalSource == sliderObjects[1])
            {
                Panel.SetZIndex(sliderObjects[0], 1);
                Panel.SetZIndex(sliderObjects[1], 2);
                m_SelectedThumb = 1;
                m_Start = e.GetPosition(myGrid);
                m_InitialValue = GetCurrentValue(cell);
                m_InitialCell = cell;
                m_InitialCell.CaptureMouse();
            }
        }

        /// <summary>
        /// Ends the drag; the value was already written during MouseMove, so nothing is committed
        /// here.
        /// </summary>
        public void LeftButtonUp(DataGridCell cell, MouseButtonEventArgs e)
        {
            if (m_InitialCell != null)
            {
                m_InitialCell.ReleaseMouseCapture();
                m_InitialCell = null;
            }
        }

        /// <summary>
        /// Works from the cell captured at press time rather than the cell argument, since the
        /// pointer may be over another cell while dragging.
        /// </summary>
        public void MouseMove(DataGridCell cell, MouseEventArgs e)
        {
            if (m_InitialCell != null)
            {
                Grid myGrid = m_InitialCell.Content as Grid;
                Point p = e.GetPosition(myGrid);
                // One pixel equals one unit because the track is 100 pixels wide for a 0–100
                // range.
                double delta = p.X - m_Start.X;


                Border sliderObject = (myGrid.Tag as Border[])[m_SelectedThumb];
                // The thumb's multi-binding exposes the inner BindingExpression, whose DataItem is
                // the row object.
                MultiBindingExpression theExpression = BindingOperations.GetMultiBindingExpression(sliderObject, Canvas.LeftProperty);
                BindingExpression bexpr = theExpression.BindingExpressions[0] as BindingExpression;


                Type type = bexpr.DataItem.GetType();

                // Walks the binding path: every segment but the last is read through its getter,
                // so for "Settings.Range" the row's Settings object is fetched and Range is then
                // set on it. Intermediate segments must be public instance properties declared on
                // the object's own type, because of DeclaredOnly.
                string[] pathResult = (this.Binding as Binding).Path.Path.Split(new char[] { '.' });
                object item = bexpr.DataItem;
                PropertyInfo pinfo = null;
                for (int i = 0; i < pathResult.Length - 1; i++)
                {
                    pinfo = type.GetProperty(pathResult[i], BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.GetProperty);
                    item = pinfo.GetGetMethod().Invoke(item, null);
                    type = item.GetType();
                }
                // The last segment uses the default lookup, which also finds inherited public
                // properties.
                pinfo = type.GetProperty(pathResult[pathResult.Length - 1]);
                var current = new DoubleRange(m_InitialValue);
                if (m_SelectedThumb == 0)
                {
                    // The start stays between 0 and the current end; for a range of 20–60 dragged
                    // +50 it becomes 70 and is clamped to 60.
                    current.Start = current.Start + delta;
                    if (current.Start < 0) current.Start = 0;
                    if (current.Start > current.End) current.Start = current.End;
                }
                else
                {
                    // The end stays between the current start and 100; for 20–60 dragged -50 it
                    // becomes 10 and is clamped to 20.
                    current.End = current.End + delta;
                    if (current.End > 100) current.End = 100;
                    if (current.End < current.Start) current.End = current.Start;
                }

                // Written through the setter because the multi-binding's ConvertBack throws, so
                // the binding cannot carry the new range back.
                pinfo.GetSetMethod().Invoke(item, new object[] { current });
            }
        }

        /// <summary>
        /// Reads the row's DoubleRange with the same path walk as MouseMove; the start thumb is
        /// used only to reach the row object, which both thumbs share.
        /// </summary>
        private DoubleRange GetCurrentValue(DataGridCell cell)
        {
            Grid myGrid = cell.Content as Grid;
            Border[] sliderObjects = myGrid.Tag as Border[];
            Border sliderObject = sliderObjects[0];
            MultiBindingExpression theExpression = BindingOperations.GetMultiBindingExpression(sliderObject, Canvas.LeftProperty);
            BindingExpression bexpr = theExpression.BindingExpressions[0] as BindingExpression;
            var type = bexpr.DataItem.GetType();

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
            return (DoubleRange)pinfo.GetGetMethod().Invoke(item, null);
        }
    }
}
