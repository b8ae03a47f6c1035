namespace Belnolia.DispatcherWellKnown
{
    // Moved here from 006's ZenbeTix.cs, which repeats 068's contracts and stays out of the build.
    /// <summary>
    /// The property-bag keys are public static fields, not constants, so any assembly can reassign
    /// them at run time and every later lookup uses the new key.
    /// </summary>
    public static class Contact { public static class Triggers   { public static string MergeProperties	= "@@MergeProperties"; } public static class Data   { public static string Properties	= "@@Properties"; } }
}
