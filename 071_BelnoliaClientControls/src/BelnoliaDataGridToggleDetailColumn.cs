/*
 * Defines a DataGrid column whose cells are ToggleButtons that show or collapse the details of
 * their own row. Each generated button is tracked in a per-column list. Checking a button makes
 * its row's details visible and, when SingleDetail is true, unchecks every other tracked button;
 * their Unchecked handlers then collapse their rows. When ToggleDetailTemplate is set, it replaces
 * the buttons' template.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Globalization;

namespace Belnolia.Client.Controls
{
    public class BelnoliaDataGridToggleDetailColumn : DataGridColumn
    {
        #region Dependency properties

        /// <summary>
        /// Defaults to false, so several rows may show their details at the same time.
        /// </summary>
        public static readonly DependencyProperty SingleDetailProperty = DependencyProperty.Register("SingleDetail", typeof(bool), typeof(BelnoliaDataGridToggleDetailColumn), new PropertyMetadata(false));
        /// <summary>
        /// Gets or sets if only 1 single detail row can be visible at a time
        /// </summary>
        public bool SingleDetail
        {
            get { return (bool)GetValue(SingleDetailProperty); }
            set { SetValue(SingleDetailProperty, value); }
        }

        public static readonly DependencyProperty ToggleDetailTemplateProperty = DependencyProperty.Register("ToggleDetailTemplate", typeof(ControlTemplate), typeof(BelnoliaDataGridToggleDetailColumn));

        public ControlTemplate ToggleDetailTemplate
        {
            get { return (ControlTemplate)GetValue(ToggleDetailTemplateProperty); }
            set { SetValue(ToggleDetailTemplateProperty, value); }
        }

        #endregion

        /// <summary>
        /// Every generated button is kept here so that SingleDetail can uncheck the others; buttons
        /// are added on each generation or load and removed once unloaded.
        /// </summary>
        List<ToggleButton> m_CreatedToggleButtons = new List<ToggleButton>();

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            // Editing mode shows the same kind of button as display mode.
            return this.GenerateElement(cell, dataItem);
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            ToggleButton tbn = new ToggleButton();
            tbn.Name = "DetailsVisibilityToggle";
            if (ToggleDetailTemplate != null) tbn.Template = ToggleDetailTemplate;
            tbn.Checked += tbn_Checked;
            tbn.Unchecked += tbn_Unchecked;

            // The button is added at once and re-added on Loaded if an earlier Unloaded removed
            // it. A button that comes back into view is therefore reached again by SingleDetail.
            m_CreatedToggleButtons.Add(tbn);
            tbn.Loaded += (s, e) => { if (!m_CreatedToggleButtons.Contains(tbn)) m_CreatedToggleButtons.Add(tbn); };
            tbn.Unloaded += (s, e) => m_CreatedToggleButtons.Remove(tbn);

            return tbn;
        }

        void tbn_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception from finding the row or setting its details is swallowed, so
                // unchecking a button that sits in no row does nothing.
                Helpers.FindVisualParent<DataGridRow>(sender as UIElement).DetailsVisibility = Visibility.Collapsed;
            }
            catch
            {

            }
        }

        void tbn_Checked(object sender, RoutedEventArgs e)
        {
            // Example with SingleDetail on: checking row 3's button while row 1's is checked shows
            // row 3's details. It then sets row 1's button to false, which raises its Unchecked
            // event and collapses row 1.
            Helpers.FindVisualParent<DataGridRow>(sender as UIElement).DetailsVisibility = Visibility.Visible;
            if (SingleDetail)
            {
                foreach (ToggleButton tbn in m_CreatedToggleButtons)
                {
                    // Setting a button that is already unchecked to false changes nothing and
                    // raises no Unchecked event.
                    if (tbn != sender)
                    {
                        tbn.IsChecked = false;
                    }
                }
            }
        }

        private class BoolToDetailsVisibilityConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The cast is direct, so a null or non-bool value throws. true gives Visible and
                // false gives Collapsed.
                if ((bool)value)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }




        }

    }
}
