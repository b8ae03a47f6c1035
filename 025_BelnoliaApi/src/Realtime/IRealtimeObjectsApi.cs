namespace Belnolia.Api.Realtime
{
    using Belnolia.Api.Realtime.Models;

    /// <summary>
    /// IRealtimeObjectsApi
    /// 
    /// Realtime Objects Api Parameter Builder
    /// </summary>
    public interface IRealtimeObjectsApi
    {
        // PROMPTS - API
        /// <summary>
        /// Is a GetPrompt
        /// Used to retrieve dynamic and static prompts
        /// </summary>
        /// <param name="promptId">promptId</param>
        /// <param name="language">language</param>
        /// <returns>PromptValue</returns>
        PromptValue GetPrompt(string promptId, string language = null);

        // QUEUES - API
        /// <summary>
        /// Is a GetQueue
        /// Retrieves the dynamic value of a queue. 
        /// </summary>
        /// <param name="queueId">queueId</param>
        /// <returns>QueueValue</returns>
        QueueValue GetQueue(string queueId);
    }
}
