namespace Belnolia.Client.Controls
{
    using System.Runtime;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Extends a DataGrid row with an alert level.
    /// </summary>
    public class BelnoliaDataGridRow : System.Windows.Controls.DataGridRow
    {

        /// <summary>
        /// Gets or sets the alert level on the row. The default value is -1.
        /// </summary>
        public int AlertLevel
        {
            get { return (int)GetValue(AlertLevelProperty); }
            set { SetValue(AlertLevelProperty, value); }
        }
        static object AlertLevel_Coerce(DependencyObject d, object baseValue)
        {
            BelnoliaDataGridRow vmail = d as BelnoliaDataGridRow;
            // While the current level is negative, an incoming 0 stays -1. From -1, setting 0
            // gives -1. From 3, setting 0 gives 0. So 0 sticks only after a non-negative level.
            if (vmail.AlertLevel < 0 && (int)baseValue == 0) return -1;
            return baseValue;
        }

        static void AlertLevel_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// <para>Identifies the <see cref="AlertLevel"/> dependency property.</para>
        /// </summary>
        public static readonly DependencyProperty AlertLevelProperty = DependencyProperty.Register("AlertLevel", typeof(int), typeof(BelnoliaDataGridRow), 
            new PropertyMetadata(-1, AlertLevel_Changed, AlertLevel_Coerce));

 
    }
}
