namespace Belnolia.Applications
{
    /// <summary>
    /// An HTTP application of the domain that may replace the script page (and its parameters) that
    /// ClientApp pops up for a contact of the activity; it returns true when it did.
    /// </summary>
    public interface IPopupHandler
    {
        bool HandlePopup(string activityId, ref string script, ref string scriptParams);
    }
}
