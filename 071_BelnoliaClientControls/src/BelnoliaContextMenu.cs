/*
 * A ContextMenu subtype whose static constructor overrides DefaultStyleKey, so WPF looks up a
 * theme style keyed by this type rather than by ContextMenu.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;

namespace Belnolia.Client.Controls
{
    public class BelnoliaContextMenu : ContextMenu
    {
        static BelnoliaContextMenu()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BelnoliaContextMenu),
                 new FrameworkPropertyMetadata(typeof(BelnoliaContextMenu)));
        }

        public BelnoliaContextMenu()
            : base()
        {

        }

       
    }
}
