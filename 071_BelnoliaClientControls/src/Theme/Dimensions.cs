/*
 * Holds the button size settings as private static fields, set to defaults by Init from the static
 * constructor and again from CurrentTheme.Reset. CurrentTheme reads and writes these fields by
 * reflection and drops the m_ prefix for XML element names, so renaming a field changes the saved
 * format. The public properties are read-only, and the derived sizes and thicknesses are computed
 * from the fields on each read.
 */
using System.Windows;

namespace Belnolia.Client.Controls.Theme {
    public static class Dimensions
    {
        static Dimensions() {
            Init();
        }
        /// <summary>
        /// Default values; with these, width and height plus either margin come to 54.
        /// </summary>
        internal static void Init()
        {
                    m_BelnoliaButtonCornerRadius = 9;
                    m_BelnoliaButtonWidth = 50;
                    m_BelnoliaButtonHeight = 50;
                    m_BelnoliaButtonMargin = 2;
                    m_BelnoliaButtonDropDownMargin = 2;
        }
        

        /// <summary>
        /// Read only through the properties below or by CurrentTheme through reflection.
        /// </summary>
        private static double m_BelnoliaButtonCornerRadius;

        private static double m_BelnoliaButtonWidth;

        private static double m_BelnoliaButtonHeight;

        private static double m_BelnoliaButtonMargin;

        private static double m_BelnoliaButtonDropDownMargin;

        
        
        
        public static double BelnoliaButtonCornerRadius
        {
            get {
                return m_BelnoliaButtonCornerRadius;
            }
        }
        
        public static double BelnoliaButtonWidth
        {
            get {
                return m_BelnoliaButtonWidth;
            }
        }
        
        public static double BelnoliaButtonHeight
        {
            get {
                return m_BelnoliaButtonHeight;
            }
        }
        /// <summary>
        /// The margin counts on both sides: 50 + 2*2 = 54 with the defaults.
        /// </summary>
        public static double BelnoliaButtonWidthWithMargin
        {
            get {
                return m_BelnoliaButtonWidth + 2*m_BelnoliaButtonMargin;
            }
        }
        
        public static double BelnoliaButtonHeightWithMargin
        {
            get {
                return m_BelnoliaButtonHeight + 2*m_BelnoliaButtonMargin;
            }
        }
        /// <summary>
        /// Same sum with the drop-down margin, also 50 + 2*2 = 54 by default.
        /// </summary>
        public static double BelnoliaButtonWidthWithDropDownMargin
        {
            get {
                return m_BelnoliaButtonWidth + 2*m_BelnoliaButtonDropDownMargin;
            }
        }
        
        public static double BelnoliaButtonHeightWithDropDownMargin
        {
            get {
                return m_BelnoliaButtonHeight + 2*m_BelnoliaButtonDropDownMargin;
            }
        }

        /// <summary>
        /// Uniform thickness of margin minus drop-down margin, which is 2 - 2 = 0 with the
        /// defaults.
        /// </summary>
        public static Thickness BelnoliaButtonMargin { get { return new Thickness(m_BelnoliaButtonMargin- m_BelnoliaButtonDropDownMargin); } }

        public static Thickness BelnoliaButtonDropDownMargin { get { return new Thickness(m_BelnoliaButtonDropDownMargin); } }

        /// <summary>
        /// The negation of BelnoliaButtonMargin, so the two together sum to zero.
        /// </summary>
        public static Thickness InvertedBelnoliaButtonDropDownMargin { get { return new Thickness(-m_BelnoliaButtonMargin + m_BelnoliaButtonDropDownMargin); } }
        
    }
}
