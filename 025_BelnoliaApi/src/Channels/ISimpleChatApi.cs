namespace Belnolia.Api.Channels
{
    using Belnolia.Api.Models.Chat;

    /// <summary>
    /// ISimpleChatApi
    /// 
    /// Simple Chat Api Message Builder
    /// </summary>
    public interface ISimpleChatApi
    {
        /// <summary>
        /// Ides a CreateConversation
        /// </summary>
        /// <param name="partyName">partyName</param>
        /// <param name="partyType">partyType</param>
        /// <param name="request">request</param>
        /// <returns>SimpleChatConversation</returns>
        SimpleChatConversation CreateConversation(string partyName, SimpleChatPartyType partyType, SimpleChatConversationCreate request);

        /// <summary>
        /// Ides a SendMessage
        /// </summary>
        /// <param name="conversationId">conversationId</param>
        /// <param name="message">message</param>
        /// <returns>SimpleChatMessage</returns>
        SimpleChatMessage SendMessage(string conversationId, SimpleChatMessageCreate message);
    }
}
