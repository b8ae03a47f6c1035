namespace Belnolia.Api.Realtime
{
    using System.Collections.Generic;
    using Belnolia.Api.Realtime.Models;

    /// <summary>
    /// IRealtimeContactApi
    /// 
    /// Realtime Contact Api Contact Builder
    /// </summary>
    public interface IRealtimeContactApi
    {
        // CONTACT - API
        /// <summary>
        /// Is a GetContact
        /// Retrieves details for a specific contact
        /// </summary>
        /// <param name="contactId">contactId</param>
        /// <returns>Contact</returns>
        Contact GetContact(string contactId);

        /// <summary>
        /// Is an UpdateContact
        /// Update basic contact details such as name and date of birth.
        /// </summary>
        /// <param name="contactId">contactId</param>
        /// <param name="data">data</param>
        /// <returns>Contact</returns>
        Contact UpdateContact(string contactId, ContactData data);

        /// <summary>
        /// Is a GetContactIvr
        /// Retrieves IVR specific details for a IVR contact
        /// </summary>
        /// <param name="contactId">contactId</param>
        /// <returns>ContactIvr</returns>
        ContactIvr GetContactIvr(string contactId);

        /// <summary>
        /// Is an UpdateContactIvr
        /// Update IVR specific details for a IVR contact.
        /// </summary>
        /// <param name="contactId">contactId</param>
        /// <param name="data">data</param>
        /// <returns>ContactIvr</returns>
        ContactIvr UpdateContactIvr(string contactId, ContactIvrData data);

        /// <summary>
        /// Is a GetContactMetadataList
        /// Retrieves details for all user fields (metadata) for a specific contact
        /// </summary>
        /// <param name="contactId">contactId</param>
        /// <returns>IEnumerable ContactMetadata</returns>
        IEnumerable<ContactMetadata> GetContactMetadataList(string contactId);

        /// <summary>
        /// Is a GetContactMetadataItem
        /// Retrieves a single field value for the contact.
        /// </summary>
        /// <param name="contactId">contactId</param>
        /// <param name="key">key</param>
        /// <returns>Contact Metadata</returns>
        ContactMetadata GetContactMetadataItem(string contactId, string key);

        /// <summary>
        /// Is an UpdateContactMetadataItem
        /// Update the value of the contacts field (metadata) requested specified via the key.  
        /// </summary>
        /// <param name="contactId">contactId</param>
        /// <param name="key">key</param>
        /// <param name="value">value</param>
        /// <returns>Contact Metadata</returns>
        ContactMetadata UpdateContactMetadataItem(string contactId, string key, object value);

        /// <summary>
        /// Is a QualifyContact
        /// Apply a rule based qualification to the contact.
        /// </summary>
        /// <param name="contactId">contactId</param>
        /// <param name="data">data</param>
        void QualifyContact(string contactId, ContactQualificationRequest data);

        /// <summary>
        /// Is a GetOpeningHoursStatus
        /// Returns whether the contact is open or closed based on their numbering plan entry. 
        /// </summary>
        /// <param name="contactId">contactId</param>
        /// <param name="currentTime">current time to start opening hours.</param>
        /// <returns>OpeninHoursStatus</returns>
        OpeninHoursStatus GetOpeningHoursStatus(string contactId, System.Nullable<System.DateTime> currentTime);

        /// <summary>
        /// Is a GetPlanningDetails
        /// Returns opening hours plannings for a given contact. 
        /// </summary>
        /// <param name="contactId">contactId</param>
        /// <returns>PlanningDetails</returns>
        PlanningDetails GetPlanningDetails(string contactId);
    }
}
