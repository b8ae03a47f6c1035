/*
 * Defines a DataGrid column that shows every cell as a fixed four-asterisk text and edits it in a
 * PasswordBox. A static constructor makes lazily built, sealed styles the default ElementStyle and
 * EditingElementStyle of this column type. Each generated element is styled through ApplyStyle and
 * PickStyle. Every editing PasswordBox forwards its PasswordChanged event to the handler stored in
 * the PasswordChanged property, and PrepareCellForEdit moves focus into the box when editing
 * starts.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace Belnolia.Client.Controls
{
    /// <summary>
    /// A column that displays a masked value and edits it with a password box
    /// </summary>
    public class BelnoliaDataGridPasswordColumn : DataGridBoundColumn
    {
        /// <summary>
        /// Each is built once, on first access of the matching static property, and shared by every
        /// instance of the column.
        /// </summary>
        private static Style _defaultElementStyle;
        private static Style _defaultEditingElementStyle;

        /// <summary>
        /// Runs before any instance exists. The getters it calls build the styles, so these become
        /// the defaults for ElementStyle and EditingElementStyle on this column type only.
        /// </summary>
        static BelnoliaDataGridPasswordColumn()
        {
            DataGridBoundColumn.ElementStyleProperty.OverrideMetadata(
                typeof(BelnoliaDataGridPasswordColumn),
                new FrameworkPropertyMetadata(DefaultElementStyle));

            DataGridBoundColumn.EditingElementStyleProperty.OverrideMetadata(
                typeof(BelnoliaDataGridPasswordColumn),
                new FrameworkPropertyMetadata(DefaultEditingElementStyle));
        }
        public static Style DefaultElementStyle
        {
            get
            {
                // The display TextBlock is neither hit-testable nor focusable, so clicks and
                // keyboard focus reach the cell instead. Sealing makes the shared style immutable,
                // which it must be to serve as a metadata default.
                if (_defaultElementStyle == null)
                {
                    var textBlockStyle = new Style(typeof(TextBlock));

                    textBlockStyle.Setters.Add(new Setter(TextBlock.IsHitTestVisibleProperty, false));
                    textBlockStyle.Setters.Add(new Setter(TextBlock.FocusableProperty, false));

                    textBlockStyle.Seal();
                    _defaultElementStyle = textBlockStyle;
                }
                return _defaultElementStyle;
            }
        }
        public static Style DefaultEditingElementStyle
        {
            get
            {
                if (_defaultEditingElementStyle == null)
                {
                    // An empty PasswordBox style, sealed for the same reason as the display style.
                    var passwordBoxStyle = new Style(typeof(PasswordBox));
                    passwordBoxStyle.Seal();
                    _defaultEditingElementStyle = passwordBoxStyle;
                }
                return _defaultEditingElementStyle;
            }
        }

        private RoutedEventHandler bc;

        /// <summary>
        /// Handler called by every PasswordBox this column generates. While it is null, password
        /// changes are not passed on.
        /// </summary>
        public RoutedEventHandler PasswordChanged
        {
            get { return bc; }
            set { bc = value; }
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            PasswordBox Box = new PasswordBox();
            // Takes the editing style, or the display style when EditingElementStyle is null and
            // ElementStyle is set.
            this.ApplyStyle(true, true, Box);
            Box.PasswordChanged += cb_PasswordChanged;
            return Box;
        }

        void cb_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (PasswordChanged != null)
                PasswordChanged(sender, e);
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            TextBlock tx = new TextBlock();
            ApplyStyle(false, true, tx);
            // The mask is constant; it does not depend on the bound value or its length.
            tx.Text = "****";
            return tx;
        }

        internal void ApplyStyle(bool isEditing, bool defaultToElementStyle, FrameworkElement element)
        {
            // When PickStyle returns null, the element keeps whatever style it already has.
            Style style = this.PickStyle(isEditing, defaultToElementStyle);
            if (style != null)
            {
                element.Style = style;
            }
        } 

        private Style PickStyle(bool isEditing, bool defaultToElementStyle)
        {
            // Example: while editing, with EditingElementStyle null and ElementStyle set,
            // ElementStyle is returned. When not editing, ElementStyle is returned as is, even if
            // it is null.
            Style style = isEditing ? this.EditingElementStyle : this.ElementStyle;
            if (((isEditing && defaultToElementStyle) && (style == null)) && this.ElementStyle != null)
            {
                style = this.ElementStyle;
            }
            return style;
        }

        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            // Moves focus to the first focusable element inside the editing element, the
            // PasswordBox itself, so typing goes straight into it.
            editingElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            return base.PrepareCellForEdit(editingElement, editingEventArgs);            
        }

    }
}
