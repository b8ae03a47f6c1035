/*
 * Serves the simple chat channel over Web API. Conversation creation and message posting go to an
 * ISimpleChatApi, resolved from the application's ApiManager and cached per controller instance.
 * Posting reads the raw JSON body to choose between a text, event and notification request. The
 * conversation lookup, history, action and party routes answer with a newly constructed empty
 * model or list without consulting the back end. A null result from the back end is reported as
 * 500 Internal Server Error rather than 404.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Net;
using System.Web.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Belnolia.Api.Annotations;
using Belnolia.Api.Channels;
using Belnolia.Api.Models.Chat;

namespace Belnolia.Api
{
    /// <summary>
    /// API for handling simple chat conversations
    /// </summary>
    [Version(2016, 230)]
    [RoutePrefix("channels/simplechat")]
    [BelnoliaAuthorize]
    [Description("Simple chat conversation handling")]
    public class SimpleChatController : System.Web.Http.ApiController, IApiInterface
    {
        #region Members
        /// <summary>
        /// Per-instance cache of the back end; it stays null after a failed lookup, so the next
        /// read retries.
        /// </summary>
        ISimpleChatApi m_SimpleChatApi;

        protected ISimpleChatApi SimpleChatApi
        {
            get
            {
                // The lookup runs only on first use in this instance, so routes that never touch
                // the back end never resolve it.
                if (m_SimpleChatApi == null)
                {
                    // A missing or mistyped ApiApplication makes the as-cast yield null. The
                    // dereference inside the try then throws and is logged.
                    var app = RequestContext.Configuration.Properties["ApiApplication"] as ApiApplication;
                    try
                    {
                        m_SimpleChatApi = app.ApiManager.SimpleChatApi;
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged under the controller type name and swallowed, so
                        // callers receive null.
                        ApiAddOn.Monitoring.Log(ex, GetType().Name);
                    }
                }
                return m_SimpleChatApi;
            }
        }
        #endregion

        #region Routes
        /// <summary>
        /// Gets a list of active chat conversations
        /// </summary>
        /// <param name="fromMarker">Marker</param>
        /// <returns></returns>
        [Route("conversations")]
        [Description("Gets a list of active chat conversations")]
        [System.Web.Http.Description.ResponseType(typeof(Models.List<SimpleChatConversation>))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(Exception))]
        public IHttpActionResult GetConversationsList([Description("Marker")][DefaultValue(null)] string fromMarker = null)
        {
            // Answers with an empty list; fromMarker is not read.
            return Ok(new Models.List<SimpleChatConversation>());
        }

        /// <summary>
		/// Request to create a new simple chat conversations
		/// </summary>
		/// <param name="conversationRequest">Conversation request</param>
		/// <returns></returns>
		[Route("conversations")]
        [Description("Request to create a new chat conversations")]
        [System.Web.Http.Description.ResponseType(typeof(SimpleChatConversation))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(Exception))]
        public IHttpActionResult PostConversationsRequest([Description("Conversation request")] SimpleChatConversationCreate conversationRequest)
        {
			string username = "Unknown";
			// Unknown is kept only when the request or its customer is absent; a present customer
			// with no name passes null.
			if (conversationRequest?.customer != null) username = conversationRequest.customer.name;
			// The system party type is passed along with the customer name as the user name.
			SimpleChatConversation conversation = SimpleChatApi.CreateConversation(username, SimpleChatPartyType.system, conversationRequest);
			// Unlike the messaging controller, a null conversation is reported as a server error.
			if (conversation == null) return InternalServerError();
			return Ok(conversation);
		}
        
        /// <summary>
        /// Gets detailed information about an active chat conversation
        /// </summary>
        /// <param name="conversationId">Unique identifier of the conversation</param>
        /// <returns></returns>
        [Route("conversations/{conversationId}")]
        [Description("Gets detailed information about an active chat conversation")]
        [System.Web.Http.Description.ResponseType(typeof(ChatConversation))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(Exception))]
        public IHttpActionResult GetConversation([Description("Unique identifier of the conversation")] string conversationId)
        {
            // Returns a fresh ChatConversation whatever conversationId is given; the declared
            // response type is this chat model, not SimpleChatConversation.
            return Ok(new ChatConversation());
        }

        [Route("conversations/{conversationId}/messages")]
        [Description("Creates a chat message")]
        [System.Web.Http.Description.ResponseType(typeof(SimpleChatMessage))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(Exception))]
        public IHttpActionResult PostConversationMessage([Description("Unique identifier of the conversation")] string conversationId, [Description("The message to deliver")] dynamic message)
        {
            // The body is read as a JObject, and each branch below looks for one marker path.
            JObject parsedJson = message as JObject;
            JToken token;
            SimpleChatMessage response = null;
            // Only content.text is read here, so attachments and senderId in the body are not
            // forwarded. For example, {content:{text:'hi'}} becomes a text request carrying just
            // hi. The paths are checked in the order text, event, notification, so the first match
            // wins.
            if ((token = parsedJson.SelectToken("content.text")) != null)
            {
                //text
                SimpleChatTextMessageCreate textRequest = new SimpleChatTextMessageCreate(token.Value<string>());
                response = SimpleChatApi.SendMessage(conversationId, textRequest);
            }
            else if ((token = parsedJson.SelectToken("event.eventType")) != null)
            {
                //event
                SimpleChatEventMessageCreate eventRequest = new SimpleChatEventMessageCreate((SimpleChatEventType)Enum.Parse(typeof(SimpleChatEventType), token.Value<string>()));
                // The eventType must name a SimpleChatEventType member with matching case, or
                // Enum.Parse throws before anything is sent. No other event fields are copied.
                response = SimpleChatApi.SendMessage(conversationId, eventRequest);
            }
            else if ((token = parsedJson.SelectToken("notification.notificationType")) != null)
            {
                //notification
                SimpleChatNotificationMessageCreate notificationRequest = new SimpleChatNotificationMessageCreate((SimpleChatNotificationType)Enum.Parse(typeof(SimpleChatNotificationType), token.Value<string>()));
                // The notificationType string is likewise parsed by exact member name.
                response = SimpleChatApi.SendMessage(conversationId, notificationRequest);
            }
            // Both a body that matches none of the three paths and a null from the back end end
            // here as 500.
            if (response == null) return InternalServerError();
            // Success gives 201 Created, with a location formed from the message id by
            // Url.Content.
            return Created(Url.Content(response.messageId), response);
        }

        /// <summary>
        /// This GET and the POST below share the actions route; Web API picks between them by HTTP
        /// verb, inferred from the Get and Post name prefixes.
        /// </summary>
        [Route("conversations/{conversationId}/actions")]
        [Description("Gets the history of a chat conversation")]
        [System.Web.Http.Description.ResponseType(typeof(Models.List<ChatAction>))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(Exception))]
        public IHttpActionResult GetConversationHistory([Description("Unique identifier of the conversation")] string conversationId, [Description("Marker")][DefaultValue(null)] string fromMarker = null)
        {
            // The declared response type is a list of actions, and this returns an empty
            // list of actions.
            return Ok(new Models.List<ChatAction>());
        }

        [Route("conversations/{conversationId}/actions")]
        [Description("Post a new action to a chat conversation")]
        [System.Web.Http.Description.ResponseType(typeof(ChatAction))]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(Core.ErrorModel))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(Exception))]
        public IHttpActionResult PostConversation([Description("Unique identifier of the conversation")] string conversationId, [Description("Action to add to the conversation")] Models.SignedItem<ChatActionRequest> chatActionRequest)
        {
            // Responds with a new empty ChatAction; the signed action request is not read.
            return Ok(new ChatAction());
        }

        [Route("conversations/{conversationId}/parties")]
        [Description("Gets detailed information about a party in a chat conversation")]
        [System.Web.Http.Description.ResponseType(typeof(Models.List<ChatParty>))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(Exception))]
        public IHttpActionResult GetParties([Description("Unique identifier of the conversation")] string conversationId)
        {
            // An empty party list is returned for any conversation id.
            return Ok(new Models.List<ChatParty>());
        }

        /// <summary>
        /// Shares the parties route with GetParties, and the Post prefix selects this method for
        /// POST requests.
        /// </summary>
        [Route("conversations/{conversationId}/parties")]
        [Description("Gets detailed information about a party in a chat conversation")]
        [System.Web.Http.Description.ResponseType(typeof(ChatParty))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(Exception))]
        public IHttpActionResult PostParty([Description("Unique identifier of the conversation")] string conversationId, [Description("Description of the party to add")] ChatPartyRequest partyRequest)
        {
            // This POST answers with a new ChatParty and does not read partyRequest.
            return Ok(new ChatParty());
        }

        [Route("conversations/{conversationId}/parties/{partyId}")]
        [Description("Gets detailed information about a party in a chat conversation")]
        [System.Web.Http.Description.ResponseType(typeof(ChatParty))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(Exception))]
        public IHttpActionResult GetParty([Description("Unique identifier of the conversation")] string conversationId, [Description("Unique identifier of the party")] string partyId)
        {
            // Returns a new ChatParty for any pair of conversation and party ids.
            return Ok(new ChatParty());
        }

        [Route("conversations/{conversationId}/parties/{partyId}")]
        [Description("Gets detailed information about a party in a chat conversation")]
        [System.Web.Http.Description.ResponseType(typeof(ChatParty))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(Exception))]
        public IHttpActionResult PostPartyUpdate([Description("Unique identifier of the conversation")] string conversationId, [Description("Unique identifier of the party")] string partyId, [Description("Changes requested to the party")] Models.SignedItem<ChatPartyUpdate> partyUpdate)
        {
            // The signed update is accepted and a new ChatParty is returned without applying
            // anything.
            return Ok(new ChatParty());
        }

        [Route("conversations/{conversationId}/parties/{partyId}/actions")]
        [Description("Gets the history of a chat conversation party")]
        [System.Web.Http.Description.ResponseType(typeof(Models.List<ChatAction>))]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(Core.ErrorModel))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(Exception))]
        public IHttpActionResult GetPartyActions([Description("Unique identifier of the conversation")] string conversationId, [Description("Marker")][DefaultValue(null)] string fromMarker = null)
        {
            // An empty action list is returned for any conversation.
            return Ok(new Models.List<ChatAction>());
        }

        [Route("conversations/{conversationId}/parties/{partyId}/actions")]
        [Description("Post a new action to a chat conversation party")]
        [System.Web.Http.Description.ResponseType(typeof(ChatAction))]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(Core.ErrorModel))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(Exception))]
        public IHttpActionResult PostPartyAction([Description("Unique identifier of the conversation")] string conversationId, [Description("Unique identifier of the party")] string partyId, [Description("Action to add to the party")] Models.SignedItem<ChatActionRequest> chatActionRequest)
        {
            // Responds with a new ChatAction without reading the signed request.
            return Ok(new ChatAction());
        }
        #endregion
    }
}
