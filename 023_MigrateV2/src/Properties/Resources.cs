using System.Drawing;

namespace MigrateV2.Properties
{
    /// <summary>
    /// The images of the window: Step, the picture of a step not yet run (a blank placeholder, one
    /// instance, which the step pictures share).
    /// </summary>
    internal static class Resources
    {
        private static Bitmap s_Step;

        internal static Bitmap Step
        {
            get { return s_Step ?? (s_Step = new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("MigrateV2.Step.png"))); }
        }
    }
}
