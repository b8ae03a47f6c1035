/*
 * Holds the button light visibility as a private static field that Init sets to Visible and that
 * CurrentTheme saves and restores by reflection.
 */
using System.Windows;

namespace Belnolia.Client.Controls.Theme {
    public static class Options
    {
        static Options() {
            Init();
        }
        internal static void Init()
        {
                    m_BelnoliaButtonLightVisibility = Visibility.Visible;
        }
        

        private static Visibility m_BelnoliaButtonLightVisibility;

        
        
        
        public static Visibility BelnoliaButtonLightVisibility
        {
            get {
                return m_BelnoliaButtonLightVisibility;
            }
        }
        public static Visibility InvertedBelnoliaButtonLightVisibility
        {
            get
            {
                // Only Visible maps to Collapsed; Hidden and Collapsed both give Visible.
                return (m_BelnoliaButtonLightVisibility == Visibility.Visible) ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        
    }
}
