using System.Windows;
using System.Windows.Media;

namespace Belnolia.Client.Controls
{
    /// <summary>
    /// Walks up the visual tree (FindVisualParent) or the chain of templated parents
    /// (FindTemplatedParent) to the first element of a type; null when there is none.
    /// </summary>
    public static class Helpers
    {
        public static T FindVisualParent<T>(DependencyObject element) where T : DependencyObject
        {
            DependencyObject parent = element == null ? null : VisualTreeHelper.GetParent(element);
            while (parent != null && !(parent is T))
                parent = VisualTreeHelper.GetParent(parent);
            return parent as T;
        }

        public static T FindTemplatedParent<T>(FrameworkElement element) where T : FrameworkElement
        {
            DependencyObject parent = element == null ? null : element.TemplatedParent;
            while (parent != null && !(parent is T))
                parent = (parent as FrameworkElement) == null ? null : ((FrameworkElement)parent).TemplatedParent;
            return parent as T;
        }
    }
}
