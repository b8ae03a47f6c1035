/*
 * Declares one operation that takes a ContactInformation and returns a ContactInformation.
 */
namespace ZalriRex.Dialer
{
    public interface IContactInformationWorkflow
    {
        ContactInformation Process(ContactInformation ci);
    }
}
