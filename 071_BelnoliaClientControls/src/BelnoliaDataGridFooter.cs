using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using System.Windows;

namespace Belnolia.Client.Controls
{
    /// <summary>
    /// Footer grid shown under a main grid; rows here cannot be selected, and its top border is
    /// removed so it joins the grid above without a doubled line.
    /// </summary>
    public class BelnoliaDataGridFooter: BelnoliaDataGrid
    {
        #region Dependency properties
        
        /// <summary>
        /// Gets and sets the BelnoliaDataGrid that is linked to this footer
        /// </summary>
        public BelnoliaDataGrid RelatedGrid
        {
            get { return (BelnoliaDataGrid)GetValue(RelatedGridProperty); }
            set { SetValue(RelatedGridProperty, value); }
        }

        // Using a DependencyProperty as the backing store for RelatedGrid.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty RelatedGridProperty =
            DependencyProperty.Register("RelatedGrid", typeof(BelnoliaDataGrid), typeof(BelnoliaDataGridFooter));


        #endregion
        /// <summary>
        /// Runs after base initialization so the border values read here already hold any style or
        /// markup settings.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            this.IsSelectable = false;

            // Keep every border except the top one
            this.BorderThickness = new Thickness(BorderThickness.Left, 0, BorderThickness.Right, BorderThickness.Bottom);
        }
    }

}
