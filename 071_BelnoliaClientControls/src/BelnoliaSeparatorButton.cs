using System.Windows.Controls;
using System.Windows;

namespace Belnolia.Client.Controls
{
    public class BelnoliaSeparatorButton : BelnoliaButton
    {
        /// <summary>
        /// Adds no members. It differs from BelnoliaButton only by its type.
        /// </summary>
        public BelnoliaSeparatorButton()
        {
        }
    }
}
