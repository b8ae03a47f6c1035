using Belnolia.Api.Admin;
using Belnolia.Api.Channels;
using Belnolia.Api.ContextData;
using Belnolia.Api.Realtime;

namespace Belnolia.Api
{
    /// <summary>
    /// Api Manager to access all APIs from one interface
    /// </summary>
    public interface IApiManager
    {
        /// <summary>
        /// To access the replica database
        /// </summary>
        IBelnoliaDirectDataApi DirectDataApi { get; }

        /// <summary>
        /// To access the live metadata using classes
        /// </summary>
        IContextDataApi ContextDataApi { get; }

        /// <summary>
        /// To invoke workflows by id and event
        /// </summary>
        IWorkflowController WorkflowController { get; }

        /// <summary>
        /// To Get/Set dynamic parameters from the real-time engine
        /// </summary>
        IDynamicParametersApi DynamicParamsApi { get; }

        /// <summary>
        /// To Get/Set contact metadata from the real-time engine
        /// </summary>
        IRealtimeContactApi RealtimeContactApi { get; }

        /// <summary>
        /// To access the real-time metadata for agents, teams, sites and entities
        /// </summary>
        IRealtimeObjectsApi RealtimeObjectsApi { get; }

        /// <summary>
        /// To access directory data
        /// </summary>
        IAdminApi AdminApi { get; }

        /// <summary>
        /// To access the Chat data
        /// </summary>
        ISimpleChatApi SimpleChatApi { get; }

        /// <summary>
        /// To access the campaign, report or consumer messages
        /// </summary>
        IMessagingApi MessagingApi { get; }
    }
}
