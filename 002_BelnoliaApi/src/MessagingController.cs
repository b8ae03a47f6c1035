/*
 * Accepts messaging-channel requests over Web API and forwards them to an IMessagingApi taken from
 * the application's ApiManager. Conversation creation passes the request on along with a customer
 * name. Message posting inspects the raw JSON body to build a text, event or notification request,
 * then sends it to the conversation. The back-end reference is cached per controller instance. A
 * single JsonSerializer, built from the first instance's JSON formatter settings, is shared by all
 * instances for converting nested event objects. A null result from the back end becomes 404 Not
 * Found.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Net;
using System.Net.Http.Formatting;
using System.Threading;
using System.Web.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Belnolia.Api.Annotations;
using Belnolia.Api.Channels;
using Belnolia.Api.Models.Messaging;

namespace Belnolia.Api
{
    /// <summary>
    /// API for handling messaging conversations
    /// </summary>
    [Version(2016, 230)]
    [RoutePrefix("channels/messaging")]
    [BelnoliaAuthorize]
    [Description("Messaging conversation handling")]
    public class MessagingController : System.Web.Http.ApiController, IApiInterface
    {
        #region Members
        /// <summary>
        /// Cached back-end reference for this controller instance, filled on the first read of
        /// MessagingApi. It stays null when the lookup fails, so a later read tries again.
        /// </summary>
        IMessagingApi m_MessagingApi;
        /// <summary>
        /// Shared by all instances; holds the serializer built from the JSON formatter settings of
        /// whichever instance first installs it.
        /// </summary>
        static Lazy<JsonSerializer> s_MessagingSerializer;

        private JsonSerializer MessagingSerializer
        {
            get
            {
                // Several requests can see null at once and each builds its own Lazy, but only one
                // is installed below. The serializer itself is created only when Value is first
                // read.
                if (s_MessagingSerializer == null)
                {
                    HttpConfiguration configuration = Configuration;
                    // Takes the settings of the first registered JsonMediaTypeFormatter, so nested
                    // event objects are converted with the same settings as request bodies.
                    // ExecutionAndPublication makes the factory run at most once.
                    Lazy<JsonSerializer> serializer = new Lazy<JsonSerializer>(() => JsonSerializer.CreateDefault(configuration.Formatters.OfType<JsonMediaTypeFormatter>().First().SerializerSettings), LazyThreadSafetyMode.ExecutionAndPublication);
                    // Installs this Lazy only if the field is still null; a Lazy created by a
                    // thread that loses the race is discarded unused.
                    Interlocked.CompareExchange(ref s_MessagingSerializer, serializer, null);
                }
                return s_MessagingSerializer.Value;
            }
        }

        protected IMessagingApi MessagingApi
        {
            get
            {
                // Resolved lazily, so the lookup happens only in routes that reach the back end.
                if (m_MessagingApi == null)
                {
                    // The as-cast gives null when the property is not an ApiApplication. The
                    // dereference below then throws inside the try and is logged like any other
                    // lookup failure.
                    var app = RequestContext.Configuration.Properties["ApiApplication"] as ApiApplication;
                    try
                    {
                        m_MessagingApi = app.ApiManager.MessagingApi;
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged under the controller's type name and not
                        // rethrown, so the getter returns null.
                        ApiAddOn.Monitoring.Log(ex, GetType().Name);
                    }
                }
                return m_MessagingApi;
            }
        }
        #endregion

        #region Routes
        /// <summary>
        /// Gets a list of active messaging conversations
        /// </summary>
        /// <param name="fromMarker">Marker</param>
        /// <returns></returns>
        [Route("conversations")]
        [Description("Gets a list of active messaging conversations")]
        [System.Web.Http.Description.ResponseType(typeof(Models.List<MessagingConversation>))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(Exception))]
        public IHttpActionResult GetConversationsList([Description("Marker")][DefaultValue(null)] string fromMarker = null)
        {
            return Ok(new Models.List<MessagingConversation>());
        }

        /// <summary>
        /// Request to create a new messaging conversations
        /// </summary>
        /// <param name="conversationRequest">Conversation request</param>
        /// <returns></returns>
        [Route("conversations")]
        [Description("Request to create a new messaging conversations")]
        [System.Web.Http.Description.ResponseType(typeof(MessagingConversation))]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "Invalid endpoint or not matching activity")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(Exception))]
        public IHttpActionResult PostConversationsRequest([Description("Conversation request")] MessagingConversationCreate conversationRequest)
        {
            string username = "Unknown";
            // Falls back to Unknown only when the request or its customer is null; a customer with
            // a null name passes null on.
            if (conversationRequest?.customer != null) username = conversationRequest.customer.name;
            // The conversation is created for the system party type, with the requesting
            // customer's name as the user name.
            MessagingConversation conversation = MessagingApi.CreateConversation(username, MessagingPartyType.system, conversationRequest);
            // A null result from the back end is answered with 404.
            if (conversation == null) return NotFound();
            return Ok(conversation);
        }

        [Route("conversations/{conversationId}/messages")]
        [Description("Creates a chat message")]
        [System.Web.Http.Description.ResponseType(typeof(MessagingMessage))]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "Conversation not found")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(Exception))]
        public IHttpActionResult PostConversationMessage([Description("Unique identifier of the conversation")] string conversationId, [Description("The message to deliver")] dynamic message)
        {
            // The dynamic body arrives as a JObject when the JSON formatter binds it, so every
            // later read uses a SelectToken path.
            JObject parsedJson = message as JObject;
            JToken token;
            MessagingMessage response = null;
            // The branches are checked in the order content, event, notification. A body carrying
            // both content and event is treated as text, and a body with none of them leaves
            // response null and yields 404.
            if ((token = parsedJson.SelectToken("content")) != null)
            {
                //text
                JToken sTextToken = token.SelectToken("text");
                // Every part of the text message is optional: a missing token becomes null rather
                // than an error.
                JToken sAttachmentFileUrlToken = token.SelectToken("attachment.fileUrl");
                JToken sAttachmentFileNameToken = token.SelectToken("attachment.fileName");
                JToken sAttachmentMimeTypeToken = token.SelectToken("attachment.mimeType");
                // For example, {content:{text:'hi',attachment:{fileName:'a.png'}},senderId:'u1'}
                // yields text hi, a null file URL, file name a.png, a null MIME type and sender
                // u1.
                MessagingTextMessageCreate textRequest = new MessagingTextMessageCreate(sTextToken == null ? null : sTextToken.Value<string>(),
                                                                                        sAttachmentFileUrlToken == null ? null : sAttachmentFileUrlToken.Value<string>(),
                                                                                        sAttachmentFileNameToken == null ? null : sAttachmentFileNameToken.Value<string>(),
                                                                                        sAttachmentMimeTypeToken == null ? null : sAttachmentMimeTypeToken.Value<string>());
                // senderId is read from the top level of the body, not from inside content.
                if ((token = parsedJson.SelectToken("senderId")) != null)
                {
                    textRequest.senderId = token.Value<string>();
                }
                response = MessagingApi.SendMessage(conversationId, textRequest);
            }
            else if ((token = parsedJson.SelectToken("event.eventType")) != null)
            {
                //event
                MessagingEventMessageCreate eventRequest = new MessagingEventMessageCreate((MessagingEventType)Enum.Parse(typeof(MessagingEventType), token.Value<string>()));
                // The eventType read above must match a MessagingEventType member name exactly,
                // since Enum.Parse is called case-sensitively and throws otherwise. The shared
                // serializer is used for the typed conversions below.
                JsonSerializer serializer = MessagingSerializer;
                if ((token = parsedJson.SelectToken("event.eventData")) != null)
                {
                    // An object payload becomes a string-keyed dictionary, while arrays and plain
                    // values go through the generic object conversion.
                    if (token.Type == JTokenType.Object)
                    {
                        eventRequest.eventData = token.ToObject<Dictionary<string, object>>();
                    }
                    else
                    {
                        eventRequest.eventData = token.ToObject<object>();
                    }
                }
                if ((token = parsedJson.SelectToken("event.description")) != null)
                {
                    eventRequest.description = token.Value<string>();
                }
                if ((token = parsedJson.SelectToken("event.context.locale")) != null)
                {
                    eventRequest.language = token.Value<string>();
                }
                // The customer id and name are copied from inside event.context, with the name
                // stored as customerDescription. This is separate from the event.customer object
                // read further down.
                if ((token = parsedJson.SelectToken("event.context.customer.id")) != null)
                {
                    eventRequest.customerId = token.Value<string>();
                }
                if ((token = parsedJson.SelectToken("event.context.customer.name")) != null)
                {
                    eventRequest.customerDescription = token.Value<string>();
                }
                // The whole context, including the locale and customer already copied above, is
                // also kept as a typed object.
                if ((token = parsedJson.SelectToken("event.context")) != null)
                {
                    eventRequest.context = token.ToObject<MessagingConversationContext>(serializer);
                }
                if ((token = parsedJson.SelectToken("event.customer")) != null)
                {
                    eventRequest.customer = token.ToObject<MessagingConversationCustomer>(serializer);
                }
                if ((token = parsedJson.SelectToken("event.preferences")) != null)
                {
                    eventRequest.preferences = token.ToObject<Models.Chat.SimpleChatConversationPreferences>(serializer);
                }
                if ((token = parsedJson.SelectToken("senderId")) != null)
                {
                    eventRequest.senderId = token.Value<string>();
                }
                response = MessagingApi.SendMessage(conversationId, eventRequest);
            }
            else if ((token = parsedJson.SelectToken("notification.notificationType")) != null)
            {
                //notification
                MessagingNotificationMessageCreate notificationRequest = new MessagingNotificationMessageCreate((MessagingNotificationType)Enum.Parse(typeof(MessagingNotificationType), token.Value<string>()));
                response = MessagingApi.SendMessage(conversationId, notificationRequest);
            }
            if (response == null) return NotFound();
            // On success the reply is 201 Created, with a location built from the message id
            // through Url.Content.
            return Created(Url.Content(response.messageId), response);
        }
        #endregion
    }
}
