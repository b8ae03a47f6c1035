using Belnolia.Api.Models;
using System;
using System.ComponentModel;
using System.Net;
using System.Web.Http;
using System.Web.Http.Description;
using Newtonsoft.Json.Linq;
using Belnolia.Api.Annotations;
using Belnolia.Api.Models.History;

namespace Belnolia.Api
{
    /// <summary>
    /// Shares the version attribute with the direct-data controller, but the authorize attribute
    /// names no API key, unlike that controller.
    /// </summary>
    [Version(2016, 230)]
    [RoutePrefix("history/contacts")]
    [BelnoliaAuthorize]
    [Description("Historical contacts handling")]
    public class HistoryContactsController : ApiController, IApiInterface
    {
        /// <summary>
        /// Gets a list of historical contacts
        /// </summary>
        /// <param name="fromMarker">Marker</param>
        /// <returns>List of contacts</returns>
        [Route("")]
        [Description("Gets a list of contacts")]
        [ResponseType(typeof(List<HistoryContactSummary>))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(Exception))]
        public IHttpActionResult GetConversationsList([Description("Marker")] [DefaultValue(null)] string fromMarker = null)
        {
            // Always answers with an empty list whatever marker is given, so paging by marker
            // currently yields nothing.
            return Ok(new List<HistoryContactSummary>());
        }

        /// <summary>
        /// Gets a historical contact
        /// </summary>
        /// <param name="contactId">ID of the contact</param>
        /// <returns>The contact</returns>
        [Route("{contactId}")]
        [Description("Gets a contact")]
        [ResponseType(typeof(HistoryContactSummary))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(Exception))]
        public IHttpActionResult GetContact(string contactId)
        {
            // Always 404 for any contact id, even though the declared response type is a contact
            // summary.
            return NotFound();
        }

        #region Recordings
        /// <summary>
        /// Gets a historical contact's recordings
        /// </summary>
        /// <param name="contactId">ID of the contact</param>
        /// <returns>The recordings</returns>
        [Route("{contactId}/recordings")]
        [Description("Gets a list of contact recording information")]
        [ResponseType(typeof(List<ContactRecording>))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(Exception))]
        public IHttpActionResult GetContactRecordings(string contactId)
        {
            // Always 404; the contact id is not looked up.
            return NotFound();
        }

        /// <summary>
        /// Gets a historical contact's recording
        /// </summary>
        /// <param name="contactId">ID of the contact</param>
        /// <param name="recordingId">ID of the recording file</param>
        /// <returns>The recording</returns>
        [Route("{contactId}/recordings/{recordingId}")]
        [Description("Gets a contact recording information")]
        [ResponseType(typeof(ContactRecording))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(Exception))]
        public IHttpActionResult GetContactRecording(string contactId, string recordingId)
        {
            // Always 404 for any contact and recording id pair.
            return NotFound();
        }
        #endregion

        #region Transcriptions
        /// <summary>
        /// Gets contact's transcriptions
        /// </summary>
        /// <param name="contactId">ID of the contact</param>
        /// <returns>The list of transcription</returns>
        [Route("{contactId}/transcriptions")]
        [Description("Gets a list of contact transcriptions")]
        [ResponseType(typeof(List<ContactTranscription>))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(Exception))]
        public IHttpActionResult GetContactTranscriptions(string contactId)
        {
            // Always 404; no transcriptions are read for the contact.
            return NotFound();
        }

        /// <summary>
        /// Posts a transcription to a contact
        /// </summary>
        /// <param name="contactId">ID of the contact</param>
        /// <param name="transcriptionPayload">Transcription payload</param>
        /// <returns>The created transcription</returns>
        [Route("{contactId}/transcriptions")]
        [Description("Adds a new transcription to a contact")]
        [ResponseType(typeof(ContactTranscription))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(Exception))]
        public IHttpActionResult PostContactTranscription(string contactId, [FromBody] ContactTranscriptionPayload transcriptionPayload)
        {
            // The payload is accepted but not stored, and the call always answers 404 instead of
            // returning a created transcription.
            return NotFound();
        }

        /// <summary>
        /// Gets a contact transcription
        /// </summary>
        /// <param name="contactId">ID of the contact</param>
        /// <param name="transcriptionId">ID of the transcription</param>
        /// <returns>The transcription</returns>
        [Route("{contactId}/transcriptions/{transcriptionId}")]
        [Description("Gets a contact transcription")]
        [ResponseType(typeof(ContactTranscription))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(Exception))]
        public IHttpActionResult GetContactTranscription(string contactId, string transcriptionId)
        {
            // Always 404 for any contact and transcription id pair.
            return NotFound();
        }
        #endregion
  }
}
