/*
 * A DataGrid combo-box column that can bind the IsEnabled of its display and editing combo boxes
 * to an extra binding, and opens the drop-down as soon as editing begins with a left-click over
 * the box. Both element generators call the base first and then add EnabledBinding only where the
 * base left IsEnabled unbound. PrepareCellForEdit checks the starting event with two helpers
 * before handing over to the base.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Belnolia.Client.Controls
{
    public class BelnoliaDataGridComboBoxColumn : DataGridComboBoxColumn
    {
        private BindingBase m_EnabledBinding;
        /// <summary>
        /// Applied only while elements are generated, so changing it later leaves existing cells as
        /// they are; when null, IsEnabled stays as the base set it.
        /// </summary>
        public BindingBase EnabledBinding { get => m_EnabledBinding; set => m_EnabledBinding = value; }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            // Reference the generation in the base class
            FrameworkElement element = base.GenerateElement(cell, dataItem);

            // Set a special binding
            // Be sure not to overwrite the binding of the base call
            if (EnabledBinding != null &&
            BindingOperations.GetBinding(element, ComboBox.IsEnabledProperty) == null)
                BindingOperations.SetBinding(element, ComboBox.IsEnabledProperty, EnabledBinding);

            return element;
        }

        /// <summary>
        /// This will also set the enabled binding to the editing element of the ComboBox.
        /// For more clarification please see the GenerateElement code.
        /// </summary>
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            // Same guarded IsEnabled binding as in GenerateElement, applied here to the editing
            // combo box.
            FrameworkElement element = base.GenerateEditingElement(cell, dataItem);
            if (EnabledBinding != null &&
            BindingOperations.GetBinding(element, ComboBox.IsEnabledProperty) == null)
                BindingOperations.SetBinding(element, ComboBox.IsEnabledProperty, EnabledBinding);

            return element;
        }

        protected override Object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            ComboBox cb = editingElement as ComboBox;
            // The button check runs first, so IsMouseOver only ever receives a
            // MouseButtonEventArgs; a key press or right-click starts editing with the drop-down
            // closed.
            if (cb != null && IsMouseLeftButtonDown(editingEventArgs) && IsMouseOver(cb, editingEventArgs)) cb.IsDropDownOpen = true;

            // The base still prepares the cell and supplies the unedited value used on cancel.
            return base.PrepareCellForEdit(editingElement, editingEventArgs);
        }

        private static Boolean IsMouseLeftButtonDown(RoutedEventArgs e)
                {
                    MouseButtonEventArgs args = e as MouseButtonEventArgs;
                    // Only a pressed left button passes; a released button, another button or any
                    // non-mouse event returns false.
                    return (args != null && args.ChangedButton == MouseButton.Left && args.ButtonState == MouseButtonState.Pressed);
                }
        private static Boolean IsMouseOver(ComboBox cbo, RoutedEventArgs e)
        {
            // InputHitTest returns null when the press position, taken relative to the box, lies
            // outside it.
            return (!(cbo.InputHitTest((e as MouseButtonEventArgs).GetPosition(cbo)) == null));
        }
    }
}
