namespace Belnolia.Api.Channels
{
    using Belnolia.Api.Models.Messaging;

    /// <summary>
    /// IMessagingApi
    /// 
    /// Messaging Api Message Builder
    /// </summary>
    public interface IMessagingApi
    {
        /// <summary>
        /// Ides a CreateConversation
        /// </summary>
        /// <param name="partyName">partyName</param>
        /// <param name="partyType">partyType</param>
        /// <param name="request">request</param>
        /// <returns>MessagingConversation</returns>
        MessagingConversation CreateConversation(string partyName, MessagingPartyType partyType, MessagingConversationCreate request);

        /// <summary>
        /// Ides a SendMessage
        /// </summary>
        /// <param name="conversationId">conversationId</param>
        /// <param name="message">message</param>
        /// <returns>MessagingMessage</returns>
        MessagingMessage SendMessage(string conversationId, MessagingMessageCreate message);
    }
}
