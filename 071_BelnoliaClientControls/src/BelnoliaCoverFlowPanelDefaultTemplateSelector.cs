/*
 * Picks one of four caller-set templates for an item from the cover-flow state attached to its
 * container, so each item's look follows its place in the cover flow. An unmatched state, or any
 * exception while reading it, falls back to the base selector.
 */
using System.Windows;
using System.Windows.Controls;

namespace Belnolia.Client.Controls
{
    public class BelnoliaCoverFlowPanelDefaultTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NotCovered { get; set; }
        public DataTemplate CoveredOnTop { get; set; }
        public DataTemplate CoveredOnBottom { get; set; }
        public DataTemplate FullView { get; set; }


        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {

            try
            {
                // The container is cast with as, so a container that is not a UIElement reaches
                // the state lookup as null.
                switch (BelnoliaCoverFlowPanel.GetCovered(container as UIElement))
                {
                    case BelnoliaCoverFlowPanel.CoverFlowState.FullView:
                        return FullView;
                    case BelnoliaCoverFlowPanel.CoverFlowState.NotCovered:
                        return NotCovered;
                    case BelnoliaCoverFlowPanel.CoverFlowState.CoveredOnBottom:
                        return CoveredOnBottom;
                    case BelnoliaCoverFlowPanel.CoverFlowState.CoveredOnTop:
                        return CoveredOnTop;
                }
            }
            catch
            {
            }

            return base.SelectTemplate(item, container);
        }
    }
}
