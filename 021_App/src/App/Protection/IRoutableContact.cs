/*
 * Exposes a read-only text label and a ZalriRex.MediaType channel for each implementing contact.
 */
namespace App.Protection
{
    internal interface IRoutableContact
    {
        string Label { get; }
        ZalriRex.MediaType Channel { get; }
    }
}
