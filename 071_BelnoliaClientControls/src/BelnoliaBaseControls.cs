using System.Windows;
using System.Windows.Controls;

namespace Belnolia.Client.Controls
{
    /// <summary>
    /// The client's data grid. When IsSelectable is false (a footer grid), no row stays selected.
    /// </summary>
    public class BelnoliaDataGrid : DataGrid
    {
        public bool IsSelectable
        {
            get { return (bool)GetValue(IsSelectableProperty); }
            set { SetValue(IsSelectableProperty, value); }
        }

        public static readonly DependencyProperty IsSelectableProperty =
            DependencyProperty.Register("IsSelectable", typeof(bool), typeof(BelnoliaDataGrid), new PropertyMetadata(true));

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (!IsSelectable && SelectedItems.Count > 0)
                UnselectAll();
        }
    }

    /// <summary>
    /// The client's button, base of BelnoliaSeparatorButton.
    /// </summary>
    public class BelnoliaButton : Button
    {
    }

    /// <summary>
    /// Base of the panels that lay their items out in cells of ItemsWidth x ItemsHeight; an item's
    /// attached Priority decides which items get a cell. The derived panel's arrange pass reports
    /// the height its items need (HeightToShowContent, TopToShowContent) and whether some are left
    /// out (HiddenContent).
    /// </summary>
    public class BelnoliaBasePanel : Panel
    {
        public double ItemsHeight
        {
            get { return (double)GetValue(ItemsHeightProperty); }
            set { SetValue(ItemsHeightProperty, value); }
        }

        public static readonly DependencyProperty ItemsHeightProperty =
            DependencyProperty.Register("ItemsHeight", typeof(double), typeof(BelnoliaBasePanel), new FrameworkPropertyMetadata(100d, FrameworkPropertyMetadataOptions.AffectsArrange));

        public double ItemsWidth
        {
            get { return (double)GetValue(ItemsWidthProperty); }
            set { SetValue(ItemsWidthProperty, value); }
        }

        public static readonly DependencyProperty ItemsWidthProperty =
            DependencyProperty.Register("ItemsWidth", typeof(double), typeof(BelnoliaBasePanel), new FrameworkPropertyMetadata(100d, FrameworkPropertyMetadataOptions.AffectsArrange));

        public static readonly DependencyProperty PriorityProperty =
            DependencyProperty.RegisterAttached("Priority", typeof(int), typeof(BelnoliaBasePanel), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsParentArrange));

        public static int GetPriority(UIElement element) { return (int)element.GetValue(PriorityProperty); }

        public static void SetPriority(UIElement element, int value) { element.SetValue(PriorityProperty, value); }

        public double HeightToShowContent
        {
            get { return (double)GetValue(HeightToShowContentProperty); }
            set { SetValue(HeightToShowContentProperty, value); }
        }

        public static readonly DependencyProperty HeightToShowContentProperty =
            DependencyProperty.Register("HeightToShowContent", typeof(double), typeof(BelnoliaBasePanel), new PropertyMetadata(0d));

        public double TopToShowContent
        {
            get { return (double)GetValue(TopToShowContentProperty); }
            set { SetValue(TopToShowContentProperty, value); }
        }

        public static readonly DependencyProperty TopToShowContentProperty =
            DependencyProperty.Register("TopToShowContent", typeof(double), typeof(BelnoliaBasePanel), new PropertyMetadata(0d));

        public bool HiddenContent
        {
            get { return (bool)GetValue(HiddenContentProperty); }
            set { SetValue(HiddenContentProperty, value); }
        }

        public static readonly DependencyProperty HiddenContentProperty =
            DependencyProperty.Register("HiddenContent", typeof(bool), typeof(BelnoliaBasePanel), new PropertyMetadata(false));
    }

    /// <summary>
    /// The cover-flow panel's attached state of an item, which BelnoliaCoverFlowPanelDefaultTemplateSelector
    /// turns into a template.
    /// </summary>
    public class BelnoliaCoverFlowPanel : BelnoliaBasePanel
    {
        public enum CoverFlowState
        {
            NotCovered,
            CoveredOnTop,
            CoveredOnBottom,
            FullView
        }

        public static readonly DependencyProperty CoveredProperty =
            DependencyProperty.RegisterAttached("Covered", typeof(CoverFlowState), typeof(BelnoliaCoverFlowPanel), new FrameworkPropertyMetadata(CoverFlowState.NotCovered));

        public static CoverFlowState GetCovered(UIElement element) { return (CoverFlowState)element.GetValue(CoveredProperty); }

        public static void SetCovered(UIElement element, CoverFlowState value) { element.SetValue(CoveredProperty, value); }
    }
}
