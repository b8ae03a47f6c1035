namespace Belnolia.Client.Agent
{
    /// <summary>
    /// A contact as the agent client's extensions see it.
    /// </summary>
    public interface IContactInfo
    {
        string Id { get; }

        string ContactListId { get; }
    }

    public enum ContactMedia
    {
        Phone
    }

    /// <summary>
    /// A contact of the agent's session in the client: its id and the contact list it comes from.
    /// NewCall asks the server to place a call for the agent (the VoiceNewCall command).
    /// </summary>
    public class ContactInfo : IContactInfo
    {
        private readonly HttpLink m_Link;

        public ContactInfo(HttpLink link, string id, string contactListId)
        {
            m_Link = link;
            Id = id;
            ContactListId = contactListId;
        }

        public string Id { get; private set; }

        public string ContactListId { get; private set; }

        /// <summary>
        /// Calls the destination on behalf of the contact: the activity, related contact, customer and
        /// contact list given go with the call (empty ones are left out); the origin names what asked
        /// for it.
        /// </summary>
        public bool NewCall(string destination, ContactMedia media, string activityId, string contactId, string customerId, string contactListId, string origin)
        {
            var parameters = new System.Collections.Generic.List<string> { destination };
            if (!string.IsNullOrEmpty(contactId)) parameters.Add(contactId);
            if (!string.IsNullOrEmpty(activityId)) parameters.Add("AcId=" + activityId);
            if (!string.IsNullOrEmpty(customerId)) parameters.Add("CuId=" + customerId);
            if (!string.IsNullOrEmpty(contactListId)) parameters.Add("LsId=" + contactListId);
            if (!string.IsNullOrEmpty(origin)) parameters.Add("Orig=" + origin);
            return new BaseCommand(m_Link, CommandCodes.VoiceNewCall).Execute(parameters.ToArray());
        }
    }
}
