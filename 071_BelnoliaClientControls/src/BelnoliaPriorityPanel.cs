/*
 * Lays out children in a grid of ItemsWidth by ItemsHeight cells and gives cells to the
 * highest-Priority children first when not all fit. Arrange ranks visible children by priority to
 * choose which get a cell, then places those in their original child order, row by row, and
 * shrinks the rest to nothing. It also reports the height needed to show everything and whether
 * anything was left out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Belnolia.Client.Controls
{
    public class BelnoliaPriorityPanel : BelnoliaBasePanel
    {
        static BelnoliaPriorityPanel()
        {
            // This OverrideMetadata call tells the system that this element wants to provide
            // a style that is different than its base class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BelnoliaPriorityPanel), new FrameworkPropertyMetadata(typeof(BelnoliaPriorityPanel)));
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            
            // Integer division drops partial cells, so a 250-wide panel with 100-wide items gives
            // 2 columns.
            int numberOfRow = (int)(finalSize.Height / this.ItemsHeight);
            int numberOfCol = (int)(finalSize.Width / this.ItemsWidth);
            int nbItems = numberOfRow * numberOfCol;

            int row = 0;
            int col = 0;
            int nbDisabled = 0;
            
            // A child counts as hidden when it is collapsed itself or is a StackPanel whose only
            // child is collapsed, and the later loops repeat this test.
            foreach (UIElement child in this.Children)
            {
                if (child.Visibility == Visibility.Collapsed)
                    nbDisabled++;
                else if (child is StackPanel && ((StackPanel)child).Children.Count == 1 && ((StackPanel)child).Children[0].Visibility == Visibility.Collapsed)
                    nbDisabled++;
            }

            if (numberOfCol>0)
            {
                // For example, 7 visible children in 3 columns at ItemsHeight 50 give ceil(7/3) *
                // 50 = 150.
                this.HeightToShowContent = (Math.Ceiling((double)(this.Children.Count - nbDisabled) / (double)numberOfCol)) * this.ItemsHeight;
                this.TopToShowContent = -this.HeightToShowContent;
            }

            Boolean bAllContentNotVisible = false;
            Dictionary<UIElement, bool> shows = new Dictionary<UIElement, bool>();

            // The first nbItems visible children in descending Priority win a cell, and ties keep
            // their child order.
            foreach (UIElement child in this.Children.Cast<UIElement>().OrderByDescending(elm => (int)elm.GetValue(BelnoliaBasePanel.PriorityProperty)))
            {
                if (child.Visibility == Visibility.Collapsed || (child is StackPanel && ((StackPanel)child).Children.Count == 1 && ((StackPanel)child).Children[0].Visibility == Visibility.Collapsed))
                    continue;

                if (nbItems > 0)
                {
                    nbItems--;
                    shows.Add(child, true);
                }
                else
                {
                    shows.Add(child, false);
                    bAllContentNotVisible = true;
                }
            }

            col = 0;
            foreach (UIElement child in this.Children)
            {
                // Hidden children were never added to shows, so the hidden test must short-circuit
                // before the dictionary lookup.
                if (!(child.Visibility == Visibility.Collapsed || (child is StackPanel && ((StackPanel)child).Children.Count == 1 && ((StackPanel)child).Children[0].Visibility == Visibility.Collapsed)) && shows[child])
                {
                    if (col >= numberOfCol)
                    {
                        row++;
                        col = 0;
                    }

                    child.Arrange(new Rect(new Point(col * this.ItemsWidth, row * this.ItemsHeight), new Size(this.ItemsWidth, this.ItemsHeight)));
                    col++;
                }
                else
                {  
                    // Children without a cell get an empty rect so they take no space.
                    child.Arrange(new Rect(0, 0, 0, 0));
                }
            }

            // True when at least one visible child found no free cell.
            this.HiddenContent = bAllContentNotVisible;
            return finalSize;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in this.Children)
                child.Measure(new Size(this.ItemsWidth, this.ItemsHeight));

            int count = this.Children.Cast<UIElement>().Count(child => child.Visibility != Visibility.Collapsed);
            // With unbounded width all items fit on one row, and with unbounded height the row
            // count comes from the columns that fit.
            double width = double.IsInfinity(availableSize.Width) ? count * this.ItemsWidth : availableSize.Width;
            int cols = (int)(width / this.ItemsWidth);
            double height = double.IsInfinity(availableSize.Height) ? (cols > 0 ? Math.Ceiling((double)count / cols) * this.ItemsHeight : 0) : availableSize.Height;
            return new Size(width, height);
        }

       

       
    }
}
