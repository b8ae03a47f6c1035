/*
 * Converts ContactInfo to and from the API model AgentContactInfo. ToApiModel maps the
 * single-character codes for direction, media and state to enums, using Unknown for any other
 * value, and copies the text fields. UpdateFromApiModel copies back a subset of the text fields
 * and leaves the ids, direction, media and state alone.
 */
using ZalriRex.ApplicationServer;

using Belnolia.Api;
using Belnolia.Api.Models;
using Belnolia.Client;

namespace Belnolia.Applications {
    internal static class ContactInfoExtension
    {
        /// <summary>
        /// Returns null for a null contact. Origin and Destination are read through their getters,
        /// so under HideNumbers the API sees the masked text. ContactListId is exported as
        /// InternalId.
        /// </summary>
        internal static AgentContactInfo ToApiModel(this ContactInfo cinfo)
        {
            if (cinfo == null) { return null; }

            var newModel = new AgentContactInfo();

            newModel.ActivityId = cinfo.ActivityId;
            newModel.CampaignId = cinfo.CampaignId;
            newModel.ContactId = cinfo.Id;
            newModel.Context = cinfo.Context;
            newModel.CustomerDescription = cinfo.CustomerDescription;
            newModel.CustomerId = cinfo.CustomerId;
            newModel.Destination = cinfo.Destination;
            // Any direction other than exactly "I" or "O", including null, becomes Unknown.
            if (cinfo.Direction == "I") { newModel.Direction = ContactDirection.Inbound; }
            else if (cinfo.Direction == "O") { newModel.Direction = ContactDirection.Outbound; }
            else { newModel.Direction = ContactDirection.Unknown; }
            newModel.InternalId = cinfo.ContactListId;
            newModel.Language = cinfo.Language;
            // 'V' becomes Call, 'M' becomes Email and 'C' becomes Chat. For example, a contact
            // from NewDummyContact('M') is exported as Email in state Dummy.
            if (cinfo.Media == 'V') { newModel.Media = MediaType.Call; }
            else if (cinfo.Media == 'M') { newModel.Media = MediaType.Email; }
            else if (cinfo.Media == 'C') { newModel.Media = MediaType.Chat; }
            else { newModel.Media = MediaType.Unknown; }
            newModel.Origin = cinfo.Origin;
            newModel.QueueId = cinfo.Queue;
            newModel.Script = cinfo.Script;
            // Only 'C', 'D', 'X', 'A' and 'P' are mapped. A fresh ContactInfo still in its initial
            // 'X' state reports End.
            if (cinfo.State == 'C') { newModel.State = ContactState.ConnectedToAgent; }
            else if (cinfo.State == 'D') { newModel.State = ContactState.Dummy; }
            else if (cinfo.State == 'X') { newModel.State = ContactState.End; }
            else if (cinfo.State == 'A') { newModel.State = ContactState.WaitingAgent; }
            else if (cinfo.State == 'P') { newModel.State = ContactState.Processing; }
            else { newModel.State = ContactState.Unknown; }
            newModel.UUI = cinfo.UUI;
            newModel.ScriptParams = cinfo.ScriptParams;
            return newModel;
        }

        /// <summary>
        /// A null API model leaves the contact unchanged. A null cinfo throws
        /// NullReferenceException at the first assignment, since an extension method receives null
        /// like any argument.
        /// </summary>
        public static void UpdateFromApiModel(this ContactInfo cinfo, AgentContactInfo apiCinfo)
        {
            if (apiCinfo == null) { return; }

            cinfo.CustomerId = apiCinfo.CustomerId;
            // The numbers are compared through the getters before the description (their mask
            // under HideNumbers) changes: a masked number sent back unchanged keeps the real one.
            if (apiCinfo.Destination != cinfo.Destination) { cinfo.Destination = apiCinfo.Destination; }
            cinfo.Language = apiCinfo.Language;
            if (apiCinfo.Origin != cinfo.Origin) { cinfo.Origin = apiCinfo.Origin; }
            cinfo.CustomerDescription = apiCinfo.CustomerDescription;
            cinfo.Script = apiCinfo.Script;
            cinfo.UUI = apiCinfo.UUI;
            cinfo.ScriptParams = apiCinfo.ScriptParams;
        }

    }

}
