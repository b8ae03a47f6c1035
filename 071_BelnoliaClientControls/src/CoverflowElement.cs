/*
 * A ToggleButton subtype that adds no members, so only its type sets it apart.
 */
using System.Windows.Controls;
using System.Windows;

namespace Belnolia.Client.Controls
{
    public class CoverflowElement : System.Windows.Controls.Primitives.ToggleButton
    {
        public CoverflowElement()
        {
        }
    }
}
