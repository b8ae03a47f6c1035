/*
 * A DataGrid column that shows a bound number as a Slider, inert in display mode and draggable in
 * edit mode. The static constructor makes two lazily built, sealed styles the defaults for this
 * column type. Both element generators go through GenerateSlider, which reuses the cell's existing
 * slider or builds one from the column settings, then reapplies style and bindings. When editing
 * starts, PrepareCellForEdit focuses the slider, passes the starting mouse press on to its thumb
 * and returns the old value. CommitCellEdit pushes the value to the source and reports validation,
 * and CancelCellEdit reloads the value from the source.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace Belnolia.Client.Controls
{
    public class BelnoliaDataGridSliderColumn : DataGridBoundColumn
    {
        #region Constructors

        static BelnoliaDataGridSliderColumn()
        {
            // Overriding the metadata makes these styles the defaults for every column of this
            // type, so display sliders ignore mouse and focus unless a column sets its own
            // ElementStyle.
            ElementStyleProperty.OverrideMetadata(typeof(BelnoliaDataGridSliderColumn), new FrameworkPropertyMetadata(DefaultElementStyle));
            EditingElementStyleProperty.OverrideMetadata(typeof(BelnoliaDataGridSliderColumn), new FrameworkPropertyMetadata(DefaultEditingElementStyle));
        }

        #endregion

        #region Static Style Properties

        private static Style _defaultElementStyle;
        /// <summary>
        /// Built on first read and then shared by all columns; sealing makes the instance
        /// immutable, which lets it be shared.
        /// </summary>
        public static Style DefaultElementStyle
        {
            get
            {
                if (_defaultElementStyle == null)
                {
                    Style style = new Style(typeof(Slider));
                    // With hit testing off, a click passes through the display slider to the cell
                    // underneath, so the grid can start editing instead of the slider moving.
                    style.Setters.Add(new Setter(UIElement.IsHitTestVisibleProperty, false));
                    style.Setters.Add(new Setter(UIElement.FocusableProperty, false));
                    style.Seal();
                    _defaultElementStyle = style;
                }
                return _defaultElementStyle;
            }
        }

        private static Style _defaultEditingElementStyle;
        public static Style DefaultEditingElementStyle
        {
            get
            {
                if (_defaultEditingElementStyle == null)
                {
                    // Carries no setters, so the editing slider takes input and focus normally.
                    Style style = new Style(typeof(Slider));
                    style.Seal();
                    _defaultEditingElementStyle = style;
                }
                return _defaultEditingElementStyle;
            }
        }

        #endregion


        #region Public Properties

        private BindingBase m_EnabledBinding;
        /// <summary>
        /// These plain properties are read only when GenerateSlider creates a new slider, so later
        /// changes do not reach existing sliders.
        /// </summary>
        public BindingBase EnabledBinding { get => m_EnabledBinding; set => m_EnabledBinding = value; }
        
        private double m_Minimum;
        /// <summary>
        /// Minimum, Maximum and SliderWidth default to 0, which gives a zero range and a zero width
        /// unless they are set.
        /// </summary>
        public double Minimum { get => m_Minimum; set => m_Minimum = value; }
        
        private double m_Maximum;
        public double Maximum { get => m_Maximum; set => m_Maximum = value; }
        
        private double m_SliderWidth;
        public double SliderWidth { get => m_SliderWidth; set => m_SliderWidth = value; }
        
        private AutoToolTipPlacement m_AutoToolTipPlacement;
        public AutoToolTipPlacement AutoToolTipPlacement { get => m_AutoToolTipPlacement; set => m_AutoToolTipPlacement = value; }

        #endregion

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            return GenerateSlider(false, cell);
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
			return GenerateSlider(true, cell);
		}

		private Slider GenerateSlider(bool isEditing, DataGridCell cell)
		{
            // The cell may already hold the slider built for the other mode; reusing it keeps one
            // control per cell and only swaps style and bindings. A null cell always produces a
            // new slider.
            Slider slider = cell?.Content as Slider;
            if (slider == null)
            {

                slider = new Slider();
                slider.AutoToolTipPlacement = this.AutoToolTipPlacement;
                slider.Width = this.SliderWidth;
                slider.Minimum = this.Minimum;
                slider.Maximum = this.Maximum;

                // Snapping with a frequency of 1 keeps values on whole steps from Minimum; for
                // example, with Minimum 0 a drag to 3.6 ends at 4.
                slider.IsSnapToTickEnabled = true;
                slider.TickFrequency = 1;
				
			}

            // The true flag lets editing fall back to ElementStyle when EditingElementStyle is
            // null.
            ApplyStyle(isEditing, true, slider);
            // The bindings are applied again on every call, so a reused slider binds afresh; a
            // null binding clears any binding left over from earlier.
            ApplyBinding(this.Binding, slider, Slider.ValueProperty);
            ApplyBinding(this.EnabledBinding, slider, Slider.IsEnabledProperty);

            return slider;
		}

        internal void ApplyStyle(bool isEditing, bool defaultToElementStyle, FrameworkElement element)
        {
            Style style = PickStyle(isEditing, defaultToElementStyle);
            if (style != null)
            {
                element.Style = style;
            }
        }

        private Style PickStyle(bool isEditing, bool defaultToElementStyle)
        {
            // For example, editing with EditingElementStyle null and the fallback flag set gives
            // ElementStyle. Display mode always uses ElementStyle, and if that is null, ApplyStyle
            // leaves the element's style untouched.
            Style style = (isEditing) ? this.EditingElementStyle : this.ElementStyle;
            if (isEditing && defaultToElementStyle && style == null)
            {
                style = this.ElementStyle;
            }
            return style;
        }

        internal void ApplyBinding(BindingBase binding, DependencyObject target, DependencyProperty property)
        {
            if (binding != null)
            {
                BindingOperations.SetBinding(target, property, binding);
            }
            else
            {
                BindingOperations.ClearBinding(target, property);
            }
        }

        protected override Object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            Slider slider = editingElement as Slider;
            if (slider != null)
            {
                // Focus comes first, so arrow keys move the slider right away.
                slider.Focus();
                // The value is captured before the press reaches the thumb, which could move it.
                // It is returned as the unedited value that is later handed to CancelCellEdit.
                Double origin = slider.Value;
                if (IsMouseLeftButtonDown(editingEventArgs))
                {
                    if (IsMouseOver(slider, editingEventArgs))
                    {
                        // ApplyTemplate builds the template parts of a slider that may just have
                        // been created and not yet laid out, so that FindName can find the track
                        // and its thumb.
                        slider.ApplyTemplate();
                        Thumb thumb = ((slider.Template.FindName("PART_Track", slider) as Track).Thumb as Thumb);
                        MouseButtonEventArgs args = editingEventArgs as MouseButtonEventArgs;
                        // Raising the starting mouse-button event on the thumb lets it handle the
                        // same press that began editing, with no second click.
                        thumb.RaiseEvent(args as RoutedEventArgs);
                    }
                }

                return origin;
            }
            else
            {
                // Any element that is not a slider yields 0 as the unedited value.
                return 0;
            }
        }

        protected override bool CommitCellEdit(FrameworkElement editingElement)
        {
            Slider slider = editingElement as Slider;
            if (slider != null)
            {
                UpdateSource(slider, Slider.ValueProperty);
                // Returning false while a validation error exists rejects the commit, and the cell
                // stays in edit mode.
                return (!Validation.GetHasError(slider));
            }
            else
            {
                return true;
            }
        }

        protected override void CancelCellEdit(FrameworkElement editingElement, Object uneditedValue)
        {
            Slider slider = editingElement as Slider;
            if (slider != null)
            {
                // Reloading from the source drops the slider's uncommitted position and shows the
                // stored value again.
                UpdateTarget(slider, Slider.ValueProperty);
            }
        }

        // static helper method
        internal static void UpdateSource(FrameworkElement element, DependencyProperty dp)
        {
            // A null element or an unbound property gives null here, and then neither helper does
            // anything.
            BindingExpression b = GetBindingExpression(element, dp);
            if (b != null)
            {
                b.UpdateSource();
            }
        }

        internal static void UpdateTarget(FrameworkElement element, DependencyProperty dp)
        {
            BindingExpression b = GetBindingExpression(element, dp);
            if (b != null)
            {
                b.UpdateTarget();
            }
        }

        internal static BindingExpression GetBindingExpression(FrameworkElement element, DependencyProperty dp)
        {

            if (element != null)
            {
                return element.GetBindingExpression(dp);
            }
            return null;
        }

        private static Boolean IsMouseLeftButtonDown(RoutedEventArgs e)
        {
            MouseButtonEventArgs args = e as MouseButtonEventArgs;
            return (args != null && args.ChangedButton == MouseButton.Left && args.ButtonState == MouseButtonState.Pressed);
        }

        private static Boolean IsMouseOver(Slider slider, RoutedEventArgs e)
        {
            // Like its combo-box counterpart, this casts without checking and relies on the caller
            // having already checked for a mouse-button event.
            return (!(slider.InputHitTest((e as MouseButtonEventArgs).GetPosition(slider)) == null));
        }

        private static Boolean IsSpaceKeyDown(RoutedEventArgs e)
        {
            KeyEventArgs args = e as KeyEventArgs;
            // Passes only while Space is held down; the Down flag is tested by mask, so other
            // state bits such as Toggled do not matter.
            return (args != null && (args.KeyStates & KeyStates.Down) == KeyStates.Down && args.Key == Key.Space);
        }
    }
}
