/*
 * Builds a fixed palette of WPF brushes once and exposes each through a read-only static property
 * for the client controls' theme. The static constructor calls Init, which creates every brush and
 * stores it in a private static field. The getters then hand out those same instances on every
 * read. Several fields point at one shared instance rather than a copy, so a change to such a
 * brush shows through every property that aliases it. StaticPropertyChanged lets WPF bindings to
 * these static properties learn of a change, but only when NotifyStaticPropertyChanged is called
 * with a property name; Init raises nothing itself.
 */
using System;
using System.Windows.Media;
using System.ComponentModel;

namespace Belnolia.Client.Controls.Theme
{
    /// <summary>
    /// Being static, the class holds a single palette shared by every caller; there is no
    /// per-window or per-control copy of these brushes.
    /// </summary>
    public static class Brushes
    {
        /// <summary>
        /// The name StaticPropertyChanged and this EventHandler&lt;PropertyChangedEventArgs&gt;
        /// signature are what WPF's binding engine looks for to receive change notification for a
        /// class's static properties. Nothing is raised unless NotifyStaticPropertyChanged is
        /// called.
        /// </summary>
        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        /// <summary>
        /// NotifyStaticPropertyChanged
        /// </summary>
        /// <param name="propertyName">The name of the property that has changed</param>
        public static void NotifyStaticPropertyChanged(string propertyName)
        {
            // The sender is null because the change belongs to the type, not to an instance. With
            // no subscribers the call does nothing. Callers pass a public property name such as
            // "ControlText" so that bindings to that property read it again.
            if (StaticPropertyChanged != null)
                StaticPropertyChanged(null, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Runs before the first access to any member, so every property already returns a built
        /// brush. Static field initializers, including the two six-slot palette arrays, run ahead
        /// of this body, and Init relies on those arrays existing.
        /// </summary>
        static Brushes()
        {
            Init();
        }
      
        /// <summary>
        /// Creates every brush and assigns it to its field, with each alias assignment placed after
        /// the brush whose reference it takes. Because Init is internal, code in this assembly can
        /// call it again to rebuild the palette. Each field then gets a new object, while readers
        /// holding an earlier reference keep the old brush; the two palette arrays are refilled in
        /// place. None of the brushes created here are frozen, so each belongs to the thread that
        /// runs Init, and WPF lets only that thread use an unfrozen brush.
        /// </summary>
        internal static void Init()
        {
            // Alarm and InfoPanelRequireAction use the same colour but are separate objects, so
            // changing the Color of one leaves the other alone.
            m_Warning = new SolidColorBrush(Colors.Orange);
            m_Alarm = new SolidColorBrush(Colors.Red);

            // Vertical gradient. Start (.5, 0) and end (.5, 1) are relative to the painted
            // element's bounding box, the default mapping mode, so the first colour sits at the
            // top edge and the second at the bottom, whatever the element's size.
            m_HotTrack = new LinearGradientBrush(
              new GradientStopCollection(new GradientStop[]{
          new GradientStop(Color.FromRgb(97, 149, 0), 0.0),
          new GradientStop(Color.FromRgb(62, 115, 0), 1.0),
        }),
              new System.Windows.Point(.5, 0),
              new System.Windows.Point(.5, 1)
            );
            // Opaque grey levels for control surfaces, each with equal red, green and blue values.
            // ControlLight is reused below as ControlHighlightText.
            m_Control = new SolidColorBrush(Color.FromRgb(33, 33, 33));
            m_ControlDark = new SolidColorBrush(Color.FromRgb(81, 81, 81));
            m_ControlDarkDark = new SolidColorBrush(Color.FromRgb(65, 65, 65));
            m_ControlLight = new SolidColorBrush(Color.FromRgb(17, 17, 17));
            m_ControlLightLight = new SolidColorBrush(Color.FromRgb(113, 113, 113));
            m_ControlHighlight = new LinearGradientBrush(
              new GradientStopCollection(new GradientStop[]{
          new GradientStop(Color.FromRgb(142, 213, 0), 0.0),
          new GradientStop(Color.FromRgb(94, 181, 0), 1.0),
        }),
              new System.Windows.Point(.5, 0),
              new System.Windows.Point(.5, 1)
            );
            m_ControlText = new SolidColorBrush(Color.FromRgb(223, 223, 223));
            m_ControlDisabledText = new SolidColorBrush(Colors.Gray);
            // This is an alias, not a copy: ControlHighlightText and ControlLight return the same
            // brush object, so changing its Color changes both.
            m_ControlHighlightText = m_ControlLight;
            m_TabHighlight = new SolidColorBrush(Color.FromRgb(20, 97, 120));
            // TabHighlightText and, further down, Scrollbar, InfoPanelText and
            // DataGridRowDetailHeaderText all share the m_ControlText instance.
            m_TabHighlightText = m_ControlText;
            // FromArgb takes alpha first, so FromArgb(90, 255, 255, 255) is white at about 35%
            // opacity (90/255). Colours from Colors and Color.FromRgb are fully opaque.
            m_TextSelection = new SolidColorBrush(Color.FromArgb(90, 255, 255, 255));
            // Darker at the top (29 grey) and lighter at the bottom (51 grey).
            m_TextBoxBackground = new LinearGradientBrush(
              new GradientStopCollection(new GradientStop[]{
          new GradientStop(Color.FromRgb(29, 29, 29), 0.0),
          new GradientStop(Color.FromRgb(51, 51, 51), 1.0),
        }),
              new System.Windows.Point(.5, 0),
              new System.Windows.Point(.5, 1)
            );
            m_Scrollbar = m_ControlText;
            // WPF orders gradient stops by offset, not by the order listed, so the effective
            // sequence is 0, 0.467, 0.475, 1. White at alpha 38 holds from the top to 0.467, drops
            // to alpha 0 by 0.475 and stays clear to the bottom, which gives a lit upper half with
            // a nearly hard edge. The axis runs from y .042 to y .971, so the thin strips outside
            // it are padded with the end colours.
            m_ControlShine = new LinearGradientBrush(
              new GradientStopCollection(new GradientStop[]{
          new GradientStop(Color.FromArgb(38, 255, 255, 255), 0.0),
          new GradientStop(Color.FromArgb(0, 255, 255, 255), 1.0),
          new GradientStop(Color.FromArgb(38, 255, 255, 255), 0.467),
          new GradientStop(Color.FromArgb(0, 255, 255, 255), 0.475),
        }),
              new System.Windows.Point(.5, .042),
              new System.Windows.Point(.5, .971)
            );
            // Sorted the same way: black at alpha 76 holds from 0 to 0.467, turns into white at
            // alpha 38 within 0.012, and stays there to the end. The top half is darkened and the
            // bottom half slightly lightened.
            m_ControlPressed = new LinearGradientBrush(
              new GradientStopCollection(new GradientStop[]{
          new GradientStop(Color.FromArgb(76, 0, 0, 0), 0.0),
          new GradientStop(Color.FromArgb(38, 255, 255, 255), 1.0),
          new GradientStop(Color.FromArgb(76, 0, 0, 0), 0.467),
          new GradientStop(Color.FromArgb(38, 255, 255, 255), 0.479),
        }),
              new System.Windows.Point(.5, .042),
              new System.Windows.Point(.5, .971)
            );
            // The axis runs upward, from (0, 1) at the bottom to (0, 0) at the top, so offset 0.1
            // is near the bottom edge. Grey 117 fills the bottom 10% through padding and fades to
            // 53 by offset 0.7; the top 30% is padded with 53. ContextMenu and
            // BelnoliaButtonDropdown share this instance.
            m_WindowBackground = new LinearGradientBrush(
              new GradientStopCollection(new GradientStop[]{
          new GradientStop(Color.FromRgb(117, 117, 117), 0.1),
          new GradientStop(Color.FromRgb( 53,  53,  53), 0.7),
        }),
              new System.Windows.Point(0, 1),
              new System.Windows.Point(0, 0)
            );
            // There are stops only at 0.5 and 1, so the top half is a flat 124 grey from padding
            // and only the lower half fades to 174.
            m_InfoPanel = new LinearGradientBrush(
              new GradientStopCollection(new GradientStop[]{
          new GradientStop(Color.FromRgb(124, 124, 124), 0.5),
          new GradientStop(Color.FromRgb(174, 174, 174), 1.0),
        }),
              new System.Windows.Point(.5, 0),
              new System.Windows.Point(.5, 1)
            );
            m_InfoPanelRequireAction = new SolidColorBrush(Colors.Red);
            // InfoPanelHighlight shares the ControlHighlight gradient object, so the two always
            // look the same.
            m_InfoPanelHighlight = m_ControlHighlight;
            m_InfoPanelText = m_ControlText;

            m_BelnoliaButtonDropdown = m_WindowBackground;
            // Colors.Transparent is white with zero alpha, so the fade from offset .2 to .5 stays
            // white and only alpha changes. Above .2 the brush is clear, and from .5 down it is
            // padded with white. Opacity .2 then scales the whole result, so the strongest point
            // is white at 20% opacity.
            m_BelnoliaButtonGlow = new LinearGradientBrush(
              new GradientStopCollection(new GradientStop[]{
          new GradientStop(Colors.Transparent, .2),
          new GradientStop(Colors.White, .5),
        }),
              new System.Windows.Point(0, 0),
              new System.Windows.Point(0, 1)
            ) { Opacity = .2 };
            // These three come from the predefined System.Windows.Media.Brushes, which are frozen
            // and shared across the process. Unlike the brushes created in this method, they
            // cannot be modified and have no thread affinity. The full type name is needed because
            // this class is itself named Brushes.
            m_BelnoliaButtonLight = System.Windows.Media.Brushes.White;
            m_BelnoliaButtonDark = System.Windows.Media.Brushes.Black;
            m_BelnoliaButtonGrip = System.Windows.Media.Brushes.Black;
            // Translucent white at alpha 64 for laying over a button.
            m_BelnoliaButtonHotTrack = new SolidColorBrush(Color.FromArgb(64, 255, 255, 255));
            // The coloured button gradients start at offset 0.1, so the top tenth is padded with
            // the lighter first colour before the fade to the darker bottom colour.
            m_BelnoliaButtonGreen = new LinearGradientBrush(
              new GradientStopCollection(new GradientStop[]{
          new GradientStop(Color.FromRgb(149, 218,   0), 0.1),
          new GradientStop(Color.FromRgb( 65, 110,  21), 1.0),
        }),
              new System.Windows.Point(0, 0),
              new System.Windows.Point(0, 1)
            );
            m_BelnoliaButtonOrange = new LinearGradientBrush(
              new GradientStopCollection(new GradientStop[]{
          new GradientStop(Color.FromRgb(255, 162,  11), 0.1),
          new GradientStop(Color.FromRgb(203,  87,   9), 1.0),
        }),
              new System.Windows.Point(0, 0),
              new System.Windows.Point(0, 1)
            );
            m_BelnoliaButtonRed = new LinearGradientBrush(
              new GradientStopCollection(new GradientStop[]{
          new GradientStop(Color.FromRgb(222,  30,   8), 0.1),
          new GradientStop(Color.FromRgb( 97,  13,   3), 1.0),
        }),
              new System.Windows.Point(0, 0),
              new System.Windows.Point(0, 1)
            );
            // The Active variants alias the normal button gradients, so ActiveGreen and Green are
            // the same object and render identically.
            m_BelnoliaButtonActiveGreen = m_BelnoliaButtonGreen;
            m_BelnoliaButtonActiveOrange = m_BelnoliaButtonOrange;
            m_BelnoliaButtonActiveRed = m_BelnoliaButtonRed;
            m_BelnoliaButtonGlyph = new SolidColorBrush(Colors.White);
            m_ContextMenu = m_WindowBackground;

            m_PanelBackground = new SolidColorBrush(Color.FromRgb(67, 67, 67));

            // This gradient and DataGridHeaderText are also used for DashboardHeader,
            // GroupBoxHeader and their header text. All three header looks change together if
            // either shared brush is modified.
            m_DataGridHeader = new LinearGradientBrush(
              new GradientStopCollection(new GradientStop[]{
          new GradientStop(Color.FromRgb(173, 175, 174), 0),
          new GradientStop(Color.FromRgb(150, 152, 151), 1.0),
        }),
              new System.Windows.Point(.5, 0),
              new System.Windows.Point(.5, 1)
            );
            // Same RGB as PanelBackground, but a separate object.
            m_DataGridHeaderText = new SolidColorBrush(Color.FromRgb(67, 67, 67));
            m_DashboardHeader = m_DataGridHeader;
            m_DashboardHeaderText = m_DataGridHeaderText;
            m_GroupBox = new SolidColorBrush(Color.FromRgb(62, 62, 62));
            m_GroupBoxHeader = m_DataGridHeader;
            m_GroupBoxHeaderText = m_DataGridHeaderText;
            m_DataGridRowDetailHeaderText = m_ControlText;

            m_PlanningClosed = new SolidColorBrush(Colors.Red);
            m_PlanningOpened = new SolidColorBrush(Colors.Green);

            m_GridSplitter = new SolidColorBrush(Colors.LightGray);
            m_GridSplitterBorder = new SolidColorBrush(Colors.DarkGray);

            m_AgentWallboard = new SolidColorBrush(Colors.Black);
            m_AgentWallboardText = new SolidColorBrush(Colors.Green);
            m_AgentWallboardWarningText = System.Windows.Media.Brushes.Orange;

            // SupChartBackground and SupChartBorder have the same colour, yet they are separate
            // brushes, so either can be changed without affecting the other.
            m_SupChartBackground = new SolidColorBrush(Colors.Black);
            m_SupChartBorder = new SolidColorBrush(Colors.Black);
            m_SupChartForeground = new SolidColorBrush(Colors.White);
            m_SupChartGridLines = new SolidColorBrush(Color.FromRgb(128, 128, 128));

            // Agent state colours. Pause, Waiting, Online, Wrapup and Preview have the same RGB
            // values as SupContact brushes further down, but each is still its own object.
            m_SupAgentPause = new SolidColorBrush(Color.FromRgb(248, 67, 67));
            m_SupAgentWaiting = new SolidColorBrush(Color.FromRgb(250, 150, 84));
            m_SupAgentAlerting = new SolidColorBrush(Color.FromRgb(204, 240, 195));
            m_SupAgentOnline = new SolidColorBrush(Color.FromRgb(180, 233, 060));
            m_SupAgentWrapup = new SolidColorBrush(Color.FromRgb(255, 245, 100));
            m_SupAgentPreview = new SolidColorBrush(Color.FromRgb(44, 205, 242));
            m_SupAgentSupervision = new SolidColorBrush(Color.FromRgb(213, 84, 244));

            // Each of these four record-state colours is distinct from the others.
            m_SupRecordsNeverDialed = new SolidColorBrush(Color.FromRgb(130, 236, 92));
            m_SupRecordsToRedial = new SolidColorBrush(Color.FromRgb(232, 236, 92));
            m_SupRecordsToCallback = new SolidColorBrush(Color.FromRgb(236, 156, 92));
            m_SupRecordsToNotRedial = new SolidColorBrush(Color.FromRgb(96, 141, 248));

            // Contact state colours. HandledNoWait equals Online and HandledWithWait equals Wrapup
            // in value only; they are not shared instances.
            m_SupContactIvr = new SolidColorBrush(Color.FromRgb(153, 214, 230));
            m_SupContactWaiting = new SolidColorBrush(Color.FromRgb(250, 150, 84));
            m_SupContactOnline = new SolidColorBrush(Color.FromRgb(180, 233, 060));
            m_SupContactWrapup = new SolidColorBrush(Color.FromRgb(255, 245, 100));
            m_SupContactOverflowing = new SolidColorBrush(Color.FromRgb(248, 67, 67));
            m_SupContactDialling = new SolidColorBrush(Color.FromRgb(250, 243, 157));
            m_SupContactPreview = new SolidColorBrush(Color.FromRgb(44, 205, 242));
            m_SupContactHandledNoWait = new SolidColorBrush(Color.FromRgb(180, 233, 060));
            m_SupContactHandledWithWait = new SolidColorBrush(Color.FromRgb(255, 245, 100));
            m_SupContactAbandoned = new SolidColorBrush(Color.FromRgb(255, 0, 0));


            // White at alpha 64 is held over the top tenth by padding and fades to fully clear at
            // the bottom.
            m_SupChartVerticalGloss = new LinearGradientBrush(
              new GradientStopCollection(new GradientStop[]
              {
                new GradientStop(Color.FromArgb(64, 255, 255, 255), 0.1),
                new GradientStop(Color.FromArgb(  0, 255, 255, 255), 1.0),
              }),
              new System.Windows.Point(0, 0),
              new System.Windows.Point(0, 1)
            );

            // A LinearGradientBrush whose axis runs diagonally from the top-left to the
            // bottom-right corner. Two stops share offset 0.6, which WPF draws as a hard switch.
            // White fades from alpha 128 at 0.2 to clear at 0.6, then black rises from clear at
            // 0.6 to alpha 64 at the far corner. The area before 0.2 is padded with the 128-alpha
            // white.
            m_SupChartRadialGloss = new LinearGradientBrush(
              new GradientStopCollection(new GradientStop[]
              {
                new GradientStop(Color.FromArgb(128, 255, 255, 255), 0.2),
                new GradientStop(Color.FromArgb(  0, 255, 255, 255), 0.6),
                new GradientStop(Color.FromArgb(  0,   0,   0,   0), 0.6),
                new GradientStop(Color.FromArgb( 64,   0,   0,   0), 1.0),
              }),
              new System.Windows.Point(0, 0),
              new System.Windows.Point(1, 1)
            );

            // Top to bottom: white fades from alpha 64 to clear at the middle, where a shared 0.5
            // offset switches hard to black. The black rises to alpha 128 at 0.7 and falls back to
            // clear by 0.75, leaving a short dark band. Below 0.75 the brush is padded with the
            // clear last stop.
            m_SupChartHorizontalGloss = new LinearGradientBrush(
              new GradientStopCollection(new GradientStop[]
              {
                new GradientStop(Color.FromArgb( 64, 255, 255, 255), 0.0),
                new GradientStop(Color.FromArgb(  0, 255, 255, 255), 0.5),
                new GradientStop(Color.FromArgb(  0,   0,   0,   0), 0.5),
                new GradientStop(Color.FromArgb(128,   0,   0,   0), 0.7),
                new GradientStop(Color.FromArgb(  0,   0,   0,   0), 0.75),
              }),
              new System.Windows.Point(0, 0),
              new System.Windows.Point(0, 1)
            );

            // The four border brushes have the same colour but are separate objects, so each chart
            // type's border can be changed on its own.
            m_SupChartVerticalBarBorder = new SolidColorBrush(Color.FromRgb(46, 0, 7));
            m_SupChartHorizontalBarBorder = new SolidColorBrush(Color.FromRgb(46, 0, 7));
            m_SupChartBar100Border = new SolidColorBrush(Color.FromRgb(46, 0, 7));
            m_SupChartPieBorder = new SolidColorBrush(Color.FromRgb(46, 0, 7));

            // Plain opaque widget colours. SupWidgetBackground has the same 62 grey as GroupBox,
            // but the two are separate objects.
            m_SupWidgetLightText = new SolidColorBrush(Colors.LightGray);
            m_SupWidgetDarkText = new SolidColorBrush(Colors.Black);
            m_SupWidgetGrip = new SolidColorBrush(Colors.White);
            m_SupWidgetBorder = new SolidColorBrush(Color.FromRgb(139, 139, 139));
            m_SupWidgetDesignGrid = new SolidColorBrush(Color.FromRgb(197, 197, 197));
            m_SupWidgetBackground = new SolidColorBrush(Color.FromRgb(62, 62, 62));
            // Grey 79 at the top fades to 62 at the middle. The lower half is padded with 62, the
            // same value as SupWidgetBackground, so the two meet without a visible edge.
            m_SupWidgetShineBackground = new LinearGradientBrush(
              new GradientStopCollection(new GradientStop[]{
          new GradientStop(Color.FromRgb(79, 79, 79),   0.0),
          new GradientStop(Color.FromRgb(62, 62, 62),   0.5),
        }),
              new System.Windows.Point(0, 0),
              new System.Windows.Point(0, 1)
            );
            // Each horizontal palette entry runs left to right, from (0, 0) to (1, 0), with the
            // same shape: a dark tone at the left edge, the bright tone held flat from 0.1 to 0.2,
            // then a long fade back to the dark tone at the right edge. Entry 0, for example, goes
            // from green 99 to 249 at 0.1, stays at 249 until 0.2, then falls to 99 at 1.0. The
            // field initializer fixes the array at six slots, and Init fills indexes 0 to 5 in
            // place.
            m_SupWidgetHorizontalPalette[0] = new LinearGradientBrush(
              new GradientStopCollection(new GradientStop[]{
                new GradientStop(Color.FromArgb(255,   0,  99,   0), 0.0),
                new GradientStop(Color.FromArgb(255,   0, 249,   0), 0.1),
                new GradientStop(Color.FromArgb(255,   0, 249,   0), 0.2),
                new GradientStop(Color.FromArgb(255,   0,  99,   0), 1.0),
              }),
              new System.Windows.Point(0, 0),
              new System.Windows.Point(1, 0)
            );
            m_SupWidgetHorizontalPalette[1] = new LinearGradientBrush(
              new GradientStopCollection(new GradientStop[]{
                new GradientStop(Color.FromArgb(255,  99,   0,   0), 0.0),
                new GradientStop(Color.FromArgb(255, 249,   0,   0), 0.1),
                new GradientStop(Color.FromArgb(255, 249,   0,   0), 0.2),
                new GradientStop(Color.FromArgb(255,  99,   0,   0), 1.0),
              }),
              new System.Windows.Point(0, 0),
              new System.Windows.Point(1, 0)
            );
            m_SupWidgetHorizontalPalette[2] = new LinearGradientBrush(
              new GradientStopCollection(new GradientStop[]{
                new GradientStop(Color.FromArgb(255,   0,   0,  99), 0.0),
                new GradientStop(Color.FromArgb(255,   0,   0, 249), 0.1),
                new GradientStop(Color.FromArgb(255,   0,   0, 249), 0.2),
                new GradientStop(Color.FromArgb(255,   0,   0,  99), 1.0),
              }),
              new System.Windows.Point(0, 0),
              new System.Windows.Point(1, 0)
            );
            m_SupWidgetHorizontalPalette[3] = new LinearGradientBrush(
              new GradientStopCollection(new GradientStop[]{
                new GradientStop(Color.FromArgb(255,  99,  99,   0), 0.0),
                new GradientStop(Color.FromArgb(255, 249, 249,   0), 0.1),
                new GradientStop(Color.FromArgb(255, 249, 249,   0), 0.2),
                new GradientStop(Color.FromArgb(255,  99,  99,   0), 1.0),
              }),
              new System.Windows.Point(0, 0),
              new System.Windows.Point(1, 0)
            );
            m_SupWidgetHorizontalPalette[4] =  new LinearGradientBrush(
              new GradientStopCollection(new GradientStop[]{
                new GradientStop(Color.FromArgb(255,  99,  45,   0), 0.0),
                new GradientStop(Color.FromArgb(255, 249, 128,   0), 0.1),
                new GradientStop(Color.FromArgb(255, 249, 128,   0), 0.2),
                new GradientStop(Color.FromArgb(255,  99,  45,   0), 1.0),
              }),
              new System.Windows.Point(0, 0),
              new System.Windows.Point(1, 0)
            );
            // Entry 5 keeps blue at 249 throughout and varies only green, from 0 to 128 and back
            // to 0.
            m_SupWidgetHorizontalPalette[5] = new LinearGradientBrush(
              new GradientStopCollection(new GradientStop[]{
                new GradientStop(Color.FromArgb(255,   0,   0, 249), 0.0),
                new GradientStop(Color.FromArgb(255,   0, 128, 249), 0.1),
                new GradientStop(Color.FromArgb(255,   0, 128, 249), 0.2),
                new GradientStop(Color.FromArgb(255,   0,   0, 249), 1.0),
              }),
              new System.Windows.Point(0, 0),
              new System.Windows.Point(1, 0)
            );

            // Each radial entry puts both its centre and its gradient origin at (0.1, 0.1), near
            // the top-left, with radii of .8 of the bounding box. Colour runs from black at that
            // point to the named colour at the ellipse edge. The far corner (1, 1) lies outside
            // the ellipse, at (0.9/0.8)² + (0.9/0.8)² ≈ 2.53 > 1, so Pad fills it with the end
            // colour.
            m_SupWidgetRadialPalette[0] = new RadialGradientBrush(
              new GradientStopCollection(new GradientStop[]{
                new GradientStop(Colors.Black, 0.0),
                new GradientStop(Colors.Green, 1.0),
              })
            ) { RadiusX = .8, RadiusY = .8, Center = new System.Windows.Point(0.1, 0.1), GradientOrigin = new System.Windows.Point(0.1, 0.1), MappingMode = BrushMappingMode.RelativeToBoundingBox, SpreadMethod = GradientSpreadMethod.Pad };
            m_SupWidgetRadialPalette[1] = new RadialGradientBrush(
              new GradientStopCollection(new GradientStop[]{
                new GradientStop(Colors.Black, 0.0),
                new GradientStop(Colors.Red,   1.0),
              })
            ) { RadiusX = .8, RadiusY = .8, Center = new System.Windows.Point(0.1, 0.1), GradientOrigin = new System.Windows.Point(0.1, 0.1), MappingMode = BrushMappingMode.RelativeToBoundingBox, SpreadMethod = GradientSpreadMethod.Pad };
            m_SupWidgetRadialPalette[2] = new RadialGradientBrush(
              new GradientStopCollection(new GradientStop[]{
                new GradientStop(Colors.Black, 0.0),
                new GradientStop(Colors.Blue,  1.0),
              })
            ) { RadiusX = .8, RadiusY = .8, Center = new System.Windows.Point(0.1, 0.1), GradientOrigin = new System.Windows.Point(0.1, 0.1), MappingMode = BrushMappingMode.RelativeToBoundingBox, SpreadMethod = GradientSpreadMethod.Pad };
            m_SupWidgetRadialPalette[3] = new RadialGradientBrush(
              new GradientStopCollection(new GradientStop[]{
                new GradientStop(Colors.Black, 0.0),
                new GradientStop(Colors.Yellow,  1.0),
              })
            ) { RadiusX = .8, RadiusY = .8, Center = new System.Windows.Point(0.1, 0.1), GradientOrigin = new System.Windows.Point(0.1, 0.1), MappingMode = BrushMappingMode.RelativeToBoundingBox, SpreadMethod = GradientSpreadMethod.Pad };
            m_SupWidgetRadialPalette[4] = new RadialGradientBrush(
              new GradientStopCollection(new GradientStop[]{
                new GradientStop(Colors.Black, 0.0),
                new GradientStop(Colors.Orange,  1.0),
              })
            ) { RadiusX = .8, RadiusY = .8, Center = new System.Windows.Point(0.1, 0.1), GradientOrigin = new System.Windows.Point(0.1, 0.1), MappingMode = BrushMappingMode.RelativeToBoundingBox, SpreadMethod = GradientSpreadMethod.Pad };
            m_SupWidgetRadialPalette[5] = new RadialGradientBrush(
              new GradientStopCollection(new GradientStop[]{
                new GradientStop(Colors.Black, 0.0),
                new GradientStop(Colors.Purple,  1.0),
              })
            ) { RadiusX = .8, RadiusY = .8, Center = new System.Windows.Point(0.1, 0.1), GradientOrigin = new System.Windows.Point(0.1, 0.1), MappingMode = BrushMappingMode.RelativeToBoundingBox, SpreadMethod = GradientSpreadMethod.Pad };

            // Translucent white at alpha 64, the same value as BelnoliaButtonHotTrack, but a
            // separate object.
            m_FocusVisual = new SolidColorBrush(Color.FromArgb(64, 255, 255, 255));

            // The tooltip colours are written as hex byte values; both are fully opaque because
            // FromRgb sets alpha to 255.
            m_TooltipBackground = new SolidColorBrush(Color.FromRgb(0xF1, 0xF2, 0xF7));
            m_TooltipText = new SolidColorBrush(Color.FromRgb(0x57, 0x57, 0x57));
        }



        /// <summary>
        /// These backing fields are set only by Init and have no initializers, so each is null
        /// until the static constructor has run; the runtime runs it before any property can be
        /// read.
        /// </summary>
        private static Brush m_HotTrack;
        private static Brush m_Warning;
        private static Brush m_Alarm;
        private static Brush m_Control;
        private static Brush m_ControlDarkDark;
        private static Brush m_ControlDark;
        private static Brush m_ControlLight;
        private static Brush m_ControlLightLight;
        private static Brush m_ControlHighlight;
        private static Brush m_ControlText;
        private static Brush m_ControlDisabledText;
        private static Brush m_ControlHighlightText;
        private static Brush m_TabHighlight;
        private static Brush m_TabHighlightText;
        private static Brush m_TextSelection;
        private static Brush m_TextBoxBackground;
        private static Brush m_Scrollbar;
        private static Brush m_ControlShine;
        private static Brush m_ControlPressed;
        private static Brush m_WindowBackground;
        private static Brush m_InfoPanel;
        private static Brush m_InfoPanelText;
        private static Brush m_InfoPanelRequireAction;
        private static Brush m_InfoPanelHighlight;

        private static Brush m_BelnoliaButtonDropdown;
        private static Brush m_BelnoliaButtonGlow;
        private static Brush m_BelnoliaButtonLight;
        private static Brush m_BelnoliaButtonDark;
        private static Brush m_BelnoliaButtonGrip;
        private static Brush m_BelnoliaButtonHotTrack;
        private static Brush m_BelnoliaButtonGreen;
        private static Brush m_BelnoliaButtonOrange;
        private static Brush m_BelnoliaButtonRed;
        private static Brush m_BelnoliaButtonActiveGreen;
        private static Brush m_BelnoliaButtonActiveOrange;
        private static Brush m_BelnoliaButtonActiveRed;
        private static Brush m_BelnoliaButtonGlyph;

        private static Brush m_ContextMenu;

        private static Brush m_PanelBackground;

        private static Brush m_DataGridHeader;
        private static Brush m_DataGridHeaderText;

        private static Brush m_DashboardHeader;
        private static Brush m_DashboardHeaderText;

        private static Brush m_GroupBox;
        private static Brush m_GroupBoxHeader;
        private static Brush m_GroupBoxHeaderText;

        private static Brush m_DataGridRowDetailHeaderText;

        private static Brush m_PlanningClosed;
        private static Brush m_PlanningOpened;

        private static Brush m_GridSplitter;
        private static Brush m_GridSplitterBorder;

        private static Brush m_AgentWallboard;
        private static Brush m_AgentWallboardText;
        private static Brush m_AgentWallboardWarningText;

        private static Brush m_SupChartBackground;
        private static Brush m_SupChartBorder;
        private static Brush m_SupChartForeground;
        private static Brush m_SupChartGridLines;

        private static Brush m_SupAgentPause;
        private static Brush m_SupAgentWaiting;
        private static Brush m_SupAgentAlerting;
        private static Brush m_SupAgentOnline;
        private static Brush m_SupAgentWrapup;
        private static Brush m_SupAgentPreview;
        private static Brush m_SupAgentSupervision;

        private static Brush m_SupRecordsNeverDialed;
        private static Brush m_SupRecordsToRedial;
        private static Brush m_SupRecordsToCallback;
        private static Brush m_SupRecordsToNotRedial;

        private static Brush m_SupContactIvr;
        private static Brush m_SupContactWaiting;
        private static Brush m_SupContactOnline;
        private static Brush m_SupContactWrapup;
        private static Brush m_SupContactOverflowing;
        private static Brush m_SupContactDialling;
        private static Brush m_SupContactPreview;
        private static Brush m_SupContactHandledNoWait;
        private static Brush m_SupContactHandledWithWait;
        private static Brush m_SupContactAbandoned;

        private static Brush m_SupChartVerticalGloss;
        private static Brush m_SupChartRadialGloss;
        private static Brush m_SupChartHorizontalGloss;

        private static Brush m_SupChartVerticalBarBorder;
        private static Brush m_SupChartHorizontalBarBorder;
        private static Brush m_SupChartBar100Border;
        private static Brush m_SupChartPieBorder;

        private static Brush m_SupWidgetLightText;
        private static Brush m_SupWidgetDarkText;
        private static Brush m_SupWidgetBorder;
        private static Brush m_SupWidgetGrip;
        private static Brush m_SupWidgetDesignGrid;
        private static Brush m_SupWidgetBackground;
        private static Brush m_SupWidgetShineBackground;
        /// <summary>
        /// These initializers fix each palette at six slots and run before the static constructor,
        /// so Init can assign indexes 0 to 5. A later Init call refills the same arrays rather than
        /// replacing them.
        /// </summary>
        private static Brush[] m_SupWidgetHorizontalPalette = new Brush[6];
        private static Brush[] m_SupWidgetRadialPalette = new Brush[6];

        private static Brush m_FocusVisual;

        private static Brush m_TooltipBackground;
        private static Brush m_TooltipText;

        #region Public properties

        /// <summary>
        /// Each getter returns the stored instance itself, not a clone. A caller that modifies an
        /// unfrozen brush therefore changes it for every user of the property and of any alias
        /// sharing that object.
        /// </summary>
        public static Brush Warning { get { return m_Warning; } }
        public static Brush Alarm { get { return m_Alarm; } }

        public static Brush HotTrack { get { return m_HotTrack; } }
        public static Brush Control { get { return m_Control; } }
        public static Brush ControlDarkDark { get { return m_ControlDarkDark; } }
        public static Brush ControlDark { get { return m_ControlDark; } }
        public static Brush ControlLight { get { return m_ControlLight; } }
        public static Brush ControlLightLight { get { return m_ControlLightLight; } }
        public static Brush ControlHighlight { get { return m_ControlHighlight; } }
        public static Brush ControlText { get { return m_ControlText; } }
        public static Brush ControlDisabledText { get { return m_ControlDisabledText; } }
        public static Brush ControlHighlightText { get { return m_ControlHighlightText; } }
        public static Brush TabHighlight { get { return m_TabHighlight; } }
        public static Brush TabHighlightText { get { return m_TabHighlightText; } }
        public static Brush TextSelection { get { return m_TextSelection; } }
        public static Brush TextBoxBackground { get { return m_TextBoxBackground; } }
        public static Brush Scrollbar { get { return m_Scrollbar; } }
        public static Brush ControlShine { get { return m_ControlShine; } }
        public static Brush ControlPressed { get { return m_ControlPressed; } }
        public static Brush WindowBackground { get { return m_WindowBackground; } }

        public static Brush InfoPanel { get { return m_InfoPanel; } }
        public static Brush InfoPanelRequireAction { get { return m_InfoPanelRequireAction; } }
        public static Brush InfoPanelText { get { return m_InfoPanelText; } }
        public static Brush InfoPanelHighlight { get { return m_InfoPanelHighlight; } }

        public static Brush BelnoliaButtonDropdown { get { return m_BelnoliaButtonDropdown; } }
        public static Brush BelnoliaButtonGlow { get { return m_BelnoliaButtonGlow; } }
        public static Brush BelnoliaButtonLight { get { return m_BelnoliaButtonLight; } }
        public static Brush BelnoliaButtonDark { get { return m_BelnoliaButtonDark; } }
        public static Brush BelnoliaButtonGrip { get { return m_BelnoliaButtonGrip; } }
        public static Brush BelnoliaButtonHotTrack { get { return m_BelnoliaButtonHotTrack; } }
        public static Brush BelnoliaButtonGreen { get { return m_BelnoliaButtonGreen; } }
        public static Brush BelnoliaButtonOrange { get { return m_BelnoliaButtonOrange; } }
        public static Brush BelnoliaButtonRed { get { return m_BelnoliaButtonRed; } }
        public static Brush BelnoliaButtonActiveGreen { get { return m_BelnoliaButtonActiveGreen; } }
        public static Brush BelnoliaButtonActiveOrange { get { return m_BelnoliaButtonActiveOrange; } }
        public static Brush BelnoliaButtonActiveRed { get { return m_BelnoliaButtonActiveRed; } }
        public static Brush BelnoliaButtonGlyph { get { return m_BelnoliaButtonGlyph; } }

        public static Brush ContextMenu { get { return m_ContextMenu; } }

        public static Brush PanelBackground { get { return m_PanelBackground; } }

        public static Brush DataGridHeader { get { return m_DataGridHeader; } }
        public static Brush DataGridHeaderText { get { return m_DataGridHeaderText; } }

        public static Brush DashboardHeader { get { return m_DashboardHeader; } }
        public static Brush DashboardHeaderText { get { return m_DashboardHeaderText; } }

        public static Brush DataGridRowDetailHeaderText { get { return m_DataGridRowDetailHeaderText; } }

        public static Brush GroupBox { get { return m_GroupBox; } }
        public static Brush GroupBoxHeader { get { return m_GroupBoxHeader; } }
        public static Brush GroupBoxHeaderText { get { return m_GroupBoxHeaderText; } }

        public static Brush PlanningClosed { get { return m_PlanningClosed; } }
        public static Brush PlanningOpened { get { return m_PlanningOpened; } }

        public static Brush GridSplitter { get { return m_GridSplitter; } }
        public static Brush GridSplitterBorder { get { return m_GridSplitterBorder; } }

        public static Brush AgentWallboard { get { return m_AgentWallboard; } }
        public static Brush AgentWallboardText { get { return m_AgentWallboardText; } }
        public static Brush AgentWallboardWarningText { get { return m_AgentWallboardWarningText; } }

        public static Brush SupChartBackground { get { return m_SupChartBackground; } }
        public static Brush SupChartForeground { get { return m_SupChartForeground; } }
        public static Brush SupChartBorder { get { return m_SupChartBorder; } }
        public static Brush SupChartGridLines { get { return m_SupChartGridLines; } }

        public static Brush SupAgentPause { get { return m_SupAgentPause; } }
        public static Brush SupAgentWaiting { get { return m_SupAgentWaiting; } }
        public static Brush SupAgentAlerting { get { return m_SupAgentAlerting; } }
        public static Brush SupAgentOnline { get { return m_SupAgentOnline; } }
        public static Brush SupAgentWrapup { get { return m_SupAgentWrapup; } }
        public static Brush SupAgentPreview { get { return m_SupAgentPreview; } }
        public static Brush SupAgentSupervision { get { return m_SupAgentSupervision; } }

        public static Brush SupRecordsNeverDialed { get { return m_SupRecordsNeverDialed; } }
        public static Brush SupRecordsToRedial { get { return m_SupRecordsToRedial; } }
        public static Brush SupRecordsToCallback { get { return m_SupRecordsToCallback; } }
        public static Brush SupRecordsToNotRedial { get { return m_SupRecordsToNotRedial; } }

        public static Brush SupContactIvr { get { return m_SupContactIvr; } }
        public static Brush SupContactWaiting { get { return m_SupContactWaiting; } }
        public static Brush SupContactOnline { get { return m_SupContactOnline; } }
        public static Brush SupContactWrapup { get { return m_SupContactWrapup; } }
        public static Brush SupContactOverflowing { get { return m_SupContactOverflowing; } }
        public static Brush SupContactDialling { get { return m_SupContactDialling; } }
        public static Brush SupContactPreview { get { return m_SupContactPreview; } }
        public static Brush SupContactHandledNoWait { get { return m_SupContactHandledNoWait; } }
        public static Brush SupContactHandledWithWait { get { return m_SupContactHandledWithWait; } }
        public static Brush SupContactAbandoned { get { return m_SupContactAbandoned; } }

        public static Brush SupChartVerticalGloss { get { return m_SupChartVerticalGloss; } }
        public static Brush SupChartRadialGloss { get { return m_SupChartRadialGloss; } }
        public static Brush SupChartHorizontalGloss { get { return m_SupChartHorizontalGloss; } }

        public static Brush SupChartVerticalBarBorder { get { return m_SupChartVerticalBarBorder; } }
        public static Brush SupChartHorizontalBarBorder { get { return m_SupChartHorizontalBarBorder; } }
        public static Brush SupChartBar100Border { get { return m_SupChartBar100Border; } }
        public static Brush SupChartPieBorder { get { return m_SupChartPieBorder; } }

        public static Brush SupWidgetLightText{ get { return m_SupWidgetLightText; } }
        public static Brush SupWidgetDarkText { get { return m_SupWidgetDarkText; } }
        public static Brush SupWidgetBorder { get { return m_SupWidgetBorder; } }
        public static Brush SupWidgetDesignGrid { get { return m_SupWidgetDesignGrid; } }
        public static Brush SupWidgetGrip { get { return m_SupWidgetGrip; } }
        public static Brush SupWidgetBackground { get { return m_SupWidgetBackground; } }
        public static Brush SupWidgetShineBackground { get { return m_SupWidgetShineBackground; } }
        /// <summary>
        /// These properties hand out the arrays themselves. Callers can read indexes 0 to 5, and an
        /// assignment into either array replaces that palette entry for every user until a later
        /// Init call overwrites it.
        /// </summary>
        public static Brush[] SupWidgetHorizontalPalette { get { return m_SupWidgetHorizontalPalette; } }
        public static Brush[] SupWidgetRadialPalette { get { return m_SupWidgetRadialPalette; } }

        /// <summary>
        /// Translucent white at alpha 64 for the focus indicator.
        /// </summary>
        public static Brush FocusVisual { get { return m_FocusVisual; } }

        public static Brush TooltipBackground { get { return m_TooltipBackground; } }
        public static Brush TooltipText { get { return m_TooltipText; } }

        #endregion


    }
}
